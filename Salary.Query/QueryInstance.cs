/*
 * Holds one saved instance of a query: its output items, where, group, having and order
 * expressions, an optional extension table with its direction, row count and condition, and
 * validity dates, all handled through ITime. Persistence goes through QueryInstanceDataAccess.
 * Both save paths first call GetGroup, which rebuilds Group from the item expressions and the
 * extension table's fields, so the stored grouping follows the items at save time. Raw reloads the
 * stored row and its detail by ID, GetSerial lists every instance sharing QueryID, and an empty ID
 * marks an instance not yet stored.
 */
using System;
using System.Text;

using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Expression;
using Salary.Common.Context;

namespace Salary.Query {
	/// <summary>
	/// QueryInstance 的摘要说明。
	/// </summary>
	[Serializable]
	public class QueryInstance:ITime {
		#region ItemsList

		/// <summary>
		/// Output columns; GetSelect joins their expressions into the select text that GetGroup
		/// groups on.
		/// </summary>
		private QueryItemList _items = new QueryItemList();
		public QueryItemList Items {
			get {
				return _items;
			}
		}

		#endregion

		#region interface ITime

		public object TimeKeyValue {
			get {
				return ID;
			}
		}

		private Guid _id;
		public Guid ID {
			get {
				return _id;
			}
			set {
				_id=value;
			}
		}

		private Guid _queryid;
		public Guid QueryID {
			get {
				return _queryid;
			}
			set {
				_queryid = value;
			}
		}

		private Query _Query=null;
		public Query Query {
			get {
				return _Query;
			}
			set {
				_Query=value;
			}
		}

		private string _queryname;
		public string QueryName {
			get {
				return _queryname;
			}
			set {
				_queryname = value;
			}
		}

		/// <summary>
		/// Where, Group and Having start as empty expressions rather than null, so SameWith and
		/// GetSelect-style readers of Exp work on a fresh instance.
		/// </summary>
		private Expression _where=new Expression("");
		public Expression Where {
			get {
				return _where;
			}
			set {
				_where = value;;
			}
		}

		private string _wherename;
		public string WhereName {
			get {
				return _wherename;
			}
			set {
				_wherename = value;
			}
		}

		/// <summary>
		/// Replaced by GetGroup on every save, so a grouping set here directly does not survive
		/// SaveAsOld or SaveAsNew.
		/// </summary>
		private Expression _group=new Expression("");
		public Expression Group {
			get {
				return _group;
			}
			set {
				_group = value;
			}
		}

		private Expression _having=new Expression("");
		public Expression Having {
			get {
				return _having;
			}
			set {
				_having = value;
			}
		}

		private string _order="";
		public string Order {
			get {
				return _order;
			}
			set {
				_order = value;
			}
		}

		private string _extTable="";
		public string ExtTable {
			get {
				return _extTable;
			}
			set {
				_extTable = value;
			}
		}

		private string _extTableDirector="last";
		/// <summary>
		/// Only all, last, first, top and bottom are stored, lower-cased. Any other value is
		/// ignored and the previous setting stays.
		/// </summary>
		public string ExtTableDirector {
			get {
				return _extTableDirector;
			}
			set {
				// A null value throws here rather than being ignored like an unknown name.
				string director = value.ToLower();
				switch(director) {
					case "all":
					case "last":
					case "first":
					case "top":
					case "bottom":
						_extTableDirector = director;
						break;
					default:
						break;
				}
			}
		}

		public int ExtTableRowCount = 1;
		public Expression ExtTableCondition = new Expression("");

		private string _owner;
		public string Owner {
			get {
				return _owner;
			}
			set {
				_owner = value;
			}
		}

		private int _extTableRowCount=0;

		#endregion

		/// <summary>
		/// 构造函数，依据相关的参数，构造一个查询方案的实例
		/// </summary>
		public QueryInstance()
		{
			_id = Guid.Empty;
		}

		#region ITime 成员

		//业务逻辑
		/// <summary>
		/// 这种比较需要考虑子项和父母项的内容
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool SameWith(ITime obj) {
			// obj must be a QueryInstance, or the cast throws. Equal IDs are required first, then
			// the where, having, order and extension settings, then each item by position; Group,
			// QueryID, names, owner and dates are not compared.
			if (ID == ((QueryInstance)obj).ID) {
				QueryInstance inst = (QueryInstance)obj;
				if (Where.Exp!=inst.Where.Exp)return false;
				else if(Having.Exp!=inst.Having.Exp)return false;
				else if(Order!=inst.Order)return false;
				else if(ExtTableDirector!=inst.ExtTableDirector)return false;
				else if(ExtTableCondition.Exp!=inst.ExtTableCondition.Exp)return false;
				else if(ExtTable!=inst.ExtTable)return false;
				else if(ExtTableRowCount!=inst.ExtTableRowCount)return false;
				else if(Items.Count!=inst.Items.Count)return false;
				else {
					for (int i=0;i<Items.Count;i++) {
						if (Items[i]!=inst.Items[i])
							return false;
					}
					return true;
				}
			} else 
				return false;
		}

