/*
 * Picks and initializes the text output data provider named by a TextOutput's DataProviderClass,
 * and builds a one-row table of environment values.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Salary.Common;
using Salary.Common.Context;
using Salary.Query.DataAccess;
using Salary.Common.Time;

namespace Salary.Query
{
	/// <summary>
	/// 负责在编辑报表时提供数据
	/// </summary>
	public class TextProviderManager
	{
      
		/// <summary>
		/// 获取一个Provider
		/// </summary>
		/// <param name="textDefine"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static ITextDataProvider GetProvider(TextOutput textDefine, Context context)

		{
			ITextDataProvider provider=null;

			// Null, empty or "default" in any case selects the query provider, and "datacompare"
			// the compare provider; the two tests cannot both match, and any other key throws
			// below.
			if(textDefine.DataProviderClass==null || textDefine.DataProviderClass=="" ||textDefine.DataProviderClass.ToLower()=="default")
				provider = new QueryTextDataProvider();//根据查询类型创建新报表数据的查询类
			if(textDefine.DataProviderClass!=null && textDefine.DataProviderClass.ToLower()=="datacompare")//根据查询提供新报表的数据
				provider = new DataCompareTextDataProvider();//根据查询类型创建新报表数据的查询类

			if(provider == null)
				throw new Exception("指定的报表的数据提供者不存在");

			//初始化报表的定义
			provider.Init(textDefine,context);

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

			DataTable table = null;
			// Unlike ReportProviderManager's key/value rows, each value here is a typed column of
			// a single row and dates stay DateTime values; the system date comes from
			// DateTime.Now, so it includes the time of day.
			table = new DataTable("系统参数");
			table.Columns.Add("工作日期", Type.GetType("System.DateTime"));
			table.Columns.Add("操作员", Type.GetType("System.String"));
			table.Columns.Add("系统日期", Type.GetType("System.DateTime"));

			DataRow row = table.NewRow();
			row["工作日期"] = TimeController.CurrentDate(context);
			row["系统日期"] = DateTime.Now;
			row["操作员"] = context.Logon.RealName;
			table.Rows.Add(row);
			return table;

		}
	}
}
