using System;
using System.Text;

namespace Fetch.Common
{
	/// <summary>
	/// 以 and 连接条件, 生成 where 子句.
	/// </summary>
	public class WhereBuilder
	{
		private StringBuilder _Where = new StringBuilder();

		public WhereBuilder()
		{
		}

		/// <summary>
		/// 以 and 加入一个条件; 空条件被忽略.
		/// </summary>
		public void AddAnd(string condition)
		{
			if (condition == null || condition.Trim() == "")
				return;
			if (_Where.Length > 0)
				_Where.Append(" and ");
			_Where.Append("(").Append(condition).Append(")");
		}

		/// <summary>
		/// " where 条件", 没有条件时为空串.
		/// </summary>
		public string EndString()
		{
			if (_Where.Length == 0)
				return "";
			return " where " + _Where.ToString();
		}

		public override string ToString()
		{
			return _Where.ToString();
		}
	}
}