		//数据存取逻辑
		public ITime[] GetSerial(Context context) {
			// A null list from the search becomes an empty array, so callers can iterate the
			// result without a null check.
			QueryInstanceList list = DataAccess.QueryInstanceDataAccess.SearchByQuery(QueryID,context);
			if (list!=null)
				return list.ToArray();
			return new QueryInstance[0];
		}

		//DMO
		public bool SaveAsOld(Context context) {
			// Group is rebuilt before writing so it matches the current items and extension table.
			GetGroup(context);
			return DataAccess.QueryInstanceDataAccess.Update(this,context);
		}

		//SMO
		public ITime CloneAsNew(Context context) {
			// Resets this object's own ID and returns it, not a copy, so the caller's instance
			// becomes unsaved and SaveAsNew will insert it.
			ID = Guid.Empty;
			return this;
		}

		//DMO
		public bool SaveAsNew(Context context) {
			GetGroup(context);
			return DataAccess.QueryInstanceDataAccess.Insert(this,context);
		}

		//业务逻辑
		public ITime Raw(Context context) {
			// Returns null when no stored row has this ID; otherwise the loaded copy also gets its
			// detail.
			QueryInstance inst = DataAccess.QueryInstanceDataAccess.SearchByID(ID,context);
			if (inst!=null) inst.LoadDetail(context);
			return inst;
		}

		//数据存取逻辑
		public void LoadDetail(Context context) {
			// An instance with an empty ID has nothing stored yet, so no detail is loaded for it.
			if (ID!=Guid.Empty)
				DataAccess.QueryInstanceDataAccess.LoadDetail(this,context);
		}

		//DMO
		public bool Delete(Context context) {
			return DataAccess.QueryInstanceDataAccess.Delete(this,context);
		}

		//数据存取逻辑
		public void GetGroup(Context context) {
			string extFileds = "";
			// 取得附加表的字段
			if(ExtTable != "" && ExtTable != null) {
				Salary.DataConfig.Field.ExtTable extTable = new Salary.DataConfig.Field.ExtTable(ExtTable, context);
				for(int i = 0; i < extTable.Fields.Count; i++) {
					extFileds = extFileds + "|ext." + extTable.Fields[i].Name;
				}
			}
			//完成包含子字符串分组
			DataFieldCollection groupCols = Salary.Common.DataSqlHelper.FieldFilter.GroupFields(GetSelect(),extFileds);
			string group="";
			// Joins the field names with " , "; for columns A and B Group becomes "A , B", and no
			// columns leave an empty expression.
			for (int i=0;i<groupCols.Count;i++) {
				if (i>0)
					group += " , ";
				group += groupCols[i].FieldName;
			}
			Group = new Expression(group);
		}

		//受影响的：业务逻辑
		private string GetSelect() {
			// With no items the select text is empty.
			if (_items.Count == 0) return "";
			StringBuilder str = new StringBuilder();
			// Items with expressions a and b give "a,b", with no trailing comma.
			for (int i=0;i<this._items.Count;i++) {
				str.Append(this._items[i].Expression.Exp);
				if(i != _items.Count - 1)
					str.Append(",");
			}
			return str.ToString();
		}


		//人机界面
		public string Display {
			get {
				// For QueryName "Q" this reads "Q(" followed by the time controller's display text
				// and ")".
				return QueryName + "("+TimeController.Display(this)+")";
			}
		}

		private DateTime _bgn_date;
		public DateTime Bgn_Date {
			get {
				return _bgn_date;
			}
			set {
				_bgn_date=value;
			}
		}
		private DateTime _end_date;
		public DateTime End_Date {
			get {
				return _end_date;
			}
			set {
				_end_date=value;
			}
		}
		private DateTime _implement_date;
		public DateTime Implement_Date {
			get {
				return _implement_date;
			}
			set {
				_implement_date=value;
			}
		}
		private DateTime _disable_date;
		public DateTime Disable_Date {
			get {
				return _disable_date;
			}
			set {
				_disable_date=value;
			}
		}

		#endregion
	}
}
