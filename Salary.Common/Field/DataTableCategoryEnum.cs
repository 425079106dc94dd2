using System;

namespace Salary.Common.Field
{
	/// <summary>
	/// 数据表的类别.
	/// </summary>
	public enum DataTableCategoryEnum
	{
		/// <summary>
		/// FixedFields.Category returns only System, departmenttable and sectiontable.
		/// </summary>
		System,			//系统必须字段所在的表 (人员固定字段)
		Fix,			//固定表
		Money,			//工资
		Dynamic,		//变动
		employeetable,	//人员表
		departmenttable,//单位表
		sectiontable,	//部门表
		Person,			//个人
		Company,		//单位
		Depart			//部门
	}

	/// <summary>
	/// 系统固定字段.
	/// </summary>
	public enum FixFieldEnum
	{
		EMP_ID,
		SEX,
		REM,
		DEPT_ID,
		SEC_ID,
		S_G,
		EMP_TYPE,
		TL_ID
	}
}
