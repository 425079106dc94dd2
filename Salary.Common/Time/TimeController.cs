using System;

namespace Salary.Common.Time
{
	/// <summary>
	/// 系统时钟: 工作日期, 表示"无日期"的最大日期, 时段的显示.
	/// </summary>
	public class TimeController
	{
		private static readonly DateTime _MaxDate = new DateTime(9999, 12, 31);

		/// <summary>
		/// 当前工作日期 (应用时钟的当天).
		/// </summary>
		public static DateTime CurrentDate(Salary.Common.Context.Context context)
		{
			return DateTime.Today;
		}

		/// <summary>
		/// 最大日期, 表示没有结束日期.
		/// </summary>
		public static DateTime MaxDate()
		{
			return _MaxDate;
		}

		/// <summary>
		/// 有效期的文字: "开始日期至结束日期", 没有结束日期时为 "开始日期起".
		/// </summary>
		public static string Display(ITime time)
		{
			string bgn = time.Bgn_Date.ToString("yyyy-MM-dd");
			if (time.End_Date >= _MaxDate)
				return bgn + "起";
			return bgn + "至" + time.End_Date.ToString("yyyy-MM-dd");
		}
	}
}
