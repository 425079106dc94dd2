/*
 * Compares two months of data for one comparison definition. Fetch runs the same query, keyed by
 * employee, company or department and filtered by the definition's expression, once for each
 * month. The rows are indexed by their key, which is column 0, and then classified as changed, new
 * or removed. Matching rows go into three tables that share one column layout, and the results are
 * exposed through CompareResults after Compare has run. While it fetches, info.Time is replaced
 * and then restored.
 */
using System;
using System.Collections;
using System.Data;
using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// 数据比较: 按比较定义取两个月的数据 (比较月 compareTime1, 被比较月 compareTime2),
	/// 以人员 (单位目标为单位, 部门目标为部门) 为关键字比较选定的项目.
	/// CompareResults:
	/// [0] 比较结果: 关键字, 变动类型 (变动/新增/减少, 按定义的 CompareDiff/CompareNew/CompareDel),
	///     各项目的本期值, 各项目的上期值;
	/// [1] 比较前: 变动和减少的行在被比较月的数据 (关键字和各项目);
	/// [2] 比较后: 变动和新增的行在比较月的数据 (关键字和各项目), 工资变动信息即取此表.
	/// </summary>
	public class DataComparer
	{
		private DataCompareDefine define;
		private DateTime compareTime1;
		private DateTime compareTime2;
		private RuntimeInfo info;
		private QueryResultCollection results;

		public DataComparer(DataCompareDefine define, DateTime compareTime1, DateTime compareTime2, DateTime currentDate, RuntimeInfo info)
		{
			this.define = define;
			// Both months are cut back to their first day, so any date inside a month selects that
			// whole month.
			this.compareTime1 = new DateTime(compareTime1.Year, compareTime1.Month, 1);
			this.compareTime2 = new DateTime(compareTime2.Year, compareTime2.Month, 1);
			this.info = info;
		}

		public QueryResultCollection CompareResults
		{
			get { return results; }
		}

		public void Compare(Context context)
		{
			// Every target other than the four listed below keys on the employee.
			string key = "emp_id";
			string keyTitle = "人员ID";
			switch (define.comapreTarget)
			{
				case DataTableCategoryEnum.Company:
				case DataTableCategoryEnum.departmenttable:
					key = "dept_id";
					keyTitle = "单位ID";
					break;
				case DataTableCategoryEnum.Depart:
				case DataTableCategoryEnum.sectiontable:
					key = "sec_id";
					keyTitle = "部门ID";
					break;
			}
			QueryItem[] items;
			DataTable now = Fetch(compareTime1, key, keyTitle, context, out items);
			// The items list is built the same way from define in both calls, so the second out
			// value replaces an identical list.
			DataTable pre = Fetch(compareTime2, key, keyTitle, context, out items);
			// n counts the key plus one column per project. For example, 2 projects give n = 3.
			int n = items.Length;

			// 结果表的结构: 列名为字段名, 类型取自查到的数据.
			DataTable after = new DataTable("比较后");
			for (int i = 0; i < n; i++)
			{
				Type type = typeof(object);
				// Column types come from whichever month returned data; if neither did, every
				// column is typed object.
				if (now != null)
					type = now.Columns[i].DataType;
				else if (pre != null)
					type = pre.Columns[i].DataType;
				// Columns follow the query positions: the key at 0 and project i-1 at position i.
				after.Columns.Add(i == 0 ? key : define.Projects[i - 1].FieldName, type);
			}
			DataTable before = after.Clone();
			before.TableName = "比较前";
			// The layout is the key, the change type, the current values, then the previous
			// values. With n = 3 that is key, kind, p1, p2, p1_上期, p2_上期 at indexes 0 to 5.
			DataTable all = new DataTable("比较结果");
			all.Columns.Add(key, after.Columns[0].DataType);
			all.Columns.Add("变动类型", typeof(string));
			for (int i = 1; i < n; i++)
				all.Columns.Add(after.Columns[i].ColumnName, after.Columns[i].DataType);
			for (int i = 1; i < n; i++)
				all.Columns.Add(after.Columns[i].ColumnName + "_上期", after.Columns[i].DataType);

			// 同一关键字有多行时取第一行.
			Hashtable preRows = Index(pre);
			Hashtable nowRows = Index(now);
			if (now != null)
				foreach (DataRow row in now.Rows)
				{
					// A later duplicate key is skipped because the index holds only the first row
					// for that key.
					if (nowRows[row[0]] != row)
						continue;
					DataRow old = (DataRow)preRows[row[0]];
					if (old == null)
					{
						if (define.CompareNew)
							AddRow(all, before, after, "新增", row, null);
						continue;
					}
					if (!define.CompareDiff)
						continue;
					// Columns are compared with object.Equals, so DBNull matches DBNull. For
					// example, 1000 against 1200 marks the row as 变动, and the first difference
					// found stops the loop.
					for (int i = 1; i < n; i++)
						if (!object.Equals(row[i], old[i]))
						{
							AddRow(all, before, after, "变动", row, old);
							break;
						}
				}
			// A row counts as removed when it is the first row for its key in the previous month
			// and that key is absent from the current month.
			if (pre != null && define.CompareDel)
				foreach (DataRow old in pre.Rows)
					if (preRows[old[0]] == old && nowRows[old[0]] == null)
						AddRow(all, before, after, "减少", null, old);

			// The query items run parallel to the columns of the combined table: 2n entries, with
			// each previous-period item copied from its current-period item.
			QueryItem[] allItems = new QueryItem[2 * n];
			allItems[0] = items[0];
			allItems[1] = NewItem("变动类型", "变动类型");
			for (int i = 1; i < n; i++)
			{
				allItems[i + 1] = items[i];
				allItems[i + n] = new QueryItem();
				allItems[i + n].CopyFrom(items[i]);
				allItems[i + n].Title = items[i].Title + "(上期)";
			}
			results = new QueryResultCollection();
			results.AddItem(new QueryResult("比较结果", allItems, all));
			results.AddItem(new QueryResult("比较前", items, before));
			results.AddItem(new QueryResult("比较后", items, after));
		}

		/// <summary>
		/// 取一个月的关键字和各项目, 条件为定义的表达式, 人员类别为定义的类别; 没有数据时为 null.
		/// </summary>
		private DataTable Fetch(DateTime month, string key, string keyTitle, Context context, out QueryItem[] items)
		{
			QueryInstance qi = new QueryInstance();
			qi.Where = define.Exp;
			qi.Items.AddItem(NewItem(key, keyTitle));
			for (int i = 0; i < define.Projects.Count; i++)
			{
				DataField df = define.Projects[i];
				string title = df.FieldDesc;
				if (title == null || title == "")
					title = df.FieldName;
				qi.Items.AddItem(NewItem(df.FieldName, title));
			}

			// info.Time is shared with the caller, so it is swapped for the month and restored in
			// finally, even if execution throws.
			TimeScope time = info.Time;
			QueryExecutorInstance executor = new QueryExecutorInstance(qi, info, define.Name, define.ES);
			QueryResult qr;
			try
			{
				// The scope runs from the first day to the last day of the month.
				info.Time = new TimeScope(month, PowerTools.LastDayOfMonth(month), context);
				qr = executor.ExecuteSingle(context);
			}
			finally
			{
				info.Time = time;
			}
			// Missing permissions fail the whole comparison; this happens after the time has been
			// restored.
			if (executor.PurviewLack != null && executor.PurviewLack.Length > 0)
				throw new Exception("数据比较缺少权限: " + string.Join(";", executor.PurviewLack));
			items = qi.Items.ToArray();
			// Returns null when the executor produced no result, which Compare treats as a month
			// with no rows.
			return qr == null ? null : qr.DataMatrix;
		}

		private static QueryItem NewItem(string exp, string title)
		{
			QueryItem item = new QueryItem();
			item.Expression = new Expression(exp);
			item.Title = title;
			return item;
		}

		private static Hashtable Index(DataTable table)
		{
			// The first row seen for a key wins, which is the rule that Compare's duplicate checks
			// rely on.
			Hashtable index = new Hashtable();
			if (table != null)
				foreach (DataRow row in table.Rows)
					if (!index.ContainsKey(row[0]))
						index[row[0]] = row;
			return index;
		}

		private static void AddRow(DataTable all, DataTable before, DataTable after, string kind, DataRow row, DataRow old)
		{
			int n = after.Columns.Count;
			DataRow r = all.NewRow();
			// The key comes from the current row, or from the previous row when the key was
			// removed.
			r[0] = row != null ? row[0] : old[0];
			r[1] = kind;
			for (int i = 1; i < n; i++)
			{
				// The current values go to columns 2 to n and the previous values to columns n+1
				// to 2n-1, as in the layout traced in Compare.
				if (row != null)
					r[i + 1] = row[i];
				if (old != null)
					r[i + n] = old[i];
			}
			all.Rows.Add(r);
			if (old != null)
				before.Rows.Add(old.ItemArray);
			if (row != null)
				after.Rows.Add(row.ItemArray);
		}
	}
}
