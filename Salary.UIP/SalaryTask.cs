/*
 * Tracks a UIP navigation task as one row of the Task table, keyed by its task id. The constructor
 * filters the caller's arguments, and Run starts the graph named by the task name with this object
 * as its ITask. Create inserts the row; after that, Stop, Active, Suspend, Fail and Delete each
 * change fields and call Save, which rewrites every column of that row. Get and the static List
 * methods read rows back through the Context's shared reader and pass each row to LoadFromReader.
 * ClearTask removes old rows together with the state files FilePersistence wrote for them.
 */
using System;
using Salary.Common.Context;
using Salary.Common.Time;
using Microsoft.ApplicationBlocks.UIProcess;
using System.Collections.Specialized;
using System.IO;
using Salary.SystemFramework;

namespace Salary.UIP
{
    public partial class SalaryTask : ITask
    {
        /// <summary>
        /// Each field maps to a column of the Task table and is written by Save.
        /// </summary>
        internal String _TaskName;
        /// <summary>
        /// Set to the current time by the constructor and written as task_bgn by Save; Create
        /// writes its own DateTime.Now rather than this value.
        /// </summary>
        internal DateTime _BgnDate;
        /// <summary>
        /// Starts at DateTime.MinValue, which Delete reads as "no end time recorded"; Save writes
        /// NULL only when it equals TimeController.MaxDate().
        /// </summary>
        internal DateTime _EndDate;
        internal DateTime _SuspendDate;
        /// <summary>
        /// Stays null when the caller passed no arguments or every key was filtered out; Argument
        /// hands it to UIP as is.
        /// </summary>
        private NameValueCollection _Argument = null;
        /// <summary>
        /// Supplies value formatting (db.DBString), the logon name and command execution, so it
        /// must be non-null before Create, Save, Get or Logon is used.
        /// </summary>
        private Context _Context = null;
        /// <summary>
        /// Guid.Empty until Create assigns it; Save, Stop, Suspend and Fail all use it as the row
        /// and cache key.
        /// </summary>
        internal Guid _TaskId = Guid.Empty;
        internal String _ArgumentDesc = "";
        /// <summary>
        /// Holds a TaskState value as an int so that Save can write it straight into task_state.
        /// </summary>
        internal int _State = (int)TaskState.Cached;
        //缓存处理
        private String _description = null;
        /// <summary>
        /// Keys are lowercased, and "task", "taskid" and null keys are dropped; if none remain,
        /// arguments stay null.
        /// </summary>
        public SalaryTask(string taskName, Context context, NameValueCollection argeuments)
        {
            _Context = context;
            _TaskName = taskName;
            _BgnDate = DateTime.Now;
            if (argeuments != null)
            {
                _Argument = new NameValueCollection();
                // Keys are walked by index; the indexer returns all values for a key joined by
                // commas. Example: {"Task"="x", "Month"="3"} becomes {"month"="3"}, and a key "m"
                // with values "1" and "2" becomes "m"="1,2".
                for (int i = 0; i < argeuments.Keys.Count; i++)
                {
                    if (argeuments.Keys[i] != null &&
                        argeuments.Keys[i].ToLower() != "task" &&
                        argeuments.Keys[i].ToLower() != "taskid")
                    {
                        _Argument.Add(argeuments.Keys[i].ToLower(), argeuments[argeuments.Keys[i]]);
                    }
                }
                // Leaves null rather than an empty collection, so a TaskArgumentsHolder built from
                // this task carries no arguments.
                if (_Argument.Count == 0)
                    _Argument = null;
            }
        }
        //创建一个新的任务
        public void Run()
        {
            // Starts the navigation graph named by _TaskName and passes this object as the ITask
            // that UIP works with.
            UIPManager.StartNavigationTask(_TaskName, this);
        }
        public String Description
        {
            get
            {
                // The graph description is read once and cached; the argument description is
                // appended each time.
                if (this._description == null)
                {
                    // Needs _TaskName to name a configured graph; it is read only on the first
                    // access.
                    GraphNavigator graphNavigator = new GraphNavigator(this._TaskName);
                    this._description = graphNavigator.Description;
                }
                // Example: a description of "Pay" with ArgumentDesc "March" returns "Pay：March",
                // joined by a full-width colon.
                if (this._ArgumentDesc != "")
                    return this._description + "：" + this._ArgumentDesc;
                return this._description;
            }
        }
        public LogonBase Logon
        {
            // Throws a NullReferenceException when the task was built without a context.
            get { return _Context.Logon; }
        }
        public String TaskName
        {
            get { return _TaskName; }
        }
        public String ArgumentDesc
        {
            set { _ArgumentDesc = value; }
        }
        public System.DateTime BgnDate
        {
            get { return _BgnDate; }
        }
        public System.DateTime EndDate
        {
            get { return _EndDate; }
        }
        public System.DateTime SuspendDate
        {
            get { return _SuspendDate; }
        }
        public String TaskIdString
        {
            get { return _TaskId.ToString(); }
        }
        /// <summary>
        /// Inserts the row; later Save calls update it by task id, so Create must come first.
        /// </summary>
        public void Create(System.Guid taskId)
        {
            // The id is stored first so that later Save calls update this same row.
            _TaskId=taskId;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            // Only five columns are inserted; the state, end and suspend columns are written by
            // the first Save.
            buffer.Append("Insert into Task (task_id,logon,task_argument,task_name,task_bgn)values(");
            buffer.Append(_Context.db.DBString(_TaskId.ToString()));
            buffer.Append(",");
            buffer.Append(_Context.db.DBString(_Context.Logon.LoginName));
            buffer.Append(",");
            buffer.Append(_Context.db.DBString(_ArgumentDesc));
            buffer.Append(",");
            buffer.Append(_Context.db.DBString(_TaskName));
            buffer.Append(",");
            buffer.Append(_Context.db.DBString(System.DateTime.Now));
            buffer.Append(")");
            _Context.ExecuteNonQuery(buffer.ToString());
        }
        public System.Guid Get()
        {
            return _TaskId;
        }
        public TaskArgumentsHolder Argument
        {
            // A new holder is built on each read and reflects the current id, name and arguments.
            get { return new TaskArgumentsHolder(_TaskId, _TaskName, _Argument); }
        }
        /// <summary>
        /// Stopping deletes the saved state, so a stopped task cannot be resumed.
        /// </summary>
        public void Stop()
        {
            // The state is read from the cache before it is removed, so it can still be deleted
            // afterwards.
            State state = StateCache.LoadFromCache(_TaskId);
            StateCache.RemoveFromCache(_TaskId);
            if (state != null)
            {
                state.Delete();
            }
      
            _State = (int)TaskState.Stoped;
            _EndDate = System.DateTime.Now;
            this.Save();
        }
        public void Active()
        {
            _State = (int)TaskState.Active;
            // The max date is written as NULL by Save, clearing the suspend time.
            _SuspendDate = TimeController.MaxDate();
            this.Save();
        }
        /// <summary>
        /// Only the cached state is dropped; the persisted state stays so the task can resume.
        /// </summary>
        public void Suspend()
        {
            // Unlike Stop and Fail, Suspend does not call Delete, so Load can read the state back
            // on resume.
            StateCache.RemoveFromCache(_TaskId);
            _State = (int)TaskState.Suspended;
            _SuspendDate = System.DateTime.Now;
            this.Save();
        }
        public void Fail()
        {
            State state = StateCache.LoadFromCache(_TaskId);
            StateCache.RemoveFromCache(_TaskId);
            if (state != null)
            {
                state.Delete();
            }
            // Same steps as Stop, except that the row records the failed state.
            _State = (int)TaskState.Faild;
            _EndDate = System.DateTime.Now;
            this.Save();
        }
        public void Delete()
        {
            _State = (int)TaskState.Deleted;
            // Keeps an existing end time and sets one only if none was recorded.
            if (_EndDate == System.DateTime.MinValue)
                _EndDate = System.DateTime.Now;
            this.Save();
        }
        public void Save()
        {
            // Rewrites every column from the fields; when no row has this task id, the update
            // changes nothing and raises no error.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append("Update Task set logon=");
            buffer.Append(_Context.db.DBString(_Context.Logon.LoginName));
            buffer.Append(",task_name=");
            buffer.Append(_Context.db.DBString(_TaskName));
            buffer.Append(",task_argument=");
            buffer.Append(_Context.db.DBString(_ArgumentDesc));
            buffer.Append(",task_state=");
            buffer.Append(_Context.db.DBString(_State));
            buffer.Append(",task_bgn=");
            buffer.Append(_Context.db.DBString(_BgnDate));
            buffer.Append(",task_end=");
            // TimeController.MaxDate marks "no date" and is written as NULL.
            if (_EndDate == TimeController.MaxDate())
                buffer.Append("null");
            else
                buffer.Append(_Context.db.DBString(_EndDate));
            buffer.Append(",task_suspend=");
            if (_SuspendDate == TimeController.MaxDate())
                buffer.Append("null");
            else
                buffer.Append(_Context.db.DBString(_SuspendDate));
            // Keyed by _TaskId, so it stays Guid.Empty unless Create ran or a load set the id.
            buffer.Append(" WHERE task_id=");
            buffer.Append(_Context.db.DBString(_TaskId.ToString()));
            _Context.ExecuteNonQuery(buffer.ToString());
        }

