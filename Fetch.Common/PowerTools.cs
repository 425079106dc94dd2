using System;
using System.Globalization;

namespace Fetch.Common
{
	/// <summary>
	/// 常用的字符串与日期工具.
	/// </summary>
	public class PowerTools
	{
		private PowerTools()
		{
		}

		public static bool IsGuidString(string s)
		{
			if (s == null)
				return false;
			try
			{
				new Guid(s);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		public static bool IsInteger(string s)
		{
			int i;
			return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
		}

		public static bool IsDecimal(string s)
		{
			decimal d;
			return s != null && decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
		}

		/// <summary>
		/// 显示长度, 双字节字符按 2 计.
		/// </summary>
		public static int RealLen(string s)
		{
			return RealLen(s, 2);
		}

		/// <summary>
		/// 显示长度, 双字节字符按 wideCharLen 计.
		/// </summary>
		public static int RealLen(string s, int wideCharLen)
		{
			if (s == null)
				return 0;
			int len = 0;
			foreach (char c in s)
				len += c > 255 ? wideCharLen : 1;
			return len;
		}

		public static DateTime LastDayOfMonth(DateTime date)
		{
			return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
		}

		/// <summary>
		/// date1 与 date2 相差的月数 (date1 - date2); interval 为 "m" 月.
		/// </summary>
		public static int DateDiff(string interval, DateTime date1, DateTime date2)
		{
			return (date1.Year - date2.Year) * 12 + date1.Month - date2.Month;
		}

		/// <summary>
		/// 日期加上 number 个月; interval 为 "m" 月.
		/// </summary>
		public static DateTime DateAdd(string interval, int number, DateTime date)
		{
			return date.AddMonths(number);
		}
	}

	/// <summary>
	/// 按格式解析与格式化日期.
	/// </summary>
	public class DateFormat
	{
		private DateFormat()
		{
		}

		/// <summary>
		/// 按格式解析; 不能解析时为 1900-01-01.
		/// </summary>
		public static DateTime Format(string value, string format)
		{
			DateTime d;
			if (value != null && DateTime.TryParseExact(value.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
				return d;
			return new DateTime(1900, 1, 1);
		}

		public static string Format(DateTime value, string format)
		{
			return value.ToString(format);
		}
	}
}
