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
            set { row.where = value.Exp; }
        }
        public Expression having
        {
            set { row.having = value.Exp; }
        }
        public string type
        {
            set { row.type = value; }
        }
        public string name
        {
            get
            {
                if (row.IsNameNull())
                    row.Name = "";
                return row.Name;
            }
            set { row.Name = value; }
        }
    }
}
