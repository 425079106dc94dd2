using System;
using Salary.Common.Context;

namespace Salary.Common.Time
{
	/// <summary>
	/// 有时间版本的对象 (开始/结束/执行/停用日期), 如查询实例.
	/// </summary>
	public interface ITime
	{
		object TimeKeyValue { get; }
		bool SameWith(ITime obj);
		ITime[] GetSerial(Context.Context context);
		bool SaveAsOld(Context.Context context);
		ITime CloneAsNew(Context.Context context);
		bool SaveAsNew(Context.Context context);
		ITime Raw(Context.Context context);
		void LoadDetail(Context.Context context);
		bool Delete(Context.Context context);
		void GetGroup(Context.Context context);
		string Display { get; }
		DateTime Bgn_Date { get; set; }
		DateTime End_Date { get; set; }
		DateTime Implement_Date { get; set; }
		DateTime Disable_Date { get; set; }
	}
}
