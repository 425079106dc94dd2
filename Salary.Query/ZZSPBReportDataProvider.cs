/*
 * Builds the DataSet for a salary report. Init parses the report's parameter string into named
 * groups of query ids and stores the context and report, so it must run before the other methods.
 * GetData calls GetRuntimeParameters and writes the resulting pairs into the application variable
 * table. It then adds a month-over-month pay change table, followed by one table per query group,
 * built by appending each query's rows and translating enumerated columns. Rows of the 考核情况 group
 * are padded to one per person for each listed year.
 */
namespace Salary.Query
{
	using System;
	using System.Text;
	using System.Data;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Security.Cryptography;
	using Salary.DataConfig;
	using Salary.DataAccess;
	using Salary.Purview;
	using Salary.Common.Time;
	using Salary.Common.Enum;
	using Salary.Common.Field;
	using Salary.Common.Context;



	//在RuntimeParameters中增加了工资日期属性
	public class ZZSPBReportDataProvider : IReportDataProvider
	{
		private Context		_Context;
		/// <summary>
		/// Rebuilt by each GetRuntimeParameters call, and null before the first one.
		/// </summary>
		private	NameValueCollection runtimeParameters;
		private Report reportDefine;
		//报表中使用的查询
		private ArrayList querygroups;

		/// <summary>
		/// Entry i names group i and its table, and querygroups[i] holds that group's query ids as
		/// a string[].
		/// </summary>
		private string[] querygroupnames;
	
