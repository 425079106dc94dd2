/*
 * Describes a data field by its name and description, and works out which kind of table it belongs
 * to by looking the name up in the fixed-field lists of FixedFields. Names found in the employee
 * list map to System, and names in the department and section lists map to their own categories.
 * Anything else, including "ext." names, maps to Money. Each read of a static property builds a
 * fresh DataField for one of the common ID fields, and DataFieldCollection is a plain indexed list
 * of fields.
 */
using System;
using System.Collections;

namespace Salary.Common.Field
{
	/// <summary>
	/// 字段所在的表.
	/// </summary>
	[Serializable]
	public class DataTableInfo
	{
		private DataTableCategoryEnum _Category;

		public DataTableInfo(DataTableCategoryEnum category)
		{
			_Category = category;
		}

		public DataTableCategoryEnum Category
		{
			get { return _Category; }
		}
	}

	/// <summary>
	/// 数据字段: 字段名(或表达式)与描述.
	/// 固定字段 (人员/单位/部门表的系统字段) 按字段名认出; "ext." 开头的是扩展表字段.
	/// </summary>
	[Serializable]
	public class DataField
	{
		private string _FieldName = "";
		private string _FieldDesc = "";

		public DataField()
		{
		}

		public DataField(FixFieldEnum fixField)
		{
			// Copies the name and description from FixedFields.Of, so FixFieldEnum.EMP_TYPE gives
			// "etype_id" with its description; a name found in no list gets an empty description.
			DataField f = FixedFields.Of(fixField);
			_FieldName = f.FieldName;
			_FieldDesc = f.FieldDesc;
		}

		public DataField(string fieldName, string fieldDesc)
		{
			_FieldName = fieldName;
			_FieldDesc = fieldDesc;
		}

		public string FieldName
		{
			get { return _FieldName; }
			set { _FieldName = value; }
		}

		public string FieldDesc
		{
			get { return _FieldDesc; }
			set { _FieldDesc = value; }
		}

		/// <summary>
		/// 扩展表字段: 表达式为 "ext." 加字段名.
		/// </summary>
		public bool IsExt
		{
			get { return _FieldName != null && _FieldName.StartsWith("ext."); }
		}

		/// <summary>
		/// 系统固定字段.
		/// </summary>
		public bool IsFix
		{
			get { return FixedFields.Category(_FieldName) != null; }
		}

		/// <summary>
		/// 字段所在的表: 人员固定字段为 System, 单位/部门固定字段为 departmenttable/sectiontable,
		/// 其余为 Money.
		/// </summary>
		public DataTableInfo Table
		{
			get
			{
				// Category checks the employee list first, so names shared by several tables, such
				// as "dept_id" or "rem", are reported as System.
				object category = FixedFields.Category(_FieldName);
				if (category == null)
					return new DataTableInfo(DataTableCategoryEnum.Money);
				return new DataTableInfo((DataTableCategoryEnum)category);
			}
		}

		/// <summary>
		/// 人员类型字段
		/// </summary>
		public static DataField EtypeID
		{
			// Returns a new instance on every read, so a caller that changes FieldName on the
			// result does not affect later reads.
			get { return new DataField("etype_id", "人员类型"); }
		}

		/// <summary>
		/// 单位字段
		/// </summary>
		public static DataField DeptID
		{
			get { return new DataField("dept_id", "单位"); }
		}

		/// <summary>
		/// 主管单位字段
		/// </summary>
		public static DataField SuperDepartment
		{
			get { return new DataField("super_dept_id", "主管单位"); }
		}

		/// <summary>
		/// 主管部门字段
		/// </summary>
		public static DataField SuperSection
		{
			get { return new DataField("super_sec_id", "主管部门"); }
		}
	}

	/// <summary>
	/// 字段的集合.
	/// </summary>
	[Serializable]
	public class DataFieldCollection
	{
		private ArrayList _List = new ArrayList();

		public DataFieldCollection()
		{
		}

		public int Count
		{
			get { return _List.Count; }
		}

		public DataField this[int index]
		{
			get { return (DataField)_List[index]; }
			set { _List[index] = value; }
		}

		public void Add(DataField field)
		{
			_List.Add(field);
		}
	}
}
