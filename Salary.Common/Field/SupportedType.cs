/*
 * Wraps a field's data type as a normalized short name and converts text to a value of that type.
 * Two instances are equal when their short names match, and ==, Equals and GetHashCode all use
 * that name. UnSchemedField pairs a name and description with such a type and optional enum data,
 * and UnSchemedFieldCollection holds those fields in insertion order.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Salary.Common.Field
{
	/// <summary>
	/// 字段的数据类型, 以短名保存 ("int", "decimal", "datetime", 其他为 "string").
	/// 同一短名的类型相等.
	/// </summary>
	[Serializable]
	public class SupportedType
	{
		private string _ShortName;

		public SupportedType(string shortName)
		{
			// Trimming and lowercasing make " Decimal " and "decimal" equal types; null becomes
			// "", which FromString treats as text.
			_ShortName = shortName == null ? "" : shortName.Trim().ToLower();
		}

		public static SupportedType Decimal
		{
			get { return new SupportedType("decimal"); }
		}

		public static SupportedType Int
		{
			get { return new SupportedType("int"); }
		}

		public string ShortName
		{
			get { return _ShortName; }
		}

		/// <summary>
		/// 把文字转成本类型的值; 数值转换失败时为 0.
		/// </summary>
		public object FromString(string value)
		{
			switch (_ShortName)
			{
				case "int":
					int i;
					// The TryParse result is ignored: on failure i stays 0, so "abc" or "" gives
					// 0. Invariant culture makes the parse independent of the server's regional
					// settings.
					int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
					return i;
				case "decimal":
					decimal d;
					// A failed parse leaves d at 0; the dot is the decimal separator whatever the
					// server culture, so "2.5" gives 2.5.
					decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
					return d;
				default:
					// Any other short name, including "string" and "", returns the text unchanged,
					// null included.
					return value;
			}
		}

		public static bool operator ==(SupportedType a, SupportedType b)
		{
			// Casting to object avoids calling this operator recursively; two nulls are equal, and
			// one null against a value is not.
			if ((object)a == null || (object)b == null)
				return (object)a == (object)b;
			return a._ShortName == b._ShortName;
		}

		public static bool operator !=(SupportedType a, SupportedType b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is SupportedType && this == (SupportedType)obj;
		}

		public override int GetHashCode()
		{
			return _ShortName.GetHashCode();
		}
	}

	/// <summary>
	/// 不在数据字典中的字段 (如范围的登录变量): 名称, 类型, 显示文字.
	/// </summary>
	[Serializable]
	public class UnSchemedField
	{
		private string _Name;
		private SupportedType _DataType;
		private string _Desc;
		/// <summary>
		/// Protected so subclasses can set the enum ID, which the constructor here leaves at 0.
		/// </summary>
		protected int m_EnumID;
		protected string m_EnumField;

		/// <param name="enumField">取值所依的枚举字段, 没有时为 ""</param>
		public UnSchemedField(string name, SupportedType dataType, string enumField, string desc)
		{
			_Name = name;
			_DataType = dataType;
			m_EnumField = enumField;
			_Desc = desc;
		}

		public string Name
		{
			get { return _Name; }
		}

		public string Desc
		{
			get { return _Desc; }
		}

		public SupportedType DataType
		{
			get { return _DataType; }
		}

		public int EnumID
		{
			get { return m_EnumID; }
		}

		public string EnumField
		{
			get { return m_EnumField; }
		}
	}

	[Serializable]
	public class UnSchemedFieldCollection
	{
		private ArrayList _List = new ArrayList();

		public UnSchemedFieldCollection()
		{
		}

		public int Count
		{
			get { return _List.Count; }
		}

		public UnSchemedField this[int index]
		{
			get { return (UnSchemedField)_List[index]; }
		}

		public void Add(UnSchemedField field)
		{
			_List.Add(field);
		}
	}
}
