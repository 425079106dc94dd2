/*
 * Copies one Task row into a SalaryTask's private fields. The text key becomes a Guid, task_state
 * becomes an int matching TaskState, and some NULL columns get fallbacks instead of throwing.
 */
using System;
using System.Data;
using Salary.Common.Time;

namespace Salary.UIP
{
    public partial class SalaryTask
    {
        /// <summary>
        /// Task.task_state 中保存的任务状态; 1 与 3 为未完成.
        /// </summary>
        public enum TaskState
        {
            Cached = 0,
            Active = 1,
            Stoped = 2,
            Suspended = 3,
            Faild = 4,
            Deleted = 5
        }

        /// <summary>
        /// 由 Select * from Task 的一行填充任务; task_end/task_suspend 为 NULL 时取 TimeController.MaxDate().
        /// </summary>
        private static void LoadFromReader(SalaryTask task, IDataReader reader)
        {
            // task_id is stored as text, so a value that is not a Guid string throws
            // FormatException here.
            task._TaskId = new Guid(reader.GetString(reader.GetOrdinal("task_id")));
            task._TaskName = reader.GetString(reader.GetOrdinal("task_name"));
            int ordinal = reader.GetOrdinal("task_argument");
            // A NULL task_argument becomes an empty string, so _ArgumentDesc is not left null.
            task._ArgumentDesc = reader.IsDBNull(ordinal) ? "" : reader.GetString(ordinal);
            task._BgnDate = reader.GetDateTime(reader.GetOrdinal("task_bgn"));
            // Convert.ToInt32 accepts whichever integer type the provider returns, but a NULL
            // task_state throws here because it has no fallback.
            task._State = Convert.ToInt32(reader.GetValue(reader.GetOrdinal("task_state")));
            ordinal = reader.GetOrdinal("task_end");
            task._EndDate = reader.IsDBNull(ordinal) ? TimeController.MaxDate() : reader.GetDateTime(ordinal);
            ordinal = reader.GetOrdinal("task_suspend");
            task._SuspendDate = reader.IsDBNull(ordinal) ? TimeController.MaxDate() : reader.GetDateTime(ordinal);
        }
    }
}
