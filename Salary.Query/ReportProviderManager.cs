/*
 * Picks and initializes the report data provider named by a report's DataProviderClass, and builds
 * the key/value table of environment values that QueryUnitReportDataProvider extends with its
 * runtime parameters.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Salary.Common;
using Salary.Common.Context;
using Salary.Query.DataAccess;
using Salary.DataAccess;
using Salary.Common.Time;

namespace Salary.Query
{
	/// <summary>
	/// 负责在编辑报表时提供数据
	/// </summary>
	public class ReportProviderManager
	{
		/// <summary>
		/// 获取一个Provider
		/// </summary>
		/// <param name="reportDefine"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static IReportDataProvider GetProvider(Report reportDefine, Context context)
		{
			IReportDataProvider provider=null;
			// The key is compared lowercased; an empty key or "default" gives the query provider,
			// and any unlisted key leaves provider null, which throws below.
			switch (reportDefine.DataProviderClass.ToLower())//得到新报表数据提供者的类型
			{
				case "":
				case "default":
					provider = new QueryReportDataProvider();//根据查询类型创建新报表数据的查询类
					break;
				case "queryunit"://根据查询提供新报表的数据
					provider = new QueryUnitReportDataProvider();//根据查询类型创建新报表数据的查询类
					break;
				case "zzspb":
					provider = new ZZSPBReportDataProvider();
					break;
				case "个人信息采集表":
					provider = new GRXXCJBReportDataProvider();
					break;
                
			}
			if(provider == null)
				throw new Exception("指定的报表的数据提供者不存在");

			//初始化报表的定义
			provider.Init(reportDefine,context);

			// Returned already initialized; any exception from Init reaches the caller.
			return provider;
 
		}

		/// <summary>
		/// 应用环境变量table
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public static DataTable ApplicationVariable(Context context)
		{
			//取以下变量： 操作员，工作日期，系统日期
			 
			string siteName;
			// Site name from ApplicationParameter, with 示例单位 used when the query result is null.
			object siteNameValue = context.ExecuteScalar("select parameter_value from ApplicationParameter where parameter_name='站点名称'");
			if(siteNameValue==null)
				siteName = "示例单位";
			else
				siteName = (string) siteNameValue;
    

			DataTable table = null;
			table = new DataTable("系统参数");
			table.Columns.Add("key", Type.GetType("System.String"));
			table.Columns.Add("value", Type.GetType("System.Object"));

			// One object[] buffer is refilled per row, since Rows.Add copies the values; dates are
			// written as year年month月day日 with no zero padding.
			object[] row = {"工作日期", null};
			row[1] =  TimeController.CurrentDate(context).Year+"年"+ TimeController.CurrentDate(context).Month+"月"+TimeController.CurrentDate(context).Day+"日";
			table.Rows.Add(row);

			row[0] = "系统日期";
			row[1] = DateTime.Today.Year+"年"+DateTime.Today.Month+"月"+DateTime.Today.Day+"日";
			table.Rows.Add(row);

			row[0] = "操作员";
			row[1] = context.Logon.RealName;
			table.Rows.Add(row);

  		
			row[0] = "站点名称";
			row[1] = siteName;
			table.Rows.Add(row);



			return table;

		}
	}
}
