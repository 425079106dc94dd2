/*
 * Builds report data from one or more stored queries. Init reads query Guids from the report's
 * Parameters string and loads each query. GetRuntimeParameters turns the request's time range and
 * its unit, section and employee filters into labelled display values. GetData runs each query,
 * stacks the rows into one Result table with translated enum columns, and returns it beside an
 * environment table holding system values plus those labels. When the range spans more than one
 * month, the rows are pivoted into one row per key with a value column per month; Init must run
 * first, since both other methods read reportDefine and querys.
 */
using System;
using System.Collections.Specialized; using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using System.Data;
using System.Collections;
using System.Text;
using Salary.DataAccess;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Query.DataAccess;
using Salary.DataConfig;
using Fetch.Common;

namespace Salary.Query
{
	public class QueryUnitReportDataProvider:IReportDataProvider
	{

		private System.Enum timeunin = TimeScope.TimeUnit.Month;
		public System.Enum TimeUnin
		{
			get
			{
				return timeunin;
			}
			set
			{
				timeunin = value;
			}
		}

		private Context _Context;
		private Report reportDefine;
		/// <summary>
		/// Queries in the order their Guids appear in the queryid value; GetData appends their rows
		/// in this same order.
		/// </summary>
		private Query[] querys;

		/// <summary>
		/// Starts empty so RuntimeParameters can be read before GetRuntimeParameters, which
		/// replaces it on each call.
		/// </summary>
		private NameValueCollection runtimeParameters=new NameValueCollection();

		public QueryUnitReportDataProvider()
		{
		}

		#region IReportDataProvider 成员

		/// <summary>
		/// Reads '&amp;'-separated key=value pairs such as "queryid=guidA,guidB" and loads each
		/// listed query; throws when no queryid pair exists, a Guid is empty, or a query is not
		/// found.
		/// </summary>
		public void Init(Report report,Context context)
		{
			_Context = context;
			this.reportDefine = report;


			if(reportDefine.Parameters=="" || reportDefine.Parameters==null)
				throw new System.Exception("指定报表定义不正确");//找不到报表定义

			string[] pairs = reportDefine.Parameters.Split("&".ToCharArray());
			string[] queryIds = null;
			
			for(int i=0;i<pairs.Length;i++)
			{
				if(pairs[i].Trim()=="")
					continue;
				// Pairs with no '=' or more than one, or with an empty key or value, are skipped;
				// a repeated queryid pair replaces the earlier list.
				string[] keyValue = pairs[i].Split("=".ToCharArray());
				if(keyValue.Length!=2 )
					continue;
				if(keyValue[0]=="" || keyValue[1]=="")
					continue;
				// Key matching ignores case, and every key other than queryid is ignored.
				switch (keyValue[0].ToLower())
				{
					case "queryid":
						queryIds = keyValue[1].Split(",".ToCharArray());													
						break;

					default:
						break;
				}
		
			}
		
			if(queryIds==null)
				throw new System.Exception("指定报表定义不正确");
			int queryCount = queryIds.Length;//查询结果个数
			querys = new Query[queryCount];
 
			for(int k =0;k<queryCount;k++)
			{
				Guid queryid = new Guid(queryIds[k]);
				if(queryid==System.Guid.Empty)
					throw new System.Exception("指定报表定义不正确,需要指定查询ID");
				//初始化查询结果
				querys[k] = QueryDataAccess.SearchById(queryid,context);
 
				//判断查询Id是否正确
				if(querys[k]==null)
					throw new System.Exception("指定报表定义不正确,需要指定正确的查询ID");  

			}
		}

