/*
 * Works out which tables a query built from field names needs. AddTable gathers bare field names
 * from SQL fragments. FromTableString must run next: it maps each field to a table, fixed fields
 * by category and the rest through fldConfig, and it builds the table list with employeefix first.
 * The join, time and version conditions, and the prefixing in AttechFieldPrefix, all read the
 * tables and mappings that call leaves behind.
 */
using System;
using System.Collections;
using System.Text;

using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.Common.DataSqlHelper
{
	/// <summary>
	/// 一条查询所涉及的表: 由 select, where, having 中的字段找出表, 以人员固定表 employeefix 为主表连接,
	/// 并给出各表的有效期与记录条件, 最后给裸字段名加上表前缀.
	/// 固定字段的表: 人员 employeefix, 单位 departmentfix, 部门 section; 其余字段的表取自字典 fldConfig.fld_table.
	/// </summary>
	public class TableClause
	{
		private const string MainTable = "employeefix";

		/// <summary>
		/// Holds distinct field names in the order first seen. It is never cleared, so every
		/// fragment ever added still counts.
		/// </summary>
		private ArrayList _Fields = new ArrayList();
		//字段名 -> 表名
		private Hashtable _FieldTable = new Hashtable();
		private ArrayList _Tables = new ArrayList();

		public TableClause()
		{
		}

		/// <summary>
		/// 记下 SQL 片段所用的字段.
		/// </summary>
		public void AddTable(string sqlPart)
		{
			foreach (int[] t in FieldFilter.Scan(sqlPart))
			{
				string name = sqlPart.Substring(t[0], t[1]);
				if (!_Fields.Contains(name))
					_Fields.Add(name);
			}
		}

		/// <summary>
		/// from 之后的表列表; 同时找出各字段所在的表.
		/// </summary>
		public string FromTableString(TimeScope time, Salary.Common.Context.Context context)
		{
			// The lists are rebuilt on each call, so the method can run again after more AddTable
			// calls.
			_Tables.Clear();
			_FieldTable.Clear();
			_Tables.Add(MainTable);
			foreach (string name in _Fields)
			{
				string table = FixTable(name);
				if (table == null)
				{
					// One query runs for each field that is not fixed, with @0 carrying the field
					// name.
					object obj = context.ExecuteScalar("select fld_table from fldConfig where fld_name=@0 and fld_table is not null and fld_table<>''", name);
					// A field missing from the dictionary gets no table and stays unprefixed in
					// AttechFieldPrefix.
					if (obj == null || obj is DBNull)
						continue;
					table = ((string)obj).Trim();
				}
				_FieldTable[name] = table;
				if (!_Tables.Contains(table))
					_Tables.Add(table);
			}
			return string.Join(",", (string[])_Tables.ToArray(typeof(string)));
		}

		private static string FixTable(string name)
		{
			// A null category sends the field to fldConfig. Any category other than department or
			// section maps to employeefix.
			object category = FixedFields.Category(name);
			if (category == null)
				return null;
			if ((DataTableCategoryEnum)category == DataTableCategoryEnum.departmenttable)
				return "departmentfix";
			if ((DataTableCategoryEnum)category == DataTableCategoryEnum.sectiontable)
				return "section";
			return MainTable;
		}

		/// <summary>
		/// 各表与主表的连接条件: 单位表按 dept_id, 部门表按 dept_id 与 sec_id, 其余按 emp_id.
		/// </summary>
		public string BuildRelationSql()
		{
			ArrayList list = new ArrayList();
			foreach (string table in _Tables)
			{
				// employeefix is the anchor and gets no condition, so when it is the only table
				// the result is an empty string.
				if (table == MainTable)
					continue;
				if (table == "departmentfix")
					list.Add("departmentfix.dept_id=" + MainTable + ".dept_id");
				else if (table == "section")
					list.Add("section.dept_id=" + MainTable + ".dept_id and section.sec_id=" + MainTable + ".sec_id");
				else
					list.Add(table + ".emp_id=" + MainTable + ".emp_id");
			}
			return string.Join(" and ", (string[])list.ToArray(typeof(string)));
		}

		/// <summary>
		/// 各表在时间范围内有效的行.
		/// </summary>
		public string BuildTimeSql(TimeScope time, Salary.Common.Context.Context context)
		{
			ArrayList list = new ArrayList();
			foreach (string table in _Tables)
				list.Add(time.TimeString(table, context));
			return string.Join(" and ", (string[])list.ToArray(typeof(string)));
		}

		/// <summary>
		/// 各表当前记录在案的行.
		/// </summary>
		public string BuildVersionSql(TimeScope time, Salary.Common.Context.Context context)
		{
			ArrayList list = new ArrayList();
			foreach (string table in _Tables)
				list.Add(time.VersionString(table, context));
			return string.Join(" and ", (string[])list.ToArray(typeof(string)));
		}

		/// <summary>
		/// 给已知表的裸字段名加上表前缀.
		/// </summary>
		public string AttechFieldPrefix(string sql)
		{
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			foreach (int[] t in FieldFilter.Scan(sql))
			{
				string name = sql.Substring(t[0], t[1]);
				string table = (string)_FieldTable[name];
				// A name with no table is not rewritten. It is copied later along with the
				// surrounding text.
				if (table == null)
					continue;
				// Text between found names is copied unchanged. For example, with salary mapped to
				// pay, "salary > 0" becomes "pay.salary > 0".
				sb.Append(sql, pos, t[0] - pos).Append(table).Append('.').Append(name);
				pos = t[0] + t[1];
			}
			sb.Append(sql, pos, sql.Length - pos);
			return sb.ToString();
		}
	}
}
