/*
 * Finds field names in SQL text with a hand-written scanner and builds field collections from
 * them. Scan walks the text once and skips quoted literals and numbers. It reports the start and
 * length of each bare identifier that has no dot on either side, is not followed by '(', is not a
 * keyword and does not come right after as. RelatedFields collects the distinct names Scan finds.
 * GroupFields splits a select list at top-level commas, and when any column calls an aggregate, it
 * returns the other columns as grouping fields.
 */
using System;
using System.Collections;
using System.Text;

using Salary.Common.Field;

namespace Salary.Common.DataSqlHelper
{
	/// <summary>
	/// 从 SQL 片段中找出字段名.
	/// 字段名是引号之外的裸标识符: 不带表前缀 (前后没有 "."), 后面不是 "(" (函数), 不是 SQL 关键字, 也不是 as 之后的别名.
	/// </summary>
	public class FieldFilter
	{
		private static readonly string[] Keywords = {
			"select", "distinct", "as", "and", "or", "not", "in", "is", "null", "like", "between", "case", "when",
			"then", "else", "end", "from", "where", "group", "by", "having", "order", "asc", "desc", "exists",
			"union", "all", "on", "join", "left", "right", "inner", "outer", "true", "false", "div", "mod" };
		private static readonly string[] Aggregates = { "sum", "count", "avg", "max", "min" };

		/// <summary>
		/// select 列表所用的字段 (不重复).
		/// </summary>
		public static DataFieldCollection RelatedFields(string select)
		{
			DataFieldCollection dfc = new DataFieldCollection();
			ArrayList names = new ArrayList();
			foreach (int[] t in Scan(select))
			{
				// Duplicates are dropped by exact text, so Name and name are kept as two fields.
				string name = select.Substring(t[0], t[1]);
				if (!names.Contains(name))
				{
					names.Add(name);
					dfc.Add(new DataField(name, ""));
				}
			}
			return dfc;
		}

		/// <summary>
		/// 分组字段: select 中有合计函数时, 其余不含合计的列 (去掉别名) 都要分组;
		/// "ext." 列只在 extFields ("|ext.a|ext.b") 之中时才算. 没有合计函数时为空.
		/// </summary>
		public static DataFieldCollection GroupFields(string select, string extFields)
		{
			DataFieldCollection dfc = new DataFieldCollection();
			string[] columns = SplitColumns(select);
			bool aggregate = false;
			foreach (string col in columns)
				if (HasAggregate(col))
					aggregate = true;
			if (!aggregate)
				return dfc;

			foreach (string column in columns)
			{
				if (HasAggregate(column))
					continue;
				// Columns with no field name, such as 1 or 'x', are not grouped. Columns starting
				// with ext. are judged by extFields instead.
				string col = column;
				// Only " as " with a space on each side is stripped, case-insensitively: "a+b as
				// total" becomes "a+b".
				int asIndex = col.ToLower().IndexOf(" as ");
				if (asIndex > 0)
					col = col.Substring(0, asIndex);
				col = col.Trim();
				if (col.StartsWith("ext."))
				{
					// The pipes on both sides make the match exact: with extFields "|ext.a|ext.b",
					// ext.a matches "|ext.a|" but ext.ab matches nothing.
					if ((extFields + "|").IndexOf("|" + col + "|") >= 0)
						dfc.Add(new DataField(col, ""));
				}
				else if (Scan(col).Count > 0)
					dfc.Add(new DataField(col, ""));
			}
			return dfc;
		}

		private static bool HasAggregate(string column)
		{
			string s = column.ToLower().Replace(" ", "");
			foreach (string a in Aggregates)
				if (s.IndexOf(a + "(") >= 0)
					return true;
			return false;
		}

		/// <summary>
		/// 以括号和引号之外的逗号分开各列.
		/// </summary>
		private static string[] SplitColumns(string select)
		{
			ArrayList list = new ArrayList();
			if (select == null)
				return new string[0];
			int depth = 0;
			bool quote = false;
			StringBuilder sb = new StringBuilder();
			foreach (char c in select)
			{
				// A doubled quote toggles twice, so in 'it''s' the quote flag ends false only at
				// the real closing quote.
				if (c == '\'')
					quote = !quote;
				if (!quote && c == '(')
					depth++;
				if (!quote && c == ')')
					depth--;
				// The separating comma is dropped. Empty inner columns are kept, but an empty
				// trailing column is omitted below.
				if (!quote && depth == 0 && c == ',')
				{
					list.Add(sb.ToString());
					sb.Length = 0;
				}
				else
					sb.Append(c);
			}
			if (sb.ToString().Trim() != "")
				list.Add(sb.ToString());
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// 字段名的位置: 每项为 {开始, 长度}.
		/// </summary>
		internal static ArrayList Scan(string sql)
		{
			ArrayList found = new ArrayList();
			if (sql == null)
				return found;
			int i = 0;
			string last = "";
			while (i < sql.Length)
			{
				char c = sql[i];
				if (c == '\'')
				{
					// 字符串常量 ('' 为引号本身)
					i++;
					while (i < sql.Length)
					{
						if (sql[i] == '\'')
						{
							if (i + 1 < sql.Length && sql[i + 1] == '\'')
							{
								i += 2;
								continue;
							}
							break;
						}
						i++;
					}
					// This steps past the closing quote. If the literal is unterminated, it moves
					// past the end and the scan stops.
					i++;
					last = "";
					continue;
				}
				if (char.IsLetter(c) || c == '_')
				{
					int start = i;
					while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
						i++;
					string word = sql.Substring(start, i - start);
					int next = i;
					while (next < sql.Length && char.IsWhiteSpace(sql[next]))
						next++;
					// A dot on either side marks a name as qualified, so both t and x in t.x are
					// skipped. In "t.x + y as z", only y is reported.
					bool qualified = (start > 0 && sql[start - 1] == '.') || (i < sql.Length && sql[i] == '.');
					bool function = next < sql.Length && sql[next] == '(';
					if (!qualified && !function && last != "as" && Array.IndexOf(Keywords, word.ToLower()) < 0)
						found.Add(new int[] { start, i - start });
					// last holds the previous word and is reset by any other non-space token, so
					// "as" hides only the identifier directly after it.
					last = word.ToLower();
					continue;
				}
				if (char.IsDigit(c))
				{
					// 数字 (含 1e5 之类) 不是字段
					while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.'))
						i++;
					last = "";
					continue;
				}
				if (!char.IsWhiteSpace(c))
					last = "";
				i++;
			}
			return found;
		}
	}
}
