/*
 * Turns one or more stored data-compare definitions into a DataSet for text output. Init reads the
 * comparison IDs from the text's parameter string and loads each definition. GetData then runs
 * every definition for the month in "fromdate" against the month before it, and stacks all result
 * rows into one "Result" table placed after a table of application variables. Init must run first,
 * because GetData relies on the context and definitions it stores.
 */
using System;
using System.Collections.Specialized; using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using System.Data;
using System.Text;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	public class DataCompareTextDataProvider:ITextDataProvider
	{
		private Context _Context;
		#region ITextDataProvider 成员
		

		public DataCompareTextDataProvider()
		{
		}

		public void Init(TextOutput text, Salary.Common.Context.Context context)
		{
			_Context=context;
			if(text.Parameters=="" || text.Parameters==null) throw new Exception("指定接口定义不正确");
			// Parameters look like "compareid=id1,id2&other=x"; pieces without exactly one "=", or
			// with an empty key or value, are skipped, and if compareid is repeated its last list
			// is kept.
			string[] paras=text.Parameters.Split('&');
			string []itemvalue=null;
			for(int i=0;i<paras.Length;i++)
				if(paras[i].Trim()!="")
				{
					string[] onepara=paras[i].Split('=');
					if(onepara.Length!=2) continue;
					if(onepara[0]==""||onepara[1]=="") continue;


					switch(onepara[0].ToLower())
					{
						case "compareid":
							itemvalue=onepara[1].Split(',');
							break;
					}
				}
			if(itemvalue==null) throw new Exception("指定文本接口定义不正确,需要指定查询ID");
			int compareid_num=itemvalue.Length;
			comparerdefines=new DataCompareDefine[compareid_num];
			for(int i=0;i<compareid_num;i++)
			{
				// A malformed ID makes the Guid constructor throw; an empty GUID, or one that
				// finds no definition, throws the interface error instead, so after Init every
				// slot holds a loaded definition.
				Guid searcherid=new Guid(itemvalue[i]);
				if(searcherid==Guid.Empty) throw new Exception("指定文本接口定义不正确,需要指定查询ID");
                
				comparerdefines[i]=DataCompareDefineDataAccess.SearcherById(searcherid,context);
				if(comparerdefines[i]==null)  throw new Exception("指定文本接口定义不正确,需要指定正确的查询ID");
			}
		}
        private string runtimeParameters;



        public void GetRuntimeParameters(NameValueCollection nvc)
        {
            RuntimeInfo runtimevalue = new RuntimeInfo(nvc, _Context);
            TimeScope[] splittime = runtimevalue.Time.Split(TimeScope.TimeUnit.Month);
            System.Text.StringBuilder str = new StringBuilder();
            // The user's real name is added only when a scope with an ID above 1 is given.
            if (runtimevalue.Scope != null && runtimevalue.Scope.ID > 1)
                str.Append(' ').Append(_Context.Logon.RealName);
            str.Append(' ');
            int yearfrom = runtimevalue.Time.FromDate.Year;
            int yearto = runtimevalue.Time.ToDate.Year;
            int monthfrom = runtimevalue.Time.FromDate.Month;
            int monthto = runtimevalue.Time.ToDate.Month;
            str.Append(yearfrom);
            str.Append("年");
            str.Append(monthfrom);
            str.Append("月");

            // The end month is written only when it differs from the start, and its year only when
            // the year changes: months 3 to 5 of one year give " Y年3月-5月", while a single month
            // gives " Y年3月".
            if (yearto != yearfrom || monthfrom != monthto)
            {
                str.Append('-');
                if (yearto != yearfrom)
                {
                    str.Append(yearto);
                    str.Append("年");
                }
                str.Append(monthto);
                str.Append("月");

            }
            // A single unit ID takes precedence over the ID list; a list {3,7} is written as "
            // 单位3,7". The section ID is added only together with a single unit.
            if (runtimevalue.DeptID != 0)
                str.Append(" 单位").Append(runtimevalue.DeptID);
            else if (runtimevalue.DeptIDs.Length > 0)
            {
                string depts = "";
                for (int i = 0; i < runtimevalue.DeptIDs.Length; i++)
                {
                    if (i > 0) depts += ",";
                    depts = depts + runtimevalue.DeptIDs[i];
                }
                str.Append(" 单位").Append(depts);
            }
            if (runtimevalue.DeptID != 0 && runtimevalue.SecID != 0)
                str.Append(" 部门").Append(runtimevalue.SecID);
            if (runtimevalue.EmpID != 0)
                str.Append(" 个人").Append(runtimevalue.EmpID);

            runtimeParameters = str.ToString();
        }
		public DataSet GetData(NameValueCollection nvc)
		{
			RuntimeInfo rti=new RuntimeInfo(nvc,_Context);
			
			GetRuntimeParameters(nvc);
			
			DataComparer comparer;
			QueryResultCollection aqrc;
			
			
			DataSet ds=new DataSet();
			DataTable dt=null;
			// Table 0 is the application variable table with an extra column that carries the
			// runtime summary, written into its first row, so that table needs at least one row.
			DataTable variableTable=ReportProviderManager.ApplicationVariable(_Context);
			variableTable.Columns.Add("运行时参数",System.Type.GetType("System.String"));
			variableTable.Rows[0]["运行时参数"] = runtimeParameters;
			   
			ds.Tables.Add(variableTable);
			
			for(int i=0;i<comparerdefines.Length;i++)
			{

				// Each definition compares the month parsed from "fromdate" with the value
				// obtained by shifting it by -1 in the "m" unit, evaluated at the context's
				// current date.
				DateTime _compareTime1 = DateFormat.Format(nvc.Get("fromdate"), "yyyyMM");
				DateTime _compareTime2 = PowerTools.DateAdd("m", -1, _compareTime1);
				
				comparer=new DataComparer(comparerdefines[i], _compareTime1,_compareTime2,  Salary.Common.Time.TimeController.CurrentDate(_Context), rti);
				
				comparer.Compare(_Context);
				aqrc=new QueryResultCollection();
				aqrc.AddItem(comparer.CompareResults[0]);
				if(aqrc.Count==0) return null;
				if(i==0)
				{
					// Clone copies only the schema of the first comparison's matrix; rows from
					// every later definition are appended by position, so all definitions must
					// produce matching column layouts.
					dt=aqrc[0].DataMatrix.Clone();
					dt.TableName="Result";
					ds.Tables.Add(dt);				
				}

				for(int k=0;k<aqrc.Count;k++)
				{
					foreach(DataRow dr in aqrc[k].DataMatrix.Rows)
						dt.Rows.Add(dr.ItemArray);
				}

				// Columns are renamed to item titles by position; items with an enum and a nonzero
				// length get a translated text column instead, and items with an empty title leave
				// their column unchanged.
				for(int j=0;j<aqrc[0].Items.Length;j++)
				{
					string colname=aqrc[0].Items[j].Title;
					if(colname!=""&&colname!=null)
					if(aqrc[0].Items[j].Enum!=null &&aqrc[0].Items[j].Length!=0)
					{
						// Translated enum columns are appended only on the first pass; every
						// pass writes to the column of that title, and k is offset so only the
						// rows just appended are filled.
						if(i==0) dt.Columns.Add(colname,typeof(String));
						int index=dt.Columns.IndexOf(colname);
						dt.Columns[index].ColumnName=colname;
						for(int k=0;k<aqrc[0].DataMatrix.Rows.Count;k++)
							dt.Rows[k+dt.Rows.Count-aqrc[0].DataMatrix.Rows.Count][index]=aqrc[0].GetPublicTranslate(k,j,rti,_Context);
						dt.Columns[index].ColumnName=colname;
					}
					else dt.Columns[j].ColumnName=colname;
				}
			}
			return ds;
		}

		/// <summary>
		/// Holds the summary from the last GetData or GetRuntimeParameters call, and is null before
		/// either has run.
		/// </summary>
		public string RuntimeParameters { get { return runtimeParameters; } }
		private DataCompareDefine[] comparerdefines;

		#endregion
	}
}