		public ZZSPBReportDataProvider()
		{
			
		}
		/// <summary>
		/// Parameters are &amp;-separated key=value pairs, and queryid lists '|'-separated groups
		/// written name:id1,id2. So queryid=A:g1,g2|B:g3 yields group A with {g1,g2} and group B
		/// with {g3}.
		/// </summary>
		public void Init(Report report, Context context)
		{
			this._Context = context;
			querygroups=new ArrayList();
			this.reportDefine = report;
			reportDefine.Parameters ="queryid=基本信息:0d7e9f99-af2f-47b1-8f5c-e571057ea9f7|考核情况:86dde7a8-37da-4a43-aaa1-aad0f207a7e6";
			if(reportDefine.Parameters == "" || reportDefine.Parameters == null)
				throw new Exception("指定报表定义不正确");

			//取出QueryId参数
			string[] parameters = reportDefine.Parameters.Split("&".ToCharArray());
			string[] queryids=null;
			foreach(string parameter in parameters)
			{
				if(parameter.Trim() == "")
					continue;
				string[] splits = parameter.Split("=".ToCharArray());
				// A pair with no '=' or with several, or with an empty side, is skipped.
				if(splits.Length != 2)
					continue;
				if(splits[0] == "" || splits[1] == "")
					continue;

				switch(splits[0].ToLower())
				{
					case "queryid":
						queryids = splits[1].Split('|');
						break;
					default:
						break;
				}
			}
			// With no queryid pair, queryids is still null and this line throws
			// NullReferenceException.
			querygroupnames=new string[queryids.Length];
			//从每个queryid参数中找到查询
			for(int i=0;i<queryids.Length;i++ )
			{
				querygroupnames[i]=queryids[i].Split(':')[0];
				// A group with no ':' throws IndexOutOfRangeException here.
				string[] groupQueryIds=queryids[i].Split(':')[1].Split(',');
				querygroups.Add(groupQueryIds);
			}
		}

		
		/// <summary>
		/// Replaces runtimeParameters with a 数据时间 label for the span and a 工资日期 value, then adds
		/// unit, section and person entries only for non-zero ids.
		/// </summary>
		public void GetRuntimeParameters(RuntimeInfo info)
		{
			runtimeParameters = new NameValueCollection();
            // The first and last scopes are read below, so an empty split throws
            // IndexOutOfRangeException.
            TimeScope[] timeScopes = info.Time.Split(this.reportDefine.TimeStyle);

            int startyear, endyear;
            StringBuilder sbuilder = new System.Text.StringBuilder();
            switch (this.reportDefine.TimeStyle)
            {
                case TimeScope.TimeUnit.Year:
                    startyear = timeScopes[0].FromDate.Year;
                    endyear = timeScopes[timeScopes.Length - 1].ToDate.Year;
                    sbuilder.Append(startyear);
                    if (endyear != startyear)
                    {
                        sbuilder.Append('-');
                        sbuilder.Append(endyear);
                    }
                    sbuilder.Append("年度");
                    break;
                case TimeScope.TimeUnit.Season:
                    string startSemester;
                    string endSemester;
                    startyear = timeScopes[0].FromDate.Year;
                    endyear = timeScopes[timeScopes.Length - 1].ToDate.Year;

                    // July gives (7-1)/3+1 = 3. The end quarter uses the last scope's FromDate,
                    // while the end year uses its ToDate.
                    int startQuarter = (timeScopes[0].FromDate.Month - 1) / 3 + 1;
                    int endQuarter = (timeScopes[timeScopes.Length - 1].FromDate.Month - 1) / 3 + 1;

                    sbuilder.Append(startyear);
                    sbuilder.Append("年");
                    sbuilder.Append(startQuarter);
                    sbuilder.Append("季度");
                    // The end repeats the year only when it differs: 2020 quarter 4 to 2021
                    // quarter 1 gives 2020年4季度-2021年1季度, while quarters 1 to 3 of 2020 give
                    // 2020年1季度-3季度.
                    if (startyear != endyear || startQuarter != endQuarter)
                    {
                        sbuilder.Append('-');
                        if (startyear != endyear)
                        {
                            sbuilder.Append(endyear);
                            sbuilder.Append("年");
                        }
                        sbuilder.Append(endQuarter);
                        sbuilder.Append("季度");
                    }
                    break;
                case TimeScope.TimeUnit.HalfYear:
                    startyear = timeScopes[0].FromDate.Year;
                    endyear = timeScopes[timeScopes.Length - 1].ToDate.Year;

                    // A scope starting in January is 上半年, and any other start month is 下半年.
                    if (timeScopes[0].FromDate.Month == 1)
                        startSemester = "上半年";
                    else
                        startSemester = "下半年";

                    if (timeScopes[timeScopes.Length - 1].FromDate.Month == 1)
                        endSemester = "上半年";
                    else
                        endSemester = "下半年";

                    sbuilder.Append(startyear);
                    sbuilder.Append("年");
                    sbuilder.Append(startSemester);

                    if (startyear != endyear || startSemester != endSemester)
                    {
                        sbuilder.Append('-');
                        if (startyear != endyear)
                        {
                            sbuilder.Append(endyear);
                            sbuilder.Append("年");
                        }
                        sbuilder.Append(endSemester);
                    }
                    break;
                default:
                    // Other time styles read info.Time directly instead of the scopes, so March to
                    // May 2020 gives 2020年3月-5月.
                    startyear = info.Time.FromDate.Year;
                    endyear = info.Time.ToDate.Year;
                    int startMonth = info.Time.FromDate.Month;
                    int endMonth = info.Time.ToDate.Month;
                    sbuilder.Append(startyear);
                    sbuilder.Append("年");
                    sbuilder.Append(startMonth);
                    sbuilder.Append("月");
                    if (endyear != startyear || startMonth != endMonth)
                    {
                        sbuilder.Append('-');
                        if (endyear != startyear)
                        {
                           sbuilder.Append(endyear);
                            sbuilder.Append("年");
                        }
                        sbuilder.Append(endMonth);
                        sbuilder.Append("月");
                    }
                    break;
            }
			
			
			runtimeParameters.Add("数据时间", sbuilder.ToString());
			//工资日期应该是数据时间队列的最后一个时间段的结束时间,这里只传入到月就可以了
			DateTime payDate = timeScopes[timeScopes.Length - 1].ToDate;
			// The day is always 1, so a last scope ending 2021-06-30 gives 2021年6月1日.
			runtimeParameters.Add("工资日期", payDate.Year + "年" + payDate.Month + "月1日");
			
			// A single DeptID takes precedence and is shown as DepartmentEnum's name for it.
			// Otherwise the DeptIDs are joined with commas, so {3,7} gives 3,7.
			if (info.DeptID != 0)
				runtimeParameters.Add("单位",new DepartmentEnum(info.Time,this._Context).GetByKey(info.DeptID.ToString()));
			else if(info.DeptIDs.Length>0)
			{
				string depts="";
				for(int i=0;i<info.DeptIDs.Length;i++)
				{
					if(i>0)depts+=",";
					depts+=info.DeptIDs[i];
				}
				runtimeParameters.Add(" 单位",depts);
			}

			
			
			// A section is added only when a DeptID is also set.
			if (info.DeptID != 0 && info.SecID != 0)
				runtimeParameters.Add("部门", info.SecID.ToString());
			
			if (info.EmpID != 0)
				runtimeParameters.Add("个人", info.EmpID.ToString());
			
		}
		
