/*
 * Runs a saved query over the time scope held in RuntimeInfo. The scope is cut into pieces by the
 * given unit. For each piece, the first query version valid at that piece's end date and in force
 * today is run, and each non-null result is collected. info.Time is set to each piece in turn and
 * restored at the end, even on failure.
 */
using System;

using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// 查询的运行: 把运行时间按单位切分, 每段取当时有效的查询版本执行, 每段一个结果.
	/// </summary>
	public class QueryExecutor
	{
		private Query _Query;
		private RuntimeInfo _Info;
		private TimeScope.TimeUnit _Unit;

		public QueryExecutor(Query query, Context context, RuntimeInfo info, TimeScope.TimeUnit unit)
		{
			_Query = query;
			_Info = info;
			_Unit = unit;
		}

		/// <summary>
		/// 各时间段有数据的结果; 都没有数据时为空集合.
		/// </summary>
		public QueryResultCollection Execute(Context context)
		{
			QueryResultCollection qrc = new QueryResultCollection();
			// 从 XML 导入的查询带着自己的版本, 其余从数据库读
			QueryInstanceList list = _Query.QueryInstances;
			if (list == null)
				list = _Query.GetQueryInstanceSerial(context);
			// With no versions at all, the result is an empty collection.
			if (list == null)
				return qrc;

			DateTime now = TimeController.CurrentDate(context);
			TimeScope whole = _Info.Time;
			try
			{
				foreach (TimeScope piece in whole.Split(_Unit))
				{
					QueryInstance qi = null;
					// This takes the first version in list order whose begin and end dates contain
					// the piece's end date and whose implement and disable dates contain today.
					for (int i = 0; i < list.Count && qi == null; i++)
						if (list[i].Bgn_Date <= piece.ToDate && list[i].End_Date >= piece.ToDate
							&& list[i].Implement_Date <= now && list[i].Disable_Date >= now)
							qi = list[i];
					// A piece with no matching version produces no result and adds nothing.
					if (qi == null)
						continue;
					// The version is linked back to its query before it runs.
					qi.Query = _Query;
					_Info.Time = piece;
					QueryResult qr = new QueryExecutorInstance(qi, _Info, _Query.Name, _Query.ES).ExecuteSingle(context);
					if (qr != null)
						qrc.AddItem(qr);
				}
			}
			finally
			{
				// The caller's original scope is restored even when a piece throws.
				_Info.Time = whole;
			}
			return qrc;
		}
	}
}