		/// <summary>
		/// Rebuilds runtimeParameters: a 报表时间 label for the range, then whichever unit, section and
		/// employee filters are set; those three keys keep their leading space.
		/// </summary>
		public void GetRuntimeParameters(RuntimeInfo info)
		{
			runtimeParameters = new NameValueCollection();
			// The Year, Season and HalfYear branches label the first and last of these periods,
			// while the month branch reads info.Time directly.
			TimeScope[] scopes = info.Time.Split(reportDefine.TimeStyle);

			StringBuilder time =new StringBuilder();
			if(reportDefine.TimeStyle==TimeScope.TimeUnit.Year)
			{
						
				int year1 = scopes[0].FromDate.Year;
				int year2 = scopes[scopes.Length-1].ToDate.Year;
				time.Append(year1);
				if(year2!=year1)
				{
					time.Append('-');
					time.Append(year2);
				
				}
				time.Append("年度");
		
			}
			else if(reportDefine.TimeStyle==TimeScope.TimeUnit.Season)
			{
						
				int year1 = scopes[0].FromDate.Year;
				int year2 = scopes[scopes.Length-1].ToDate.Year;

				// Quarter from the period's start month: month 8 gives (8-1)/3+1 = 3; the end
				// quarter also uses its period's FromDate.
				int season1 = (scopes[0].FromDate.Month-1)/3+1;
				int season2 = (scopes[scopes.Length-1].FromDate.Month-1)/3+1;
                
				time.Append(year1);
				time.Append("年");
				time.Append(season1);
				time.Append("季度");
				if(year2!=year1 || season1 != season2)
				{
					time.Append('-');
					if(year2!=year1)
					{
						time.Append(year2);
						time.Append("年");
					}
					time.Append(season2);
					time.Append("季度");
										
				}
			}
			else if(reportDefine.TimeStyle==TimeScope.TimeUnit.HalfYear)
			{
						
				int year1 = scopes[0].FromDate.Year;
				int year2 = scopes[scopes.Length-1].ToDate.Year;

				// A period starting in January is the first half; any other start month counts as
				// the second half.
				string half1 = scopes[0].FromDate.Month==1?"上半年":"下半年";
				string half2 = scopes[scopes.Length-1].FromDate.Month==1?"上半年":"下半年";


				time.Append(year1);
				time.Append("年");
				time.Append(half1);
				if(year2!=year1 || half1!= half2)
				{
					time.Append('-');
					if(year2!=year1)
					{
						time.Append(year2);
						time.Append("年");
					}
					time.Append(half2);
										
				}
			}
			else
			{
			
				int year1 = info.Time.FromDate.Year;
				int year2 = info.Time.ToDate.Year;
				int month1 = info.Time.FromDate.Month;
				int month2 = info.Time.ToDate.Month;
				time.Append(year1);
				time.Append("年"); 
				time.Append(month1);
				time.Append("月");
				// The end part is added only when the range spans more than one month, and its
				// year only when the years differ, giving e.g. Y年1月-3月.
				if(year2!=year1 || month1!=month2)
				{
					time.Append('-');
					if(year2!=year1)
					{
						time.Append(year2);
						time.Append("年"); 
					}
					time.Append(month2);
					time.Append("月");
				}
			
			}
		
			//报表时间
			runtimeParameters.Add("报表时间",time.ToString());

			// A single DeptID takes priority; otherwise DeptIDs are joined with commas, and with
			// neither set no unit entry is added.
			if(info.DeptID!=0)
				runtimeParameters.Add(" 单位",info.DeptID.ToString());
			else
				
				if(info.DeptIDs.Length>0)
			{
				string tmpDepttoAdd="";
				for(int j=0;j<info.DeptIDs.Length;j++)
				{
					if(j>0)						//单位之间加上","
						tmpDepttoAdd +=",";	

					tmpDepttoAdd +=info.DeptIDs[j];
				}
				runtimeParameters.Add(" 单位",tmpDepttoAdd);
			}

			//部门，部门与单位一起出现
			if(info.DeptID!=0 && info.SecID!=0)
				runtimeParameters.Add(" 部门",info.SecID.ToString());
			//个人
			if(info.EmpID!=0)
				runtimeParameters.Add(" 个人",info.EmpID.ToString());
		}

