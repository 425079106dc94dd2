-- Logins, roles and purviews (Salary/Login, Salary/Purview), with the administrator seed.
CREATE TABLE Login (
  login_name VARCHAR(50) NOT NULL PRIMARY KEY,
  login_real_name VARCHAR(50) NOT NULL,
  login_password VARCHAR(50) NULL,
  ext_property TEXT NULL
);
CREATE TABLE Role (
  role_id INT NOT NULL PRIMARY KEY,
  role_name VARCHAR(50) NULL,
  role_desc VARCHAR(200) NULL
);
CREATE TABLE LoginRole (
  login_name VARCHAR(50) NOT NULL,
  role_id VARCHAR(11) NOT NULL,
  PRIMARY KEY (login_name, role_id)
);
CREATE TABLE Purview (
  purview_id INT NOT NULL PRIMARY KEY,
  purview_name VARCHAR(50) NULL,
  purview_desc VARCHAR(200) NULL
);
CREATE TABLE RolePurview (
  role_id INT NOT NULL,
  purview_id INT NOT NULL,
  PRIMARY KEY (role_id, purview_id)
);
CREATE TABLE RawPurview (
  raw_purview_id INT NOT NULL PRIMARY KEY,
  raw_purview_name VARCHAR(100) NULL,
  purview_id INT NULL
);
CREATE TABLE LoginClassRole (
  class_name VARCHAR(50) NOT NULL,
  role_id INT NOT NULL,
  is_basic TINYINT(1) NOT NULL DEFAULT 0
);
CREATE TABLE departmentfix (
  dept_id INT NOT NULL,
  dept_name VARCHAR(100) NOT NULL,
  dept_password VARCHAR(50) NULL,
  bgn_date DATETIME NOT NULL,
  end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL,
  disable_date DATETIME NOT NULL
);

INSERT INTO Login VALUES ('admin', '系统管理员', 'admin', '');
INSERT INTO Role VALUES (1, '系统管理员', '全部权限'), (15, '单位', '单位登录'), (18, '单位查询', '单位登录查询');
INSERT INTO LoginRole VALUES ('admin', '1');
INSERT INTO Purview VALUES (1, '系统管理', '系统设置与权限管理'), (2, '查询', '定义与执行查询');
INSERT INTO RolePurview VALUES (1, 1), (1, 2), (15, 2);
INSERT INTO RawPurview VALUES (1, '权限管理', 1), (2, '查询', 2);
INSERT INTO LoginClassRole VALUES ('Default', 1, 1), ('DeptLogin', 15, 1), ('DeptLogin', 18, 0);
INSERT INTO departmentfix VALUES (1, '示例单位', 'dept', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31');
INSERT INTO departmentfix VALUES (2, '过期单位', 'old', '2000-01-01', '2001-01-01', '2000-01-01', '9999-12-31');