        /// <summary>
        /// Returns false and leaves the fields unchanged when no row matches.
        /// </summary>
        public bool Get(System.Guid taskID)
        {
            bool result = false;
            // The reader lives on the shared context, which is why it is closed before returning
            // and before the context can run another query.
            _Context.ExecuteReader(String.Format("Select * from Task where task_id={0}", _Context.db.DBString(taskID.ToString())));
            // Only the first matching row is read, because task ids are expected to be unique.
            if (_Context.Reader.Read())
            {
                result = true;
                LoadFromReader(this, _Context.Reader);

            }
            _Context.Reader.Close();
            return result;
        }
        public static SalaryTask[] ListByLogon(LogonBase logon)
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            // Each call opens its own context for this logon and closes it before returning; every
            // task in the list is built with it.
            Context context = new LogonContext(logon, true);
            context.ExecuteReader(String.Format("Select * from Task where logon={0}  order by task_bgn desc", context.db.DBString(logon.LoginName)));
            while (context.Reader.Read())
            {
                SalaryTask task = new SalaryTask("", context,null);
                LoadFromReader(task, context.Reader);
                result.Add(task);
            }
            context.Reader.Close();
            context.Close();
            // Passing the element type makes ToArray return a SalaryTask[], so the cast succeeds;
            // on no rows it returns an empty array.
            return (SalaryTask[])result.ToArray(System.Type.GetType("Salary.UIP.SalaryTask"));
        }
        /// <summary>
        /// Lists tasks with state 1 or 3 only.
        /// </summary>
        public static SalaryTask[] ListNotFinishedByLogon(LogonBase logon)
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            Context context = new LogonContext(logon, true);
            context.ExecuteReader(String.Format("Select * from Task where task_state in (1,3) and logon={0}  order by task_bgn desc", 
                context.db.DBString(logon.LoginName)));
            while (context.Reader.Read())
            {
                SalaryTask task = new SalaryTask("", context,null);
                LoadFromReader(task, context.Reader);
                result.Add(task);
            }
            context.Reader.Close();
            context.Close();
            return (SalaryTask[])result.ToArray(System.Type.GetType("Salary.UIP.SalaryTask"));
        }

        
        public static SalaryTask[] ListByLogon(LogonBase logon, TaskState state)
        {
            System.Collections.ArrayList result = new System.Collections.ArrayList();
            Context context = new LogonContext(logon, true);
            // The enum is written as its integer value, the same form Save stores in task_state.
            context.ExecuteReader(String.Format("Select * from Task where logon={0} and task_state={1} order by task_bgn desc",
                context.db.DBString(logon.LoginName), (int)state));
            while (context.Reader.Read())
            {
                SalaryTask task = new SalaryTask("", context,null);
                LoadFromReader(task, context.Reader);
                result.Add(task);
            }
            context.Reader.Close();
            context.Close();
            return (SalaryTask[])result.ToArray(System.Type.GetType("Salary.UIP.SalaryTask"));
        }
        /// <summary>
        /// Deletes state files and rows for tasks begun on or before the filter date; assumes the
        /// first column is the task id, which names the file.
        /// </summary>
        public static void ClearTask(System.DateTime filter, Context context)
        {
            // The filter is inclusive: a task that began exactly at the filter time is also
            // cleared.
            String  strSql = "select * from task where task_bgn<=" + context.db.DBString(filter);
             context.ExecuteReader(strSql);
             // Null when FilePersistence.Init has not run; concatenation then treats it as empty,
             // so the file is looked up as \ followed by the id, at the root of the current drive.
             String path = FilePersistence.PersistencePath;
            
             String file;
             while (context.Reader.Read())
             {
                 file =context.Reader.GetString (0);
                 // PersistencePath already ends with a backslash, so this gives a doubled
                 // separator, which Windows file calls accept.
                 file = path + "\\" + file;
                 if (File.Exists(file))
                 {
                     try
                     {
                         // A file that is locked or denied is skipped, so the loop still reaches
                         // the remaining rows.
                         File.Delete(file);
                     }
                     catch (System.Exception)
                     {
                     }
                 }

             }
             context.Reader.Close();
             // Rows are deleted even when their files could not be removed.
             strSql = "delete from task where task_bgn<=" + context.db.DBString(filter);
             // Uses the same condition as the select, so exactly the rows whose files were checked
             // are the ones deleted.
             context.ExecuteNonQuery( strSql);
        }
    }
}
