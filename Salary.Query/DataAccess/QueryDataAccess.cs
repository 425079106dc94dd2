/*
 * Reads and writes query definitions through a Context. Each SQL statement takes positional
 * parameters @0, @1 and so on, and each reader is read from Context.Reader and closed before the
 * next command runs on the same context. SearchById loads the header row, then the aliases, then
 * the personnel-type selection. SearchQueryByAlias gathers ids first and then calls SearchById for
 * each one. Insert and Update share Write. Delete removes dependent rows before the querydefine
 * row.
 */
using System;
using System.Collections;
using System.Data;

using Salary.Common.Context;
using Salary.Common.Etype;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 查询定义的存取: 表 querydefine (一个查询一行), queryalias (查询的别名), QueryEtype (人员类型选择).
	/// </summary>
	public class QueryDataAccess
	{
		/// <summary>
		/// 按编号读入查询 (含别名和人员类型选择); 没有时为 null.
		/// </summary>
		public static Query SearchById(Guid id, Context context)
		{
			// query_id is stored as a string, so the Guid is passed in its default hyphenated text
			// form.
			context.ExecuteReader("select query_id,query_name,time_mode,local_define,query_manager,bgn_date,end_date from querydefine where query_id=@0", id.ToString());
			IDataReader idr = context.Reader;
			if (!idr.Read())
			{
				// The reader is closed before returning so the context is free for the next
				// command.
				idr.Close();
				return null;
			}
			Query query = new Query();
			query.ID = new Guid(idr.GetString(0));
			if (!idr.IsDBNull(1))
				query.Name = idr.GetString(1);
			// time_mode and local_define are read without null checks, so a NULL in either column
			// throws.
			query.TimeMode = (Query.TimeModeEnum)idr.GetInt32(2);
			query.LocalDefine = idr.GetBoolean(3);
			// A missing manager becomes "" rather than null.
			query.Manager = idr.IsDBNull(4) ? "" : idr.GetString(4);
			if (!idr.IsDBNull(5))
				query.bgn_date = idr.GetDateTime(5);
			if (!idr.IsDBNull(6))
				query.end_date = idr.GetDateTime(6);
			idr.Close();

			ArrayList alias = new ArrayList();
			context.ExecuteReader("select query_alias from queryalias where query_id=@0 order by query_alias", id.ToString());
			while (context.Reader.Read())
				alias.Add(context.Reader.GetString(0));
			context.Reader.Close();
			// The aliases keep the ascending order from the SQL.
			query.QueryAlias = (string[])alias.ToArray(typeof(string));

			// The new object is not kept, so only what its constructor does with query and context
			// matters.
			new EtypeSelection(query, context);
			return query;
		}

		/// <summary>
		/// 有这个别名的查询.
		/// </summary>
		public static QueryList SearchQueryByAlias(string alias, Context context)
		{
			// All ids are read and the reader is closed before the loop, because SearchById runs
			// its own readers on the same context.
			ArrayList ids = new ArrayList();
			context.ExecuteReader("select query_id from queryalias where query_alias=@0", alias);
			while (context.Reader.Read())
				ids.Add(new Guid(context.Reader.GetString(0)));
			context.Reader.Close();

			QueryList list = new QueryList();
			foreach (Guid id in ids)
			{
				Query q = SearchById(id, context);
				// An alias whose querydefine row no longer exists yields null and is skipped.
				if (q != null)
					list.Add(q);
			}
			return list;
		}

		public static void Insert(Query query, Context context)
		{
			Write("insert into querydefine(query_id,query_name,time_mode,local_define,query_manager,bgn_date,end_date) values(@0,@1,@2,@3,@4,@5,@6)", query, context);
		}

		public static void Update(Query query, Context context)
		{
			// Update passes the same seven arguments as Insert; @0 is the id and is used only in
			// the where clause.
			Write("update querydefine set query_name=@1,time_mode=@2,local_define=@3,query_manager=@4,bgn_date=@5,end_date=@6 where query_id=@0", query, context);
		}

		/// <summary>
		/// 以查询的各列值为 sql 的参数 @0 到 @6 执行, 再保存其人员类型选择.
		/// </summary>
		private static void Write(string sql, Query query, Context context)
		{
			// The argument order must match @0 to @6 in both the insert and the update statements.
			context.ExecuteNonQuery(sql, query.ID.ToString(), query.Name, (int)query.TimeMode, query.LocalDefine, query.Manager, query.bgn_date, query.end_date);
			query.ES.SaveToDB(query, context);
		}

		/// <summary>
		/// 删除查询及其版本, 项目, 人员类型选择和别名.
		/// </summary>
		public static void Delete(Query query, Context context)
		{
			string id = query.ID.ToString();
			// Dependent rows go first: items are deleted through their instances, then the
			// instances, then the query's own table, then the aliases, and querydefine last.
			context.ExecuteNonQuery("delete from queryitem where queryinstance_id in (select queryinstance_id from queryinstance where query_id=@0)", id);
			context.ExecuteNonQuery("delete from queryinstance where query_id=@0", id);
			// The table and key column come from the query object and are concatenated into the
			// SQL; only the id is a parameter.
			context.ExecuteNonQuery("delete from " + query.TableName + " where " + query.KeyFieldName + "=@0", id);
			context.ExecuteNonQuery("delete from queryalias where query_id=@0", id);
			context.ExecuteNonQuery("delete from querydefine where query_id=@0", id);
		}

		public static void ClearQueryAliasByQuery(Query query, Context context)
		{
			context.ExecuteNonQuery("delete from queryalias where query_id=@0", query.ID.ToString());
		}

		public static void SaveQueryAliasToDB(Query query, Context context)
		{
			// This only inserts, so replacing a query's aliases needs ClearQueryAliasByQuery
			// first; otherwise the old aliases stay alongside the new ones.
			foreach (string alias in query.QueryAlias)
				context.ExecuteNonQuery("insert into queryalias(query_id,query_alias) values(@0,@1)", query.ID.ToString(), alias);
		}
	}
}
