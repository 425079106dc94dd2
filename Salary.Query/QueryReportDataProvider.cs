/*
 * Feeds a report with data from saved queries. Init parses the report's Parameters for a queryid
 * list and loads each query, so it must run before GetData. GetData builds runtime parameters from
 * the RuntimeInfo and writes them as rows of the application-variable table. It then runs each
 * query and merges all rows into one table named "Result", laid out like the first query's first
 * result.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// QueryReportDataProvider 的摘要说明。
	/// </summary>
	public class QueryReportDataProvider:IReportDataProvider
	{
		Context _Context;
		public QueryReportDataProvider()
		{
		}

		#region IReportDataProvider 成员

		private NameValueCollection runtimeParameters;
		private Report reportDefine;
		private Query[] querys;
		public void Init(Report report, Salary.Common.Context.Context context)
		{
			_Context = context;
			reportDefine = report;
			if(reportDefine.Parameters == "" || reportDefine.Parameters == null)
				throw new Exception("指定报表定义不正确");
			string[] pairs;
			// For "queryid=g1,g2&x=1", ids becomes {g1, g2}. The key is matched
			// case-insensitively, and a later queryid pair replaces an earlier one. Pairs without
			// exactly one '=' or with an empty side are skipped.
			pairs = reportDefine.Parameters.Split("&".ToCharArray());
			string[] ids = null;
			for(int i=0;i<pairs.Length;i++)
			{
				if(pairs[i].Trim() == "")
					continue;
				string[] keyValue = pairs[i].Split("=".ToCharArray());
				if(keyValue.Length != 2)
					continue;
				if(keyValue[0] == "" || keyValue[1] == "")
					continue;
				switch(keyValue[0].ToLower())
				{
					case "queryid":
						ids = keyValue[1].Split(",".ToCharArray());
						break;
					default:
						continue;
				}
			}
			if(ids == null)
				throw new Exception("指定报表定义不正确");
			int size = ids.Length;
			querys = new Query[size];

			for (int i=0;i<size;i++) 
			{
				// Malformed GUID text throws from the Guid constructor. An empty GUID and an ID
				// that finds no query also throw.
				Guid id = new Guid(ids[i]);
				if(id == Guid.Empty)
					throw new Exception("指定报表定义不正确,需要指定查询ID");
				querys[i] = Salary.Query.DataAccess.QueryDataAccess.SearchById(id,context);
				if(querys[i] == null)
					throw new Exception("指定报表定义不正确,需要指定正确的查询ID");
			}
		}

		public NameValueCollection RuntimeParameters
		{
			get
			{
				return this.runtimeParameters;
			}
		}

		public void GetRuntimeParameters(RuntimeInfo info)
		{
			runtimeParameters = new NameValueCollection();
			// For year, season and half-year styles, the text spans the first scope's start to the
			// last scope's end.
			TimeScope[] times = info.Time.Split(reportDefine.TimeStyle);
			System.Text.StringBuilder dataTime=new System.Text.StringBuilder();
			int fromYearTB;
			int toYearTB;
			switch(reportDefine.TimeStyle)
			{
				case TimeScope.TimeUnit.Year:
					fromYearTB=times[0].FromDate.Year;
					toYearTB=times[times.Length -1].ToDate.Year;
					dataTime.Append(fromYearTB);
					if(toYearTB!=fromYearTB)
					{
						dataTime.Append('-');
						dataTime.Append(toYearTB);
					}
					dataTime.Append("年度");
					break;
				case TimeScope.TimeUnit.Season:
					fromYearTB=times[0].FromDate.Year;
					toYearTB=times[times.Length -1].ToDate.Year;
					// Maps months 1–3 to 1, 4–6 to 2 and so on; month 8 gives 7/3+1 = 3.
					int fromSeasonTB=(times[0].FromDate.Month-1)/3+1;
					int toSeasonTB=(times[times.Length -1].FromDate.Month-1)/3+1;
					dataTime.Append(fromYearTB);
					dataTime.Append("年");
					dataTime.Append(fromSeasonTB);
					dataTime.Append("季度");
					if(toYearTB!=fromYearTB || fromSeasonTB!=toSeasonTB)
					{
						dataTime.Append('-');
						if(toYearTB!=fromYearTB)
						{
							dataTime.Append(toYearTB);
							dataTime.Append("年");
						}
						dataTime.Append(toSeasonTB);
						dataTime.Append("季度");
					}
					break;
				case TimeScope.TimeUnit.HalfYear:
					fromYearTB=times[0].FromDate.Year;
					toYearTB=times[times.Length -1].ToDate.Year;
					string fromHalfYearTB;	
					// A half starting in month 1 is 上半年, any other start 下半年.
					if(times[0].FromDate.Month==1)
						fromHalfYearTB="上半年";
					else
						fromHalfYearTB="下半年";
					string toHalfYearTB;	
					if(times[times.Length -1].FromDate.Month==1)
						toHalfYearTB="上半年";
					else
						toHalfYearTB="下半年";
					dataTime.Append(fromYearTB);
					dataTime.Append("年");
					dataTime.Append(fromHalfYearTB);
					if(toYearTB!=fromYearTB || fromHalfYearTB!=toHalfYearTB)
					{
						dataTime.Append('-');
						if(toYearTB!=fromYearTB)
						{
							dataTime.Append(toYearTB);
							dataTime.Append("年");
						}
						dataTime.Append(toHalfYearTB);
					}
					break;
				
				// Every other style formats month-based text straight from info.Time without
				// splitting.
				default:
					fromYearTB=info.Time.FromDate.Year;
					toYearTB=info.Time.ToDate.Year;
					int fromMonthTB=info.Time.FromDate.Month;
					int toMonthTB=info.Time.ToDate.Month;
					dataTime.Append(fromYearTB);
					dataTime.Append("年");
					dataTime.Append(fromMonthTB);
					dataTime.Append("月");
					if(toYearTB!=fromYearTB || fromMonthTB!=toMonthTB)
					{
						dataTime.Append('-');
						if(toYearTB!=fromYearTB)
						{
							dataTime.Append(toYearTB);
							dataTime.Append("年");
						}
						dataTime.Append(toMonthTB);
						dataTime.Append("月");
					}
					break;
			}
			this.runtimeParameters.Add("数据时间",dataTime.ToString());
			// Append changes the same builder, so this value is the period text followed by "1日".
			this.runtimeParameters.Add("工资日期",dataTime.Append("1日").ToString());
			// A single DeptID is shown by its name from DepartmentEnum; otherwise any DeptIDs are
			// written as numbers joined by commas.
			if(info.DeptID != 0)
				this.runtimeParameters.Add("单位",(new DepartmentEnum(info.Time,_Context)).GetByKey(info.DeptID.ToString()));
			else if(info.DeptIDs.Length > 0)
			{
				string str = "";
				for(int i=0;i<info.DeptIDs.Length;i++)
				{
					if(i > 0)
						str += ",";
					str += info.DeptIDs[i];
				}
				this.runtimeParameters.Add(" 单位",str);
			}
			// The section is only added when both DeptID and SecID are set.
			if(info.DeptID != 0 && info.SecID != 0)
				this.runtimeParameters.Add("部门",info.SecID.ToString());
			if(info.EmpID != 0)
				this.runtimeParameters.Add("个人",info.EmpID.ToString());
		}

		public DataSet GetData(RuntimeInfo info)
		{
			GetRuntimeParameters(info);

			QueryExecutor executor;
			QueryResultCollection results;
			DataSet ds = new DataSet();
			DataTable dt = null;
			// Each runtime parameter becomes one (key, value) row of this table.
			DataTable rpa = ReportProviderManager.ApplicationVariable(_Context);
			for (int i = 0; i < this.runtimeParameters.Count; i++)
			{
				object[] objs = new object[2];
				objs[0] = runtimeParameters.GetKey(i);
				objs[1] = runtimeParameters.Get(i);
				rpa.Rows.Add(objs);
			}
			
			ds.Tables.Add(rpa);
			//每个查询的结果
			for (int i = 0; i < this.querys.Length; i++)
			{
				executor = new QueryExecutor(this.querys[i],_Context,info,this.reportDefine.TimeStyle);
				results = executor.Execute(_Context);
				// If any query returns no results, the whole call returns null, dropping what
				// earlier queries merged.
				if(results.Count == 0)
					return null;

				// The table's columns are cloned once from the first query's first result. Later
				// rows are added by ItemArray, so they must line up with those columns by
				// position.
				if (i==0) {
					dt = results[0].DataMatrix.Clone();
					dt.TableName = "Result";
					ds.Tables.Add(dt);
				}
				//合并查询结果
				int start = dt.Rows.Count;
				for(int j = 0; j < results.Count; j++)
				{
					foreach(DataRow dr in results[j].DataMatrix.Rows)
						dt.Rows.Add(dr.ItemArray);
				}

				// Titles come from the first result's items. An enum item with non-zero Length
				// gets an added string column, created only for the first query, that holds
				// translated text. Other titled items rename column j.
				for (int j=0;j<results[0].Items.Length;j++) {

					string title = results[0].Items[j].Title;

					if (title!="" && title!=null) {

						if (results[0].Items[j].Enum!=null && results[0].Items[j].Length!=0) {

							if (i==0) {
								dt.Columns.Add (title,typeof(string));
							}

							// A translated enum value is written to the column of its title, for
							// the rows of every result of this query; r counts on from the first
							// row appended for this query.
							int index = dt.Columns.IndexOf(title);
							dt.Columns[index].ColumnName = title;

							// r walks the appended rows in order; with start 10 and results of 3
							// and 2 rows, r runs from 10 to 14.
							for (int k=0,r=start;k<results.Count;k++)
								for (int x=0;x<results[k].DataMatrix.Rows.Count;x++,r++) {
									dt.Rows[r][index]=
										results[k].GetPublicTranslate(x,j,info,_Context);
								}
							

							dt.Columns[index].ColumnName = title;

						} else {
							dt.Columns[j].ColumnName = title;
						}
					}
				}
			}
			return ds;
		}

		public Report ReportDefine
		{
			get
			{
				return this.reportDefine;
			}
		}
		#endregion
	}
}