		/// <summary>
		/// Tables are added in a fixed order: the variables, then 工资变动信息, then one per query group
		/// in Init's order.
		/// </summary>
		public DataSet GetData(RuntimeInfo info)
		{
			GetRuntimeParameters(info);
			
			
			QueryExecutor executor;
			QueryResultCollection results; 
	
			//准备返回的DataSet对象
			DataSet result = new DataSet();
			//准备DataTable
			
			DataTable finalDataTable = null;
			// Each runtime pair becomes a row holding the key and then the value.
			DataTable variableTable = ReportProviderManager.ApplicationVariable(this._Context);
			for(int i=0;i<this.runtimeParameters.Count;i++)
			{
				object[] row=new object[2];
				row[0]=this.runtimeParameters.GetKey(i);
				row[1]=this.runtimeParameters.Get(i);
				variableTable.Rows.Add(row);
			}
			result.Tables.Add(variableTable);


			//添加工资变动的相关视图数据
			DataCompareDefine defineItem = new DataCompareDefine();
			
			DataComparer dc;
			// The month at info.Time.FromDate is compared with the month before, so 2021-03-01 is
			// compared against 2021-02-01. Changes and new records are counted, but deletions are
			// not.
			DateTime currTime=info.Time.FromDate;
			DateTime preTime= info.Time.FromDate.AddMonths(-1);

			defineItem.CompareDiff = true;
			defineItem.CompareDel = false;
			defineItem.CompareNew = true;
			defineItem.comapreTarget = DataTableCategoryEnum.Dynamic;

			//添加需要比较(作为被减数)的列
			DataField dfield;


			// These are the five compared fields, and their codes are renamed to these titles
			// below.
			dfield = new DataField("euc01", "职务");
			defineItem.Projects.Add(dfield);

			dfield = new DataField("eun00", "职务工资档次");
			defineItem.Projects.Add(dfield);

			dfield = new DataField("eua00", "职务工资");
			defineItem.Projects.Add(dfield);

			dfield = new DataField("eun01", "级别");
			defineItem.Projects.Add(dfield);

			dfield = new DataField("eua01", "级别工资");
			defineItem.Projects.Add(dfield);

			dc = new DataComparer(defineItem, currTime,preTime, TimeController.CurrentDate(_Context).Date,info);
			dc.Compare(_Context);

			QueryResultCollection results1 = dc.CompareResults;
			//重新定义查询结果的列名称
			DataTable dt1=results1[2].DataMatrix;
			dt1.Columns["emp_id"].ColumnName="人员ID";
			dt1.Columns["euc01"].ColumnName="职务";
			dt1.Columns["eun00"].ColumnName="职务工资档次";
			dt1.Columns["eua00"].ColumnName="职务工资";
			dt1.Columns["eun01"].ColumnName="级别";
			dt1.Columns["eua01"].ColumnName="级别工资";
			dt1.TableName="工资变动信息";
			result.Tables.Add(dt1.Copy());
			
			
			//从每个查询组中取数
			for(int ii=0;ii<querygroupnames.Length;ii++)
			{	
				//是否有无法查出来
				bool noResult=false;
				//从每个Query中取数
				string[] groupQueryIds = (string[])this.querygroups[ii];
				string groupName=querygroupnames[ii];

				for(int jj=0;jj<groupQueryIds.Length;jj++)
				{
					// An id that is not a Guid makes new Guid throw FormatException.
					Query query=Salary.Query.DataAccess.QueryDataAccess.SearchById(new Guid(groupQueryIds[jj]),this._Context);

					executor=new QueryExecutor(query,this._Context,info,this.reportDefine.TimeStyle);
					results = executor.Execute(this._Context);
               
					// An empty result stops this group, and noResult is set, but the break leaves
					// the loop first, so noResult is never read as true.
					if(results.Count==0)
					{
						noResult=true;
						break;
					}
					
					//jj=0,第一个Query作为基本SQL,后面的Query加到这个SQL上
					if(jj==0)
					{	
						// Clone copies the first result's columns but no rows. Later queries of
						// the group append to this table, so their columns must line up by
						// position.
						finalDataTable  = results[0].DataMatrix.Clone();
						finalDataTable.TableName=groupName;
						result.Tables.Add(finalDataTable);
					}



					// start marks this query's first row, so the translation touches only the rows
					// it added.
					int start = finalDataTable.Rows.Count;
					for (int i = 0; i < results.Count; i++)
					{
						foreach (DataRow dr in results[i].DataMatrix.Rows)
							finalDataTable.Rows.Add(dr.ItemArray);
					}

					//This for uses to translate the translate 
					//in finaldataTable Columns
					for(int j=0;j<results[0].Items.Length ;j++)
					{
						// Items are matched to columns by position j. Titled enumerated items with
						// non-zero Length get a string column of translated text, and other titled
						// items rename column j.
						string title = results[0].Items[j].Title;
						if (title == "" || title == null)
							continue;

						//this if uses to  ensure it need be translated or not
						if(results[0].Items[j].Enum != null&&results[0].Items[j].Length !=0)
						{	
							// Translated text goes into a new string column, added only for the
							// first query; later queries write into the column of that title.
							if(jj==0)
								finalDataTable.Columns.Add(title,typeof(string));
							int colIndex = finalDataTable.Columns.IndexOf(title);

							finalDataTable.Columns[colIndex].ColumnName = title;
							//Translate, the rows of every result from the first row of this query on
							for (int k = 0, r = start; k < results.Count; k++)
								for (int i = 0; i < results[k].DataMatrix.Rows.Count; i++, r++)
									finalDataTable.Rows[r][colIndex] = results[k].GetPublicTranslate(i, j, info, _Context);
							finalDataTable.Columns[colIndex].ColumnName=title;

						}
						else finalDataTable.Columns[j].ColumnName=title;
					}

				
					if(noResult)continue;
				
					
					//特殊处理 考核数据
					switch(querygroupnames[ii])
					{
						// Runs after each query of the group, not once per group.
						case "考核情况":

							string[] years={"2001","2002","2003","2004","2005"};

							finalDataTable.Columns.Add("一年优升",typeof(string));
							

							DataTable dt=finalDataTable.Clone();
							int lastEmpId=0;
                           
							DataView dv=finalDataTable.DefaultView;
							// Sorting groups each person's rows together. lastEmpId starts at 0,
							// so an id of 0 gets no padding.
							dv.Sort="[人员ID]";

							foreach(DataRowView drv in dv)
							{
								// Every row is kept, but only a person's first row triggers the
								// year check, and the column must hold int values.
								int empId = ((int)drv["人员ID"]);
								dt.ImportRow(drv.Row);
								if(empId==lastEmpId)
									continue;

								lastEmpId=empId;
								// A missing year adds the id, the year and two empty strings, and
								// other columns keep their defaults, so 人员ID and 年度 must be the
								// first two columns.
								foreach(string year in years)
								{
									//如果人员的某个考核年度没有记录,则自动添加一条,避免后面数据方面考出现的麻烦
									if(finalDataTable.Select("[人员ID]="+empId+" and [年度]='"+year+"'").Length==0)
										dt.Rows.Add(new object[] {empId,year,"",""});
								}
							}      
                         
							// Rows are re-sorted by person and year and refilled into
							// finalDataTable, which is the same object already in the result.
							DataView dv1=dt.DefaultView;
							dv1.Sort="[人员ID],[年度]";
							finalDataTable.Clear();
							foreach(DataRowView drv in dv1){finalDataTable.ImportRow(drv.Row);}
							break;
						default:
							break;
						
					}

				}//for(int jj=0;jj<groupQueryIds.Length;jj++)

			}//for(int ii=0;ii<querygroupnames.Length;ii++)
			
			return result;
		}
		
		#region Properties

        /// <summary>
        /// Holds the pairs from the latest GetRuntimeParameters call, or null before it.
        /// </summary>
        public NameValueCollection RuntimeParameters
		{
			get
			{
				return this.runtimeParameters;
			}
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
