/*
 * Wraps rows of a typed DataValidateDataSet as editable validation rules. DataValidateItem holds
 * one Validator row and exposes its columns as string, Expression and enum properties. It also
 * manages that row's child Counter and ExtTable rows through the ValidatorRow relation. Most
 * getters write a default into a null column before reading it, so reading a property can change
 * the row. The Set methods update a matching child row or create one, and the Del methods remove a
 * child by its position in the current child-row order. ValidateCounter wraps a single Counter row
 * in the same way.
 */
using System;
using System.Data;
using Salary.Common.Field;
using Salary.DataAccess;
using Salary.DataConfig;
using Salary.Common.Expression;
using Salary.Common.Etype;
using Salary.Common;
using Salary.Query.DataAccess;

namespace Salary.Query
{
    /// <summary>
    /// 数据效验扩展项说明
    /// Ext[n].name 为表名,且须唯一
    /// Ext[n].TableLink 为 and 或 or
    /// Ext[n].Where 这是预置条件只取符合条件的ln执行having
    /// Ext[n].Having 这就是链表查询的条件了
    /// 总效验条件为上面并列项条件
    /// </summary>
    public class DataValidateItem
    {
        /// <summary>
        /// Owning dataset; child rows are created in and removed from its tables.
        /// </summary>
        DataValidateDataSet ds;
        DataValidateDataSet.ValidatorRow body;


        /// <summary>
        /// Takes the dataset from the row's table, so the row must already belong to a
        /// DataValidateDataSet.
        /// </summary>
        internal DataValidateItem(DataValidateDataSet.ValidatorRow row)
        {
            this.ds = (DataValidateDataSet)row.Table.DataSet;
            this.body = row;
        }

