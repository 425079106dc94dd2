/*
 * Builds name lookups for departments and sections that are valid within a time range, reading
 * departmentfix and section with the version condition from TimeScope. DepartmentEnum loads every
 * matching department row at once, while SectionEnum loads sections for one department through its
 * proxy key. DeptFixDS and SecDS wrap these so callers pass an integer ID and get a name back.
 * Both default the range to the current month when no range is given.
 */
using System;
using System.Collections;

using Salary.Common.Context;
using Salary.Common.Time;

namespace Salary.DataAccess
{
	/// <summary>
	/// 单位枚举 (EnumID -1): 时间范围内有效的单位, 代码 dept_id, 名称 dept_name.
	/// </summary>
	[Serializable]
	public class DepartmentEnum : Salary.Common.Enum.Enum
	{
		public DepartmentEnum(TimeScope time, Context context)
		{
			m_Items = Load("select dept_id,dept_name from departmentfix where " + time.TableVersionString("departmentfix", context), context);
		}
	}

	/// <summary>
	/// 部门枚举 (EnumID -2): 按单位 (代理键 dept_id) 列出时间范围内有效的部门, 代码 sec_id, 名称 sec_name.
	/// </summary>
	[Serializable]
	public class SectionEnum : Salary.Common.Enum.ProxyEnum
	{
		private TimeScope _Time;

		public SectionEnum(TimeScope time, Context context)
		{
			// Only the range is kept here; the query runs later in LoadProxy, which binds the
			// proxy key as dept_id.
			_Time = time;
		}

		protected override Hashtable LoadProxy(string proxyKey, Context context)
		{
			return Load("select sec_id,sec_name from section where dept_id=@0 and " + _Time.TableVersionString("section", context), context, proxyKey);
		}
	}

	/// <summary>
	/// 单位名称表 (按时间范围), 用于解码主管单位.
	/// </summary>
	[Serializable]
	public class DeptFixDS
	{
		private Salary.Common.Enum.Enum _Names;

		public static DeptFixDS GenerateDeptFixDS(Context context)
		{
			return GenerateDeptFixDS(new TimeScope(context), context);
		}

		public static DeptFixDS GenerateDeptFixDS(TimeScope time, Context context)
		{
			DeptFixDS ds = new DeptFixDS();
			ds._Names = new DepartmentEnum(time, context);
			return ds;
		}

		public string GetNameByID(int id)
		{
			return _Names.GetByKey(id.ToString());
		}
	}

	/// <summary>
	/// 一个单位的部门名称表 (按时间范围), 用于解码主管部门.
	/// </summary>
	[Serializable]
	public class SecDS
	{
		private SectionEnum _Names;

		public static SecDS GenerateSecDS(int deptId, Context context)
		{
			return GenerateSecDS(deptId, new TimeScope(context), context);
		}

		public static SecDS GenerateSecDS(int deptId, TimeScope time, Context context)
		{
			SecDS ds = new SecDS();
			ds._Names = new SectionEnum(time, context);
			// Passes the department ID as text to SetProxyKey; LoadProxy binds that key as dept_id
			// in the section query.
			ds._Names.SetProxyKey(deptId.ToString(), context);
			return ds;
		}

		public string GetNameByID(int id)
		{
			return _Names.GetByKey(id.ToString());
		}
	}
}
