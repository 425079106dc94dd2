/*
 * Loads report definitions from the Report table and keeps them in a static cache with one entry
 * per connection. The name, time-unit and stopped-flag searches filter that cache in memory.
 * ReportList is the only path that fills the cache: on a miss it reads every row ordered by
 * report_name, maps each one through LoadFromReader and stores the array under the connection
 * string. SearchById skips the cache and reads one row directly. Insert, Update and Delete write
 * through the context and then call ReloadReports, which empties the whole cache and refills only
 * the current connection's entry, so other connections reload on their next ReportList call.
 */
using System;
using System.Data;
using Salary.Common;
using Salary.Common.Context;
using Salary.SystemFramework;
using System.Collections;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 报表数据访问
	/// </summary>
	public class ReportDataAccess
	{
		public ReportDataAccess()
		{}

        //报表数量少,读取一次,常驻内存,如果需要重新加载请清空
        static Hashtable hashtable_report;

        static ReportDataAccess()
        {
            hashtable_report = new Hashtable();
        }
        #region 数据库数据访问
		/// <summary>
		/// 从数据库中填充Report实体
		/// </summary>
		/// <param name="report">报表实体</param>
		/// <param name="idr">从数据库返回的SqlDataReader</param>
		private static void LoadFromReader(Report report,IDataReader idr)
		{
			// Column ordinals follow the SELECT lists in SearchById and ReportList, so adding or
			// reordering a column there means changing this too. Column 0 must hold a GUID string;
			// a NULL or malformed id throws.
			report.Id								=  new Guid( idr.GetString(0) );
			// On NULL, Name, Manager and Parameters become empty strings, while ExcelFile,
			// FormatFile, LocalDefine, Stoped and Scheduler keep whatever the Report object
			// already held.
			if (!idr.IsDBNull(1)) report.Name		=  idr.GetString(1).Trim(); else report.Name="";
            if (!idr.IsDBNull(2)) report.ExcelFile  =  idr.GetString(2).Trim();
            if (!idr.IsDBNull(3)) report.FormatFile =  idr.GetString(3).Trim();
			
            if (!idr.IsDBNull(4)) report.DataProviderClass =  idr.GetString(4).Trim();
            // A NULL or empty provider falls back to the name "default".
            if ( report.DataProviderClass == ""  || report.DataProviderClass == null)
                report.DataProviderClass = "default";

            // time_unit is read without a NULL check, so a NULL there throws; the integer is cast
            // straight to TimeUnit.
            report.TimeStyle =  (Salary.Common.Time.TimeScope.TimeUnit) idr.GetInt32(5);
            if (!idr.IsDBNull(6)) report.LocalDefine  =  idr.GetBoolean(6);
 			
            if (!idr.IsDBNull(7)) report.Manager    =  idr.GetString(7); else report.Manager = "";
            if (!idr.IsDBNull(8)) report.Parameters =  idr.GetString(8).Trim(); else report.Parameters = "";
			
            if (!idr.IsDBNull(9)) report.Stoped	    =  idr.GetBoolean(9);
			
            if (!idr.IsDBNull(10)) report.Scheduler =  idr.GetString(10);
        }
		/// <summary>
		/// 根据Report的id搜索
		/// </summary>
		/// <param name="id">Report的id</param>
		/// <param name="context">上下文</param>
		/// <returns>Report实体</returns>
		public static Report SearchById(Guid id,Context context)
		{
            // Reads the database rather than the cache and returns null when no row has this id.
            context.ExecuteReader("select report_id,report_name,excel_file,format_file,data_provider,time_unit," + 
                "local_define,report_manager,report_parameter,report_stoped,report_scheduler from Report " + 
                "where report_id="+context.db.DBString(id.ToString()) );

            IDataReader odr = context.Reader;
            Report report=null;
            if (odr.Read())
            {
                report = new Report();
                LoadFromReader(report,odr);
            }
            odr.Close();
            return report;
        }

		/// <summary>
		/// 根据数据库中的Report名字搜索
		/// </summary>
		/// <param name="_name">模糊的name</param>
		/// <param name="context">上下文</param>
		/// <returns>匹配的Report实体数组 注意返回的长度可能为0</returns>
		public static Report[] SearchByName(string _name,Context context)
		{
            // Filters the cached list with a case-sensitive substring test on the trimmed name; a
            // null or empty name returns every report. Example: "Pay" matches "Monthly Pay" but
            // not "payslip". The result may have length 0.
            Report[] _reports = ReportList( context );
            return Compare(_name, _reports);
		}

        /// <summary>
        /// Matches keep the cached report_name order; converting with the Report type yields a real
        /// Report[], so the cast succeeds.
        /// </summary>
        private static Report[] Compare(string _name, Report[] _reports)
        {
            ArrayList al = new ArrayList();
            if (_name == null || _name == "")
            {
                for(int i = 0; i<_reports.Length; i++)
                    al.Add(_reports[i]);
            }
            else
            {
                for(int i = 0; i<_reports.Length; i++)
                    if( _reports[i].Name.IndexOf(_name) >= 0) al.Add(_reports[i]);
            }

            return (Report[])al.ToArray(Type.GetType("Salary.Query.Report"));
        }

        public static Report[] SearchByReportNameAndTimeUnit(string _name, int _time_unit,Context context)
        {
            // Time units outside 0..5 return null rather than an empty array, so callers must
            // check for null: 6 or -1 gives null, while 0 with no matches gives a length-0 array.
            if ( 0 > _time_unit || 5 < _time_unit ) return null;

            Report[] _reports = ReportList( context );
            return Compare(_name,_time_unit, _reports);
        }

        /// <summary>
        /// Same name rule as the name-only overload, with TimeStyle compared as its integer value.
        /// </summary>
        private static Report[] Compare(string _name, int _time_unit, Report[] _reports)
        {
            ArrayList al = new ArrayList();
            if (_name == null || _name == "")
            {
                for(int i = 0; i<_reports.Length; i++)
                    if( (int)_reports[i].TimeStyle == _time_unit ) al.Add(_reports[i]);
            }
            else
            {
                for(int i = 0; i<_reports.Length; i++)
                    if( (int)_reports[i].TimeStyle == _time_unit && _reports[i].Name.IndexOf(_name) >=0) al.Add(_reports[i]);
            }
            return (Report[])al.ToArray(Type.GetType("Salary.Query.Report"));
        }

		public static Report[] SearchByReportNameAndReportStoped(string _name, bool _stoped,Context context)
		{
            Report[] _reports = ReportList( context );
            return Compare(_name,_stoped,_reports);
		}

        /// <summary>
        /// Keeps reports whose Stoped equals _stoped, optionally narrowed by the same substring
        /// test on Name.
        /// </summary>
        private static Report[] Compare(string _name, bool _stoped, Report[] _reports)
        {
            ArrayList al = new ArrayList();
            if (_name  == null || _name == "")
            {
                for(int i = 0; i<_reports.Length; i++)
                    if( _reports[i].Stoped == _stoped) al.Add(_reports[i]);
                 
            }
            else
            {
                for(int i = 0; i<_reports.Length; i++)
                    if( _reports[i].Stoped == _stoped && _reports[i].Name.IndexOf(_name) >=0  ) al.Add(_reports[i]);
            }
            return (Report[])al.ToArray(Type.GetType("Salary.Query.Report"));
        }

		/// <summary>
		/// 当增加，更新，删除一条记录后执行，此时需要重读Report
		/// </summary>
		/// <param name="context">上下文</param>
        private static void ReloadReports( Context context )
        {
            // Clears the entries for every connection string, not just this one; only the current
            // context's list is reloaded right away.
            hashtable_report.Clear();
            ReportList( context );
        }

		/// <summary>
		/// 获得所有的的Report
		/// </summary>
		/// <param name="context">连接实体</param>
		/// <returns>Report数组</returns>
        public static Report[] ReportList(Context context)
        {
            // A cache hit returns the stored array itself, so every caller on this connection
            // shares the same Report objects.
            if ( hashtable_report.Contains( context.db.DbConnectString ) )
                return (Report[])hashtable_report[context.db.DbConnectString];
            else
            {
                //从数据库加载Report
                context.ExecuteReader("select report_id,report_name,excel_file,format_file,data_provider,time_unit," + 
                                      "local_define,report_manager,report_parameter,report_stoped,report_scheduler from Report " +
                                      "order by report_name" );
                ArrayList _list_report=new ArrayList();
            
                // context.Reader is the reader that ExecuteReader just opened; it is read to the
                // end and then closed.
                while(context.Reader.Read())
                {
                    Report report=new Report();
                    LoadFromReader(report,context.Reader);
                    _list_report.Add(report);
                }
                context.Reader.Close();

                Report[] reports = (Report[])_list_report.ToArray(Type.GetType("Salary.Query.Report"));
                // Keyed by connection string, so two contexts on the same database share one list.
                hashtable_report[context.db.DbConnectString] = reports;
                return reports;
            }
        }
        #endregion

		#region 增加,更新,删除Report
		/// <summary>
		/// 向数据库中增加一个Report
		/// </summary>
		/// <param name="report">Report实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Insert(Report report,Context context)
		{
            // The caller's object gets the new GUID before the insert, so report.Id holds the new
            // key afterwards.
            report.Id = Guid.NewGuid();

            // report_stoped is not in the column list, so Stoped on the passed object is not
            // written by an insert.
            context.ExecuteNonQuery( string.Format( "insert into report(report_id,report_name,excel_file,format_file," + 
                "data_provider,time_unit,local_define,report_manager,report_parameter,report_scheduler) " + 
                "values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                context.db.DBString(report.Id.ToString() ),
                context.db.DBString(report.Name),
                context.db.DBString(report.ExcelFile),
                context.db.DBString(report.FormatFile),
                context.db.DBString(report.DataProviderClass),
                context.db.DBString((int)report.TimeStyle ),
                context.db.DBString(report.LocalDefine ),
                context.db.DBString(report.Manager),
                context.db.DBString(report.Parameters),
                context.db.DBString(report.Scheduler) ) );

            // 重读Report
            ReloadReports( context );
            // Returns true once the insert and the reload have run; there is no false path.
            return true;
		}

		/// <summary>
		/// 更新数据库中的Report
		/// </summary>
		/// <param name="report">Report实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Update(Report report,Context context)
		{
            // A report with a Guid.Empty id returns false without touching the database.
            if (report.Id == Guid.Empty )return false;

            // Writes every column, including report_stoped, keyed by report_id; the reload that
            // follows runs whether or not a row matched.
            context.ExecuteNonQuery( string.Format( "update Report set report_name={0},excel_file={1},format_file={2}," +
                    "data_provider={3},time_unit={4},local_define={5},report_manager={6},report_parameter={7},"+
                    "report_stoped={8},report_scheduler={9} where report_id={10}",
                    context.db.DBString(report.Name),
                    context.db.DBString(report.ExcelFile) ,
                    context.db.DBString(report.FormatFile),
                    context.db.DBString(report.DataProviderClass),
                    context.db.DBString((int)report.TimeStyle ),
                    context.db.DBString(report.LocalDefine),
                    context.db.DBString(report.Manager),
                    context.db.DBString(report.Parameters),
                    context.db.DBString(report.Stoped),
                    context.db.DBString(report.Scheduler),
                    context.db.DBString(report.Id.ToString() )) );
            // 重读Report
            ReloadReports( context );

            return true;
		}

		/// <summary>
		/// 删除数据库中的Report
		/// </summary>
		/// <param name="report">Report实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Delete(Report report,Context context)
		{
            // Same Guid.Empty guard as Update; the cache is reloaded even when no row was deleted.
            if (report.Id == Guid.Empty )return false;
            context.ExecuteNonQuery( "delete from Report where report_id="+context.db.DBString(report.Id.ToString()) );

            // 重读Report
            ReloadReports( context );

            return true;
		}
		#endregion
    }
}