        public DataValidateItem(DataValidate validate, string _message)
        {
            this.ds = validate.ds;
            // Finds a rule by exact message text. Single quotes are doubled to keep the filter
            // literal valid, so O'Neil becomes 'O''Neil'; a null message is searched as empty.
            DataValidateDataSet.ValidatorRow[] rows=(DataValidateDataSet.ValidatorRow[])ds.Validator.Select("Message='"+(_message ?? "").Replace("'", "''")+"'");
            // A row is reused only when exactly one row matches. Zero matches, or several rows
            // with the same message, both add a new rule row.
            if(rows.Length==1)
                body=rows[0];
            else
            {
                body = ds.Validator.NewValidatorRow();
                body.Message = _message;
                // New rules start with etype "*0", the same default the es getter writes for an
                // empty value. Each also gets a fresh GUID string as its ID.
                body.etype = "*0";
                body.ID=Guid.NewGuid().ToString();
                ds.Validator.AddValidatorRow(body);
            }
        }
        #region 对外属性
        public EtypeSelection es
        {
            get {
                // An empty etype is replaced by "*0" and stored back into the row before it is
                // parsed.
                if (body.etype == "") body.etype = "*0";
                return new EtypeSelection(body.etype); 
            }
            set { body.etype = value.ToString(); }
        }
        public string message
        {
            get
            {
                if (body.IsMessageNull())
                    body.Message = "";
                return body.Message;
            }
            set { body.Message = value;}
        }
        public Expression MessageDetail
        {
            get
            {
                // A null detail defaults to the quoted single-space text "' '", and that value is
                // stored in the row.
                if (body.IsMessageDetailNull())
                    body.MessageDetail = "' '";
                return new Expression(body.MessageDetail);
            }
            set { body.MessageDetail = value.Exp; }
        }
        public Expression condition
        {
            get
            {
                if (body.IsconditionNull())
                    body.condition = "";
                return new Expression(body.condition);
            }
            set { body.condition = value.Exp; }
        }
        public Expression where
        {
            get
            {
                if (body.IswhereNull())
                    body.where = "";
                return new Expression(body.where);
            }
            set { body.where = value.Exp; }
        }
        public Expression maxCnt
        {
            get
            {
                if (body.IsmaxcntNull())
                    body.maxcnt = "";
                return new Expression(body.maxcnt);
            }
            set { body.maxcnt = value.Exp; }
        }
        public Expression minCnt
        {
            get
            {
                if (body.IsmincntNull())
                    body.mincnt = "";
                return new Expression(body.mincnt);
            }
            set { body.mincnt = value.Exp; }
        }
        public Expression cntCondition
        {
            get
            {
                if (body.IscntConditionNull())
                    body.cntCondition = "";
                return new Expression(body.cntCondition);
            }
            set { body.cntCondition     = value.Exp; }
        }
        public DataTableCategoryEnum Target
        {
            get
            {
                // A null target is stored as person ("个人"). Any other unrecognised text also reads
                // as Person but stays in the row unchanged.
                if (body.IsTargetNull())
                    body.Target = "个人";
                switch (body.Target)
                {
                    case "单位":
                        return DataTableCategoryEnum.Company; 
                    case "部门":
                        return DataTableCategoryEnum.Depart;
                    default :
                        return DataTableCategoryEnum.Person;
                }
            }
            set
            {
                // Enum values other than these three leave Target as it was.
                if (value == DataTableCategoryEnum.Person) body.Target = "个人";
                if (value == DataTableCategoryEnum.Company) body.Target = "单位";
                if (value == DataTableCategoryEnum.Depart) body.Target = "部门";
            }
        }
        /// <summary>
        /// Every read builds new wrappers over the current child rows. The wrappers share those
        /// rows, so writes through them change the dataset.
        /// </summary>
        public ValidateCounter[] conuters
        {
            get 
            { 
                DataValidateDataSet.CounterRow[] rows= body.GetCounterRows();
                ValidateCounter[] temp = new ValidateCounter[rows.Length ];
                for (int i = 0; i < rows.Length; i++)
                    temp[i] = new ValidateCounter(rows[i]);
                return temp;
            }
        }
        public ValidateExtTable[] exttables
        {
            get
            {
                DataValidateDataSet.ExtTableRow[] rows = body.GetExtTableRows();
                ValidateExtTable[] temp = new ValidateExtTable[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                    temp[i] = new ValidateExtTable(rows[i]);
                return temp;
            }
        }
        #endregion

        #region 操作
        /// <summary>
        /// Upserts the ext table keyed by name: the first child row with this name is overwritten,
        /// otherwise a new row is made. Per the class notes, linkType is "and" or "or".
        /// </summary>
        public void SetExtTable(string extName, string linkType, string _where, string _having)
        {
            bool isNew = true;
            ValidateExtTable ext = null;
            DataValidateDataSet.ExtTableRow[] rows = body.GetExtTableRows();
            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i].Name == extName)
                {
                    isNew = false;
                    ext = new ValidateExtTable(rows[i]);
                    break;
                }
            }
            if (isNew)
            {
                ext = new ValidateExtTable(ds.ExtTable.NewExtTableRow());
                // The new row is linked to this rule first and is only added to the ExtTable after
                // all its fields are filled in.
                ext.row.ValidatorRow = body;
            }
            ext.where=new Expression(_where);
            ext.having = new Expression(_having);
            ext.type = linkType;
            ext.name = extName;
            if (isNew) ds.ExtTable.AddExtTableRow(ext.row);
        }
        /// <summary>
        /// Upserts a counter keyed by its exact expression text. An existing match keeps its
        /// expression and only has main replaced.
        /// </summary>
        public void SetCounter(string exp, string main)
        {
            bool isNew = true;
            ValidateCounter counter = null;
            DataValidateDataSet.CounterRow[] rows = body.GetCounterRows();
            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i].Expression == exp)
                {
                    isNew = false;
                    counter = new ValidateCounter(rows[i]);
                    break;
                }
            }
            if (isNew)
            {
                counter = new ValidateCounter(ds.Counter.NewCounterRow());
                counter.row.ValidatorRow = body;
            }
            counter.expression = new Expression(exp) ;
            counter.main = main;
            if (isNew) ds.Counter.AddCounterRow(counter.row);
        }
        /// <summary>
        /// index is a position in GetExtTableRows order, the same order exttables returns. An
        /// out-of-range index throws IndexOutOfRangeException.
        /// </summary>
        public void DelExtTable(int index)
        {
            ds.ExtTable.Rows.Remove(body.GetExtTableRows()[index]);
        }
        public void DelCounter(int index)
        {
            ds.Counter.Rows.Remove(body.GetCounterRows()[index]);
        }
        /// <summary>
        /// Only the first ext table with this name is removed. If no name matches, nothing happens.
        /// </summary>
        public void DelExtTable(string extName)
        {
            ValidateExtTable[] exts = exttables;
            for (int i = 0; i < exts.Length; i++)
                if (exts[i].name == extName)
                {
                    this.DelExtTable(i);
                    break;
                }
        }
        /// <summary>
        /// Matches on exact Exp text, so expressions written differently do not match. Only the
        /// first match is removed.
        /// </summary>
        public void DelCounter(Expression exp)
        {
            ValidateCounter[] counts = conuters;
            for (int i = 0; i < counts.Length; i++)
                if (counts[i].expression.Exp == exp.Exp)
                {
                    this.DelCounter(i);
                    break;
                }
        }
        #endregion
    }

    #region 辅助类
    /// <summary>
    /// Wraps one Counter row. The row field is internal so that DataValidateItem can link a new row
    /// to its rule and add it to the table.
    /// </summary>
    public class ValidateCounter
    {
        internal DataValidateDataSet.CounterRow row;
        internal ValidateCounter(DataValidateDataSet.CounterRow _row)
        {
            this.row = _row;
        }
        public Expression expression
        {
            get
            {
                // A null expression is stored as "" before it is wrapped, just as main is treated
                // below.
                if (row.IsExpressionNull())
                    row.Expression = "";
                return new Expression(row.Expression);
            }
            set { row.Expression = value.Exp; }
        }
        public string main
        {
            get
            {
                if (row.IsMainNull())
                    row.Main = "";
                return row.Main;
            }
            set { row.Main = value; }
        }
    }
    #endregion
}
