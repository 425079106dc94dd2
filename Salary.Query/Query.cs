/*
 * A serializable query definition that carries an id, a name, a time mode, a date range, instances
 * and a list of personnel-type aliases, and persists itself through QueryDataAccess. Save inserts
 * when the id is empty, assigning a new Guid and resetting it if the insert throws; otherwise it
 * updates. Manager and ModiProtected are kept in step: a non-blank manager turns protection on,
 * and turning protection off clears the manager, which then limits who may save or delete.
 * SaveAlias clears the stored aliases and re-adds each one that CheckAliasInDB accepts, where an
 * alias is refused if another query with it covers any of the same etypes. The IEtypeObject
 * members give the key field query_id and the table QueryEtype.
 */
using System;
using System.Collections;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Time;
using Salary.Query.DataAccess;

namespace Salary.Query{
	[Serializable]
	public class Query:IEtypeObject{
		private Guid _id;
		public Guid id{
			get{return _id;}
			set{_id = value;}
		}
        public string IDString
        {
            get { return _id.ToString() ;}
        }
        
        private string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

		public enum TimeModeEnum{
			SingleMonth = 0,		// 只对单月查询
			MultiMonth = 1,			// 按照规定时间进行查询
			FixTimeScope = 2		// 量附近月均支持（从指定时间过渡到现在）
		}

		private TimeModeEnum _timeMode = TimeModeEnum.SingleMonth;

		public TimeModeEnum TimeMode{
			get{return _timeMode;}
			set{_timeMode = value;}
		}
	
		//是否是基本查询
		private bool localDefine = true;

        /// <summary>
        /// Setting false also clears manager to an empty string; setting true leaves manager
        /// unchanged.
        /// </summary>
        public bool ModiProtected
        {
            get { return modiProtected; }
            set
            {
                modiProtected = value;
                if (!value)
                    manager = "";
            }
        }
		//是否修改保护
		private bool modiProtected = false;

        public bool LocalDefine
        {
            get { return localDefine; }
            set { localDefine = value; }
        }

        //查询经理（修改保护的情况下，只有管理员能修改）
        private string manager = "";

        /// <summary>
        /// A null, empty or whitespace-only value turns protection off, and any other value turns
        /// it on; the value is stored untrimmed.
        /// </summary>
        public string Manager
        {
            get { return manager; }
            set
            {
                manager = value;
                if (manager != null && manager.Trim() != "")
                    modiProtected = true;
                else
                    modiProtected = false;
            }
        }

		private DateTime _bgn_date;
		public DateTime bgn_date{
			get{return _bgn_date;}
			set{_bgn_date = value;}
		}

		private DateTime _end_date;
		public DateTime end_date{
			get{return _end_date;}
			set{_end_date = value;}
		}

		private QueryInstanceList _queryinst;
		public QueryInstanceList queryinst{
			get{return _queryinst;}
		}

		/// <summary>
		/// Guid.Empty marks a query that has not been saved yet, and Save inserts such a query
		/// instead of updating it.
		/// </summary>
		public Query(){
            _id = Guid.Empty;
			_name = "";
		}

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public QueryInstanceList QueryInstances
        {
            get {
                return _queryinst;
            }
            set {
                _queryinst = value;
            }
        }

        /// <summary>
        /// Reads the instances from data access on every call and does not store them in
        /// QueryInstances.
        /// </summary>
        public QueryInstanceList GetQueryInstanceSerial(Context context)
        {
            return QueryInstanceDataAccess.SearchByQuery(this, context);
        }
		
		public QueryInstanceList Filter(TimeScope time){
			return null;
		}

		/// <summary>
		/// Nothing is saved for a query that is not locally defined. A protected query is saved
		/// only when its manager is empty or equals the logged-in name. If the insert throws, the
		/// id goes back to Empty, so the next Save tries the insert again.
		/// </summary>
		public void Save(Context context){
			if(!this.localDefine)
				return;
			if(this.ModiProtected)
				if(this.manager!=context.Logon.LoginName && this.manager!="")
					return;

			if(this.ID.ToString() == Guid.Empty.ToString()){
				this.ID = Guid.NewGuid();
				try{QueryDataAccess.Insert(this, context);}
				catch(Exception e){
					this.ID = System.Guid.Empty;
					throw e;
				}
			}
			else
				QueryDataAccess.Update(this, context);
		}

