using System;

using System.Collections.Specialized;

using Salary.Common.Expression;
using Salary.Common.Enum;
using Salary.Common.Field;
using Salary.DataConfig.Field;
using Salary.DataConfig;

namespace Salary.Query {
	/// <summary>
	/// 一个查询项目
	/// </summary>
	[Serializable]
	public class QueryItem {

		/// <summary>
		/// Desc
		/// </summary>
		private string _Desc="";
		public string Desc {
			// When no description is set, a non-empty title is returned in its place.
			get {
				if(_Desc=="" && _Title!="")
					return _Title;
				return _Desc;
			}
			set {
				_Desc=value;
			}
		}

		private string _Title;
		public string Title {
			get {
				return _Title;
			}
			set {
				_Title=value;
			}
		}

		private Expression _Expression;
		public Expression Expression {
			get {
				return _Expression;
			}
			set {
				_Expression=value;
			}
		}

		/// <summary>
		/// length
		/// </summary>
		private int _Length=0;

		/// <summary>
		/// 显示长度
		/// </summary>
		public int Length {
			get {
				return _Length;
			}
			set {
				_Length = value;
			}
		}

		/// <summary>
		/// Format
		/// </summary>
		private string _Format="";

		/// <summary>
		/// 显示格式
		/// </summary>
		public string Format {
			get {
				return _Format;
			}
			set {
				_Format = value;
			}
		}

		private SupportedType _DataType;
		/// <summary>
		/// 数据类型
		/// </summary>
		public SupportedType DataType {
			get {
				return _DataType;
			}
			set {
				_DataType=value;
			}
		}

		private bool _IsSumAble=false;
		/// <summary>
		/// 是否可以累加
		/// </summary>
		public bool IsSumAble {
			get {
				return _IsSumAble;
			}
			set {
				_IsSumAble = value;
			}
		}

		private int _EnumID=0;
		/// <summary>
		/// EnumId
		/// </summary>
		public int EnumID {
			get {
				return _EnumID;
			}
			set {
				_EnumID=value;
			}
		}

		private Salary.Common.Enum.Enum _Enum=null;

		public Salary.Common.Enum.Enum Enum {
			get {
				return _Enum;
			}
			set {
				_Enum=value;
			}
		}

		/// <summary>
		/// EnumField
		/// </summary>
		public string EnumField="";

		/// <summary>
		/// EnumFieldIndex
		/// </summary>
		public int EnumFieldIndex=-1;

		/// <summary>
		/// 连动字段
		/// </summary>
		public ListDictionary EtypeReplatedFields=null;

		public QueryItem()
		{
		}

		/// <summary>
		/// 一个副本
		/// </summary>
		/// <returns></returns>
		public void CopyFrom(QueryItem item) {
			this.Title=item.Title;
			this.Expression=item.Expression;
			this.Length=item.Length;
			this.DataType=item.DataType;
			this.IsSumAble=item.IsSumAble;
			this.Format=item.Format;
			this.EnumFieldIndex=item.EnumFieldIndex;
			this.EnumField=item.EnumField;
			this.EnumID=item.EnumID;
			this.Enum=item.Enum;
		}

		/// <summary>
		/// 相等比较
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator == (QueryItem a,QueryItem b) {
			if ((object)a==null && (object)b==null) return true;
			else if ((object)a==null || (object)b==null) return false;
			else if (a.Title!=b.Title) return false;
			else if (a.Expression.Exp!=b.Expression.Exp) return false;
			return true;
		}
		/// <summary>
		/// 不相等比较
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool operator != (QueryItem a,QueryItem b) {
			if (a==null && b==null) return false;
			else if (a==null || b==null) return true;
			else if (a.Title!=b.Title) return true;
			else if (a.Expression.Exp!=b.Expression.Exp) return true;
			return false;
		}

		/// <summary>
		/// 相等
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			if (obj==null)
				return false;
			if (obj is QueryItem) {
				if (Title!=((QueryItem)obj).Title)
					return false;
				else if (Expression.Exp!=((QueryItem)obj).Expression.Exp)
					return false;
				return true;
			}
			return false;
		}
		/// <summary>
		/// hashcode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			// The hash comes from Title and Expression, the same values Equals compares.
			return (Title + "\n" + Expression.Exp).GetHashCode ();
		}
	}

	//表示这是一个枚举类型的项目，这个东西是不确定的东西，当设计报表的时候是知道
	//的，但是在执行的时候，由于要本地化，而原始的字段可能无法找到，试图中的属性
	//描述信息会丢失，所以存储这些数据，可以在实际执行的时候，进行枚举转换
	//操作
	[Serializable]
	internal class ItemEnumBag {

		internal int EnumID;
		internal Salary.Common.Enum.Enum Enum;
		internal string EnumField;
		internal int EnumFieldIndex=-1;

		/// <summary>
		/// a bag stuff
		/// </summary>
		/// <param name="field"></param>
		internal ItemEnumBag(Salary.DataConfig.Field.Field field) {

			this.EnumID=field.EnumID;
			this.EnumField=field.EnumField;
			this.Enum=field.Enum;
		}
	}

}
