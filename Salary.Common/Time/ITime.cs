using System;

namespace Salary.Common.Time
{
	/// <summary>
	/// 有时间版本的对象 (开始/结束日期), 如查询实例.
	/// </summary>
	public interface ITime
	{
		DateTime Bgn_Date { get; }
		DateTime End_Date { get; }
	}
}