		/// <summary>
		/// Deletes only a saved, locally defined query that is either unprotected or managed by the
		/// logged-in user.
		/// </summary>
		public void Delete(Context context){
			if(this.ID==Guid.Empty)
				return;
			if(!this.localDefine)
				return;
			if(!this.modiProtected||this.manager==context.Logon.LoginName)
				QueryDataAccess.Delete(this, context);
		}

		internal ArrayList _queryAlias = new ArrayList();
		public string[] QueryAlias{
			// Each read returns a new array, and assigning replaces the whole alias list.
			get{return (string[])this._queryAlias.ToArray(typeof(string));}
			set{
				_queryAlias.Clear();
				for(int i=0; i<value.Length; i++){
					_queryAlias.Add(value[i]);
				}
			}
		}
		public string AliasString{
			// Joins the aliases with ';', so a and b give a;b, and no aliases give an empty
			// string.
			get{
				string str="";
				if(_queryAlias.Count>0){
					for(int i=0;i<_queryAlias.Count;i++){
						if(str!="")
							str+=";";
						str+=_queryAlias[i];
					}
				}
				return str;
			}
		}

		/// <summary>
		/// Adds the alias only when it is non-empty, non-null and not already present, and returns
		/// whether it was added.
		/// </summary>
		public bool setQueryAlias(string alias){
			if(!_queryAlias.Contains(alias))
				if(alias!="" && alias!=null){
					_queryAlias.Add(alias);
					return true;
				}
				else
					return false;
			else
				return false;
		}
		/// <summary>
		/// 保存查询的人员类型
		/// </summary>
		/// <param name="alias">查询的人员类型数组</param>
		public bool SaveAlias(string[] alias, Context context, out string ErrorMsg){
			// For an unsaved query, this returns false with a message and changes nothing.
			// Otherwise the stored aliases are cleared in the database and in memory, and an empty
			// array returns true without writing anything more. Each refused alias adds its own
			// message, joined by ';', and makes the result false, while the accepted ones are
			// still written at the end.
			bool allSaved=true;
			ErrorMsg="";
			if(id==System.Guid.Empty){
				ErrorMsg="查询不存在！";
				return false;
			}
			QueryDataAccess.ClearQueryAliasByQuery(this, context);
			this._queryAlias.Clear();
			if(alias.Length==0)
				return true;
			for(int i=0; i<alias.Length; i++){
				if(!CheckAliasInDB(alias[i].Trim(), context)){
					allSaved=false;
					if(ErrorMsg!="")
						ErrorMsg+=";";
					ErrorMsg+="'"+alias[i].Trim()+"'添加失败：已有相同人员类型！";
					continue;
				}
				this.setQueryAlias(alias[i].Trim());
			}
			QueryDataAccess.SaveQueryAliasToDB(this, context);
			return allSaved;
		}

		/// <summary>
		/// An unsaved query accepts any alias, and an empty or null alias is refused. Otherwise the
		/// etypes of every query that already has this alias are united with Or and intersected
		/// with this query's etypes using And; any overlap refuses the alias.
		/// </summary>
		public bool CheckAliasInDB(string alias, Context context){
			if(this._id==System.Guid.Empty)
				return true;
			EtypeSelection es = new EtypeSelection(this, context);
			if(alias==""||alias==null)
				return false;
			QueryList qs = QueryDataAccess.SearchQueryByAlias(alias, context);
			if(qs.Count>0){
				EtypeCollection ec = new EtypeCollection();
				foreach(Query q in qs){
					EtypeSelection es1 = new EtypeSelection(q, context);
					ec = ec.Or(es1.AllEtypes);
				}
				if((ec.And(es.AllEtypes)).Count>0)
					return false;
			}
			return true;
		}

        public object KeyValue
        {
            get { return _id.ToString(); }
        }

        #region IEtypeObject メンバ
        public string KeyFieldName
        {
            get
            {
                return "query_id";
            }
        }

        public string TableName
        {
            get
            {
                return "QueryEtype";
            }
        }

        private EtypeSelection _es = null;
        public EtypeSelection ES
        {
            get
            {
                // Created on first read with the selector string *0; the setter replaces it.
                if (this._es == null)
                    this._es = new EtypeSelection(this, "*0");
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
