/*
 * Lists employees, departments or sections that appear only in history tables and no longer in the
 * current fixed tables, together with the end date of their last history record. It returns them
 * as a QueryResult in which enum-coded columns also carry translated text. The constructor fixes
 * which of the three object kinds is queried. GetList picks the matching SQL and fills it with the
 * current date and the last day of that month. It then runs it, builds one QueryItem per result
 * column with enum data taken from the field dictionary, and adds a translated column for each
 * enum-backed item.
 */
using System;
using System.Data;

using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Common.Enum;

using Salary.Purview;
using Salary.DataAccess;

using Salary.DataConfig.Field;

using Salary.Common.DataSqlHelper;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	public class QueryDataobjDel
	{
		private string obj;
		public QueryDataobjDel(string obj)
		{
			// Only these three values are kept. For anything else obj stays null, so the switch in
			// GetList matches no case and selectString stays empty.
			if ( obj == "employee" || obj == "department" || obj == "section" )
				this.obj = obj;
		}
		public QueryResult GetList( Context context )
		{
			DataSet ds = new DataSet();

			TableClause fullTable = new TableClause();

			string selectString = "";
			QueryItem[] qi = null;

			switch( obj )
			{
				case "employee" :
					// {0} is the current date and {1} the last day of its month. Rows still in
					// employeefix are tagged with {1}, while history rows valid on {0} give each
					// employee's latest end_date. The having clause keeps only employees whose
					// latest end_date is before {1}, so anyone still in employeefix drops out. The
					// join back to employeefixhis picks the history row with that end_date, and
					// the subqueries take the department and section names valid on it.
					selectString = @"select o.end_date,o.emp_id,p.dept_id,p.sec_id,
								(select dept_name from departmentfixhis where implement_date<={0} and disable_date>={0}
									and bgn_date<=o.end_date and end_date>=o.end_date and departmentfixhis.dept_id=p.dept_id) as dept_name,
								(select sec_name from sectionhis where implement_date<={0} and disable_date>={0}
									and bgn_date<=o.end_date and end_date>=o.end_date and sectionhis.dept_id=p.dept_id and sectionhis.sec_id=p.sec_id) as sec_name,
								(select etype_name from etypes where p.etype_id=etypes.etype_id) as etype_name,emp_name 
							from
								(select emp_id,max(end_date) as end_date from 
									(	select emp_id,{1} as end_date from employeefix 
										union 
										select emp_id,max(end_date) as end_date from employeefixhis where implement_date<={0} and disable_date>={0} GROUP BY emp_id 
									) as p
									group by emp_id having max(end_date)<{1}
								) as o
								,employeefixhis as p 
							where o.emp_id=p.emp_id 
							and implement_date<={0} and disable_date>={0} and p.end_date=o.end_date";
					break;
				case "department" :
					// Same pattern as the employee case, keyed on dept_id: departments still in
					// departmentfix get end_date {1} and are removed by the having clause.
					selectString = @"select o.end_date,o.dept_id,dept_name from
							(select dept_id,max(end_date) as end_date from 
							(	select dept_id,{1} as end_date from [departmentfix] 
								union 
								select dept_id,max(end_date) as end_date from departmentfixhis where implement_date<={0} and disable_date>={0} GROUP BY dept_id 
							) as p
							group by dept_id having max(end_date)<{1}
							) as o
							,departmentfixhis as p 
							where o.dept_id=p.dept_id and implement_date<={0} and disable_date>={0} and p.end_date=o.end_date";
					break;
				case "section" :
					// Same pattern keyed on dept_id and sec_id; the department name comes from the
					// department history row that covers the section's last end_date.
					selectString = @"select o.end_date,o.dept_id,o.sec_id,
								(select dept_name from departmentfixhis where implement_date<={0} and disable_date>={0}
									and bgn_date<=o.end_date and end_date>=o.end_date and departmentfixhis.dept_id=p.dept_id ) as dept_name,
								sec_name 
							from
								(select dept_id,sec_id,max(end_date) as end_date from 
									(	select dept_id,sec_id,{1} as end_date from [section] 
										union 
										select dept_id,sec_id,max(end_date) as end_date from sectionhis where implement_date<={0} and disable_date>={0} GROUP BY dept_id,sec_id 
									) as p
									group by dept_id,sec_id having max(end_date)<{1}
								) as o
								,sectionhis as p 
							where o.dept_id=p.dept_id and o.sec_id=p.sec_id 
							and implement_date<={0} and disable_date>={0} and p.end_date=o.end_date ";
					break;
			}
			IDbCommand dc = context.GetCommand();
			// The same current date feeds {0} directly and {1} through LastDayOfMonth, both
			// formatted by DBString.
			dc.CommandText = string.Format(selectString,
				context.db.DBString( TimeController.CurrentDate( context ) ),
				context.db.DBString( Fetch.Common.PowerTools.LastDayOfMonth( TimeController.CurrentDate( context ) ) ) );

			//  查询操作
			context.db.Fill( dc, ds );                                          // 执行操作

			DataTable table = ds.Tables[0];

			QueryResult queryResult;

			int colCount = table.Columns.Count;

			qi = new QueryItem[colCount];

			// Each column becomes an item whose title and expression are the column name. The
			// field lookup uses etype 0 and the context's time scope, and the enum is loaded only
			// when EnumID is positive.
			for (int i=0; i<colCount; i++)
			{
				qi[i] = new QueryItem();
				qi[i].Title = table.Columns[i].ColumnName;
				qi[i].Expression = new Expression( table.Columns[i].ColumnName );


				DataField df = new DataField( qi[i].Expression.Exp, "" );
				Field field = FieldDictionary.GetField( df, new EtypeData(0), new TimeScope(context), context );

				if ( field!=null )
				{
					qi[i].EnumID = field.EnumID;
					qi[i].EnumField = field.EnumField;

					if ( qi[i].EnumID>0 && qi[i].Enum == null )
						qi[i].Enum = EnumDataAccess.GetEnumByID( qi[i].EnumID, context ) ;
				}
			}
			// Column 0 is end_date in all three queries, so its title is replaced by a fixed
			// display label.
			qi[0].Title = "删除月份";

			queryResult = new QueryResult( "DataobjDelList", qi, table );

			//将Enum合并到表中，便于其他调用。
			for( int i=0; i<queryResult.Items.Length; i++ )
			{
				string title = queryResult.Items[i].Title;
				if ( queryResult.Items[i].Enum!=null )
				{
					// The original column is renamed with an "_o" suffix first so that the title
					// is free for the new column. The new column is appended at the end of the
					// table, so its ordinal is looked up rather than taken from i. Each row j is
					// then filled from GetPublicTranslate for row j and item i.
					table.Columns[title].ColumnName += "_o";
					table.Columns.Add( title );
					int index = table.Columns[title].Ordinal;
					for ( int j=0; j<table.Rows.Count; j++ )
						table.Rows[j][index] = queryResult.GetPublicTranslate( j, i, new RuntimeInfo(context), context );
				}
			}
	

            return queryResult;
		}
	}
}