		/// <summary>
		/// Returns null as soon as any query yields no result, even after earlier queries have been
		/// merged.
		/// </summary>
		public DataSet GetData(RuntimeInfo info)
		{      
			GetRuntimeParameters(info);
			//存储按月份进行区分的字段名
			string[] keyMonth = new string[1];
			string[] valueMonth = new string[1];
			ArrayList alKeys = new ArrayList();

			// One more than the month difference PowerTools.DateDiff reports for the range; only
			// values above 1 cause the pivot below.
			int monthCount = PowerTools.DateDiff("m",info.Time.ToDate,info.Time.FromDate)+1;
	
			DataSet newSet = new DataSet(); 
			//存储结果表
			DataTable resultTable=null; 
			
			// Environment rows from ReportProviderManager, followed by each runtime parameter as a
			// key/value row.
			DataTable tableEnv = ReportProviderManager.ApplicationVariable(_Context);
			for (int i=0;i< runtimeParameters.Count;i++)
			{
				object[] row = new object[2];
				row[0] = runtimeParameters.GetKey(i);
				row[1] = runtimeParameters.Get(i);
				tableEnv.Rows.Add(row);
			}

			for(int k =0;k<querys.Length;k++)
			{
				//初始化查询结果
				QueryExecutor executor = new QueryExecutor(querys[k],_Context,info,reportDefine.TimeStyle);
				QueryResultCollection results =executor.Execute(_Context);
				//是否存在查询结果
				if(results.Count==0)
					return null;
				//复制表结构
				if(k==0)
				{
					// Only the first query's first result supplies the schema, and rows are added
					// by ItemArray, so later matrices have to line up with it by column position.
					resultTable = results[0].DataMatrix.Clone();
					resultTable.TableName = "Result";
					newSet.Tables.Add(resultTable);
				}
				// Row index where this query's rows begin, so translations below touch only rows
				// appended in this pass.
				int start = resultTable.Rows.Count;
				for(int j=0;j<results.Count;j++)
				{
					foreach(DataRow row in results[j].DataMatrix.Rows)
						resultTable.Rows.Add(row.ItemArray);
				}
 
				//调整查询结变翻译
				for(int i=0;i<results[0].Items.Length;i++)
				{
					// On the first query every item but the last two becomes a grouping key; the
					// second-to-last names the date column and the last the value column, and
					// these two are reset on each query, so the last query's titles win.
					string columnCaption = results[0].Items[i].Title;
                    //单位，部门，年月份，工资项-分部门汇总列
					if(k==0 && i< results[0].Items.Length-2)
						alKeys.Add(columnCaption);

					//单位，部门，年月份，工资项-分月按照部门汇总 字段列
					if(i == results[0].Items.Length-2)
						keyMonth[0] = columnCaption;
					//区分月份字段
					if(i == results[0].Items.Length-1)
						valueMonth[0] = columnCaption;
	
					if(columnCaption!="" && columnCaption!=null)
					{
					
						// Items with an Enum and a non-zero Length get an extra string column,
						// added once on the first query and found by its title, that holds the
						// translated text of every appended row.
						if(results[0].Items[i].Enum!= null && results[0].Items[i].Length!=0)
						{
							if(k==0)		//修改字段类型
								resultTable.Columns.Add(columnCaption,System.Type.GetType("System.String"));
							// The column is found by title; each appended row, counted across this
							// query's results from start, receives GetPublicTranslate's text for
							// its result row and item.
							int index = resultTable.Columns.IndexOf(columnCaption);
							resultTable.Columns[index].ColumnName = columnCaption;
 
							//更改所有添加行的翻译
							for(int m=0,r=start;m<results.Count;m++)
								for(int j=0;j<results[m].DataMatrix.Rows.Count;j++,r++)
									resultTable.Rows[r][index] = results[m].GetPublicTranslate(j,i,info,_Context);
							resultTable.Columns[index].ColumnName = columnCaption;
				
						}
						else
						{
							// Other titled items rename the cloned column at position i; added
							// string columns go at the end, so they do not shift these positions.
							resultTable.Columns[i].ColumnName = columnCaption;
						}
					
					}
				
				}	
		

			}


			//重新整理结果
			if(monthCount>1)
			{
				// The pivot starts a fresh DataSet with the environment table first; the stacked
				// resultTable is dropped.
				newSet = new DataSet();
				newSet.Tables.Add(tableEnv);

				string key = keyMonth[0];
				string value = valueMonth[0];
				object[] keyValue = new object[alKeys.Count];
			
				// Reused for every new row; Rows.Add copies its values into a new DataRow, so
				// refilling it does not alter added rows.
				object[] newRow = new object[alKeys.Count+monthCount];
				string strdKey="";  //分组主键
			
			
				//newtable
				newSet.Tables.Add("Result");
				DataTable newTable = newSet.Tables["Result"];
				DataView dView = newTable.DefaultView;
	  
          
				//key列
				for(int i =0;i<alKeys.Count;i++)						//每列
				{
					string keyvalue =(string)alKeys[i];
					newTable.Columns.Add(keyvalue,resultTable.Columns[keyvalue].DataType);
					strdKey +=keyvalue+",";					
				}
				strdKey = strdKey.Substring(0,strdKey.Length-1);
 
				// Sorting on all key columns lets FindRows look rows up by key values given in
				// that same order.
				dView.Sort = strdKey;
			
				//Value列
				newTable.Columns.Add(value+'1',resultTable.Columns[value].DataType);
 
				// With value title "X" and monthCount 3 the columns are X1, X2, X3, placed after
				// the key columns.
				for(int i=0;i<monthCount-1;i++)
  					newTable.Columns.Add(value+(i+2),resultTable.Columns[value].DataType);  

				foreach(DataRow row in resultTable.Rows)
				{
					// The date column must parse as a DateTime; its month offset picks the target
					// column, e.g. 3 keys and offset 1 give index 3+1 = 4, the second month
					// column.
					DateTime tmpDate = DateTime.Parse(row[key].ToString());
					int month = (PowerTools.DateDiff("m",tmpDate,info.Time.FromDate));
                    
					for(int j=0;j<alKeys.Count;j++)
						keyValue[j] = row[(string)alKeys[j]];
					DataRowView[] findRow = dView.FindRows(keyValue);
					// A new key gets 0 in every other month; for an existing key a later row for
					// the same month overwrites the earlier value.
					if(findRow.Length==0)					//新生成一行
					{
						for(int k=0;k<alKeys.Count;k++)
							newRow[k] = keyValue[k];
						for(int k=0;k<monthCount;k++)
						{
							if(month==k)
								newRow[alKeys.Count+k] = row[value];
							else
								newRow[alKeys.Count+k] = 0;
                                
						}
						newTable.Rows.Add(newRow);
					}
					else
						findRow[0][alKeys.Count+month] = row[value];
				
				}
			}
	  
		

			else        //直接返回
			{
				// Without pivoting, the stacked Result table is returned with the environment
				// table added after it.
				newSet.Tables.Add(tableEnv);
			}
			return newSet;
		}

		public NameValueCollection RuntimeParameters
		{
			get
			{
				return runtimeParameters;
			}
		}

		public Report ReportDefine
		{
			get
			{
				return reportDefine;
			}
		}

		#endregion

	}
}
