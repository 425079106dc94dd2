using System;
using Salary.Common.Expression;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// 数据验证项的扩展表 (见 DataValidateItem 的说明: name 表名, type 为 and 或 or,
	/// where 预置条件, having 链表查询的条件). 与 ValidateCounter 一样直接写在行上.
	/// </summary>
	public class ValidateExtTable
	{
		internal DataValidateDataSet.ExtTableRow row;

		internal ValidateExtTable(DataValidateDataSet.ExtTableRow _row)
		{
			this.row = _row;
		}
		public Expression where
		{
			get
			{
				if (row.IsNull("where"))
					row.where = "";
				return new Expression(row.where);
			}
			set { row.where = value.Exp; }
		}
		public Expression having
		{
			get
			{
				if (row.IsNull("having"))
					row.having = "";
				return new Expression(row.having);
			}
			set { row.having = value.Exp; }
		}
		public string type
		{
			get
			{
				if (row.IsNull("type"))
					row.type = "";
				return row.type;
			}
			set { row.type = value; }
		}
		public string name
		{
			get
			{
				if (row.IsNull("Name"))
					row.Name = "";
				return row.Name;
			}
			set { row.Name = value; }
		}
	}
}
