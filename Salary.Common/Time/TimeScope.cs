using System;
using System.Collections;

namespace Salary.Common.Time
{
	/// <summary>
	/// 时间范围: 从 FromDate 到 ToDate (按日, 含两端).
	/// 数据表按版本保存: 每行在 bgn_date..end_date 内有效, 在 implement_date..disable_date 内记录在案.
	/// </summary>
	[Serializable]
	public class TimeScope
	{
		/// <summary>
		/// 时间单位, 以整数保存 (Report.time_unit).
		/// </summary>
		public enum TimeUnit
		{
			Year = 0,		//年
			HalfYear = 1,	//半年
			Season = 2,		//季
			Month = 3		//月
		}

		private DateTime _FromDate;
		private DateTime _ToDate;

		/// <summary>
		/// 上下文的当前月份 (当前日期所在月的第一天到最后一天).
		/// </summary>
		public TimeScope(Salary.Common.Context.Context context)
		{
			DateTime now = TimeController.CurrentDate(context);
			_FromDate = new DateTime(now.Year, now.Month, 1);
			_ToDate = Fetch.Common.PowerTools.LastDayOfMonth(_FromDate);
		}

		public TimeScope(DateTime fromDate, DateTime toDate, Salary.Common.Context.Context context)
		{
			_FromDate = fromDate.Date;
			_ToDate = toDate.Date;
		}

		public DateTime FromDate
		{
			get { return _FromDate; }
		}

		public DateTime ToDate
		{
			get { return _ToDate; }
		}

		/// <summary>
		/// 按单位 (自然年, 半年, 季, 月) 切分; 首尾两段截在本范围之内.
		/// </summary>
		public TimeScope[] Split(TimeUnit unit)
		{
			int months = 1;
			if (unit == TimeUnit.Year)
				months = 12;
			if (unit == TimeUnit.HalfYear)
				months = 6;
			if (unit == TimeUnit.Season)
				months = 3;

			ArrayList list = new ArrayList();
			DateTime from = _FromDate;
			while (from <= _ToDate)
			{
				// 所在单位的第一个月: 月份向下取到单位的整数倍
				DateTime unitBgn = new DateTime(from.Year, (from.Month - 1) / months * months + 1, 1);
				DateTime to = unitBgn.AddMonths(months).AddDays(-1);
				if (to > _ToDate)
					to = _ToDate;
				list.Add(new TimeScope(from, to, null));
				from = to.AddDays(1);
			}
			return (TimeScope[])list.ToArray(typeof(TimeScope));
		}

		/// <summary>
		/// 表 tableAlias 中本范围的有效版本: 在 ToDate 那天有效, 且当前记录在案.
		/// </summary>
		public string TableVersionString(string tableAlias, Salary.Common.Context.Context context)
		{
			return TimeString(tableAlias, context) + " and " + VersionString(tableAlias, context);
		}

		/// <summary>
		/// 有效期条件: bgn_date &lt;= ToDate &lt;= end_date.
		/// </summary>
		internal string TimeString(string tableAlias, Salary.Common.Context.Context context)
		{
			string to = context.db.DBString(_ToDate);
			return tableAlias + ".bgn_date<=" + to + " and " + tableAlias + ".end_date>=" + to;
		}

		/// <summary>
		/// 记录条件: implement_date &lt;= 当前日期 &lt;= disable_date.
		/// </summary>
		internal string VersionString(string tableAlias, Salary.Common.Context.Context context)
		{
			string now = context.db.DBString(TimeController.CurrentDate(context));
			return tableAlias + ".implement_date<=" + now + " and " + tableAlias + ".disable_date>=" + now;
		}
	}
}
