using System;

namespace Salary.Common.Expression
{
	/// <summary>
	/// 表达式: 条件或取值的文本 (可含 $1..$4 之类由调用者替换的占位符).
	/// </summary>
	[Serializable]
	public class Expression
	{
		private string _Exp = "";

		public Expression()
		{
		}

		public Expression(string exp)
		{
			if (exp != null)
				_Exp = exp;
		}

		/// <summary>
		/// 表达式文本.
		/// </summary>
		public string Exp
		{
			get { return _Exp; }
		}

		/// <summary>
		/// 表达式的 SQL 形式; 表达式本身按 SQL 书写, 保存后可原样读回.
		/// </summary>
		public string ToSql(Salary.Common.Context.Context context)
		{
			return _Exp;
		}
	}
}
