-- UIP tasks (Salary.UIP SalaryTask). task_id must be column 0 (ClearTask reads GetString(0)).
-- task_state: 0 Cached, 1 Active, 2 Stoped, 3 Suspended, 4 Faild, 5 Deleted; the INSERT leaves it out, so a new task is Active.
DROP TABLE IF EXISTS Task;
CREATE TABLE Task (
  task_id VARCHAR(36) NOT NULL PRIMARY KEY,
  logon VARCHAR(50) NOT NULL,
  task_argument TEXT NULL,
  task_name VARCHAR(100) NOT NULL,
  task_bgn DATETIME NOT NULL,
  task_state INT NOT NULL DEFAULT 1,
  task_end DATETIME NULL,
  task_suspend DATETIME NULL,
  KEY ix_task_logon (logon, task_bgn)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
