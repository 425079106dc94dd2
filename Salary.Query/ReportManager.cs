/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
using Salary.Common;
using Salary.Common.Context;
using Salary.Query.DataAccess;


namespace Salary.Query
{
	/// <summary>
	/// 管理数据存取类
	/// </summary>
	public class ReportManager
	{
		public ReportManager()
		{}
	}
}
