/*
 * Keeps the system field names and descriptions of the employee, department and section tables as
 * name/description pairs, and answers lookups against them. Of turns a FixFieldEnum value into a
 * field by lowercasing its name, and Category reports which table kind a name belongs to. The
 * three public classes at the end each expose one list as a newly built DataFieldCollection. The
 * lists are searched in the order employee, department, section, and the first match decides.
 */
using System;
using System.Collections;

namespace Salary.Common.Field
{
	/// <summary>
	/// 人员, 单位, 部门三张固定表的系统字段 (名称, 描述, 表类别).
	/// </summary>
	internal class FixedFields
	{
		/// <summary>
		/// Each row is {field name, description}; Of, Category and Find compare against column 0.
		/// </summary>
		internal static readonly string[,] Employee = {
			{"emp_id", "人员ID"}, {"emp_name", "姓名"}, {"sex", "性别"}, {"dept_id", "单位"}, {"sec_id", "部门"},
			{"etype_id", "人员类型"}, {"s_g", "序号"}, {"rem", "备注"} };
		internal static readonly string[,] Department = {
			{"dept_id", "单位"}, {"dept_name", "单位名称"}, {"super_dept_id", "主管单位"}, {"rem", "备注"} };
		internal static readonly string[,] Section = {
			{"sec_id", "部门"}, {"dept_id", "单位"}, {"sec_name", "部门名称"}, {"super_sec_id", "主管部门"},
			{"tl_id", "条线"}, {"rem", "备注"} };

		internal static DataFieldCollection Collection(string[,] fields)
		{
			DataFieldCollection dfc = new DataFieldCollection();
			for (int i = 0; i < fields.GetLength(0); i++)
				dfc.Add(new DataField(fields[i, 0], fields[i, 1]));
			return dfc;
		}

		/// <summary>
		/// 固定字段枚举对应的字段.
		/// </summary>
		internal static DataField Of(FixFieldEnum fix)
		{
			// EMP_TYPE is the only value whose lowercase name is not a listed column, so it is
			// mapped to "etype_id". SEC_ID becomes "sec_id", which is found in the employee list
			// first.
			string name = fix == FixFieldEnum.EMP_TYPE ? "etype_id" : fix.ToString().ToLower();
			foreach (string[,] fields in new string[][,] { Employee, Department, Section })
				for (int i = 0; i < fields.GetLength(0); i++)
					if (fields[i, 0] == name)
						return new DataField(name, fields[i, 1]);
			// Reached when no list has the name; the field keeps the name but gets an empty
			// description.
			return new DataField(name, "");
		}

		/// <summary>
		/// 固定字段所在表的类别, 不是固定字段时为 null.
		/// </summary>
		internal static object Category(string name)
		{
			if (Find(Employee, name)) return DataTableCategoryEnum.System;
			if (Find(Department, name)) return DataTableCategoryEnum.departmenttable;
			if (Find(Section, name)) return DataTableCategoryEnum.sectiontable;
			return null;
		}

		private static bool Find(string[,] fields, string name)
		{
			for (int i = 0; i < fields.GetLength(0); i++)
				if (fields[i, 0] == name)
					return true;
			return false;
		}
	}
}

namespace Salary.Common.Field.DataTable
{
	/// <summary>
	/// 人员固定表
	/// </summary>
	public class EmployeeFix
	{
		public static DataFieldCollection FixFields
		{
			get { return FixedFields.Collection(FixedFields.Employee); }
		}
	}

	/// <summary>
	/// 单位固定表
	/// </summary>
	public class DepartmentFix
	{
		public static DataFieldCollection FixFields
		{
			get { return FixedFields.Collection(FixedFields.Department); }
		}
	}

	/// <summary>
	/// 部门表
	/// </summary>
	public class Section
	{
		public static DataFieldCollection FixFields
		{
			get { return FixedFields.Collection(FixedFields.Section); }
		}
	}
}
