/*
 * Holds one data compare definition: which changes to report (differences, new rows and deleted
 * rows, all on by default), the filter expression, the projected fields, the target table category
 * and an etype selection. Through IEtypeObject, its selection is tied to the DataCompareEtype
 * table under compare_id, with the id string as key.
 */
using System;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Expression;
using Fetch.Common;
namespace Salary.Query
{
    /// <summary>
    /// 数据比较定义
    /// </summary>
    [Serializable()]
        public class DataCompareDefine: IEtypeObject
    {
        public DataCompareDefine()
        {
            
        }

        private Guid _id=Guid.Empty;
        public Guid ID
        {
            get{return this._id;}
            // A value whose string form PowerTools.IsGuidString rejects is ignored silently and
            // the old id stays.
            set
            {
                if(PowerTools.IsGuidString(value.ToString()))
                     this._id=value;
            }
        }
        private string _name;
        public string Name
        {
            get{return this._name;}
            set{this._name=value;}
        }
        private bool _comparediff=true;
        public bool CompareDiff
        {
            get{return this._comparediff;}
            set{this._comparediff=value;}
        }
        private bool _comparenew=true;
        public bool CompareNew
        {
            get{return this._comparenew;}
            set{this._comparenew=value;}
        }
        private bool _comparedel=true;
        public bool CompareDel
        {
            get{return this._comparedel;}
            set{this._comparedel=value;}
        }
        private Salary.Common.Expression.Expression _exp;
        public Salary.Common.Expression.Expression Exp
        {
            // Exp and Projects are created on first read, so their getters never return null, even
            // after being set to null.
            get
            {
                if(_exp==null) _exp=new Salary.Common.Expression.Expression();
                return _exp;
            }
            set
            {
                _exp=value;
            }
        }
        private DataFieldCollection _nv;
        public DataFieldCollection Projects
        {
            get
            {
                if(_nv==null) _nv=new DataFieldCollection();
                return _nv;
            }
            set
            {
                _nv=value;
            }
        }
        private DataTableCategoryEnum _comapreTarget=DataTableCategoryEnum.Money;
        public DataTableCategoryEnum comapreTarget
        {
            get{return this._comapreTarget;}
            set{this._comapreTarget=value;}
        }
        #region IEtypeObject 成员
        private EtypeSelection _es;

        /// <summary>
        /// The id as a string; it stays the Guid.Empty string until ID is set.
        /// </summary>
        public object KeyValue
        {
            get { return this._id.ToString(); }
        }

        public string KeyFieldName
        {
            get { return "compare_id"; }
        }

        public string TableName
        {
            get { return "DataCompareEtype"; }
        }

        public Salary.Common.Etype.EtypeSelection ES
        {
            // Created on first read with this object as owner and "*0"; GetCompareDefine replaces
            // it with a selection built from "0".
            get
            {
                if (this._es == null)
                    this._es = new EtypeSelection(this,"*0");
                return this._es;
        }
            set
            {
                this._es = value;
            }
        }

        #endregion
    }
}
