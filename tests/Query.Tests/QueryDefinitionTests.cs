/*
 * Tests how saved queries are persisted: creating, renaming and deleting a query, limiting aliases
 * per employee type, and saving query versions with their items, grouping and extension-table
 * settings. Each test changes a query through Save, SaveAlias or
 * QueryInstance.SaveAsNew/SaveAsOld. It then reads the stored state back with
 * QueryDataAccess.SearchById or Raw, so the assertions check the database and not the object in
 * memory. The last two tests delete their queries in a finally block through Remove.
 */
using System;
using System.Data;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Query;
using Salary.Query.DataAccess;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// Saved query definitions and their versions; every test makes and removes its own queries.
	/// </summary>
	public class QueryDefinitionTests
	{
		public QueryDefinitionTests()
		{
			// xUnit builds a new instance for every test, so the environment is initialised before
			// each one.
			TestEnv.Init();
		}

		/// <summary>
		/// Save assigns the ID, so the returned query can be looked up by id at once. etypes is an
		/// etype selection string such as "1,2" or "*0".
		/// </summary>
		private static Query.Query NewQuery(Context context, string name, string etypes)
		{
			Query.Query query = new Query.Query();
			query.Name = name;
			query.ES = new EtypeSelection(etypes);
			query.Save(context);
			return query;
		}

		[Fact]
		public void QueryIsInsertedUpdatedAndDeletedOnlyWhenLocalAndNotProtectedByOthers()
		{
			Context context = QueryRunTests.Admin();
			Query.Query query = NewQuery(context, "测试查询", "1,2");
			Assert.NotEqual(Guid.Empty, query.ID);
			query.Name = "测试查询2";
			query.TimeMode = Query.Query.TimeModeEnum.FixTimeScope;
			query.Save(context);
			// Reading back by id shows that the update reached storage: the name, the time mode
			// and the etype list all survive the round trip.
			Query.Query read = QueryDataAccess.SearchById(query.ID, context);
			Assert.Equal("测试查询2", read.Name);
			Assert.Equal(Query.Query.TimeModeEnum.FixTimeScope, read.TimeMode);
			Assert.Equal("1,2", read.ES.AllEtypes.ToString());

			// None of the four calls below may take effect. First the manager is another user,
			// then the query is marked as not locally defined. The unchanged name at the end shows
			// that both saves were refused, and the record is still found, so both deletes were
			// refused too.
			read.Manager = "other";
			read.Name = "别人的";
			read.Save(context);
			read.Delete(context);
			read.LocalDefine = false;
			read.Manager = "";
			read.Save(context);
			read.Delete(context);
			Assert.Equal("测试查询2", QueryDataAccess.SearchById(query.ID, context).Name);

			// A query that is not locally defined is not inserted, so Save leaves its ID empty.
			Query.Query foreign = new Query.Query();
			foreign.LocalDefine = false;
			foreign.Save(context);
			Assert.Equal(Guid.Empty, foreign.ID);

			// A fresh Query starts unprotected (no manager), so it is deleted at once.
			query.Delete(context);
			Assert.Null(QueryDataAccess.SearchById(query.ID, context));
		}

		[Fact]
		public void AliasSharedWithAnotherQueryOfTheSameEtypeIsRefused()
		{
			Context context = QueryRunTests.Admin();
			// The random suffix keeps the alias unique, so records left over from another run
			// cannot match it.
			string alias = "别名" + Guid.NewGuid().ToString("N").Substring(0, 8);
			Query.Query first = NewQuery(context, "在职", "1");
			Query.Query retired = NewQuery(context, "离退休", "2");
			Query.Query second = NewQuery(context, "在职二", "1");
			try
			{
				string error;
				Assert.True(first.SaveAlias(new string[] { alias }, context, out error));
				// The same alias is accepted on a query of another etype. The alias search below
				// finds two queries, so the space-padded alias counts as the same alias.
				Assert.True(retired.SaveAlias(new string[] { " " + alias }, context, out error));
				// The second etype-1 query is refused the alias that the first etype-1 query
				// already holds. The call returns false, but the other alias in the same array is
				// still stored, as the read-back shows.
				Assert.False(second.SaveAlias(new string[] { alias, "其他" + alias }, context, out error));
				Assert.Equal("'" + alias + "'添加失败：已有相同人员类型！", error);
				Assert.Equal(new string[] { "其他" + alias }, QueryDataAccess.SearchById(second.ID, context).QueryAlias);
				QueryList byAlias = QueryDataAccess.SearchQueryByAlias(alias, context);
				Assert.Equal(2, byAlias.Count);
				// Remove drops an entry from the returned list, leaving one.
				byAlias.Remove(byAlias[0]);
				Assert.Single(byAlias);
				// An unsaved query has an empty ID and is refused with the not-found message.
				Assert.False(new Query.Query().SaveAlias(new string[] { alias }, context, out error));
				Assert.Equal("查询不存在！", error);
			}
			finally
			{
				Remove(first, context);
				Remove(retired, context);
				Remove(second, context);
			}
		}

		[Fact]
		public void VersionsAreSavedWithItemsInOrderAndTheirGroupReadBackAndDeletedByTheOwner()
		{
			Context context = QueryRunTests.Admin();
			Query.Query query = NewQuery(context, "版本", "*0");
			try
			{
				// Two plain fields and one aggregate, so columns 0, 1 and 2 of the result follow
				// this order.
				QueryInstance qi = QueryRunTests.Instance(query, "dept_id", "euc01", "sum(eua01) as 合计");
				Assert.True(qi.SaveAsNew(context));
				// Saving with an aggregate among the items fills Group with the other item
				// expressions, joined by " , ".
				Assert.Equal("dept_id , euc01", qi.Group.Exp);
				// an aggregate is no dictionary field: it is read back without an enum and the version runs
				QueryInstance sums = (QueryInstance)qi.Raw(context);
				Assert.Equal("dept_id , euc01", sums.Group.Exp);
				Assert.Null(sums.Items[2].Enum);
				DataTable rows = new QueryExecutorInstance(sums, QueryRunTests.Info(context, "202401", null, null), "t", query.ES).ExecuteSingle(context).DataMatrix;
				Assert.Equal(600m, rows.Select("dept_id=1 and euc01='02'")[0][2]);
				// Without the aggregate, SaveAsOld rewrites the same version and Group becomes an
				// empty string.
				qi.Items.RemoveAt(2);
				Assert.True(qi.SaveAsOld(context));
				Assert.Equal("", qi.Group.Exp);

				// Raw reads the stored version back, so the asserts below check what was saved:
				// item order, the euc01 dictionary and the end date.
				QueryInstance raw = (QueryInstance)qi.Raw(context);
				Assert.Equal(new string[] { "dept_id", "euc01" }, new string[] { raw.Items[0].Expression.Exp, raw.Items[1].Expression.Exp });
				Assert.Equal("科长", raw.Items[1].Enum.GetByKey("02"));
				Assert.Equal(TimeController.MaxDate(), raw.End_Date);

				raw.ExtTable = "kh";
				// "TOP" comes back as "top" below, so the director is stored in lower case.
				raw.ExtTableDirector = "TOP";
				raw.ExtTableRowCount = 2;
				raw.ExtTableCondition = new Expression("kh_code='1'");
				Assert.True(raw.SaveAsOld(context));
				QueryInstance again = (QueryInstance)raw.Raw(context);
				Assert.Equal("kh", again.ExtTable);
				Assert.Equal("top", again.ExtTableDirector);
				Assert.Equal(2, again.ExtTableRowCount);
				Assert.Equal("kh_code='1'", again.ExtTableCondition.Exp);
				Assert.Equal(2, again.Items.Count);
				// The SaveAsOld calls so far only updated the one stored version, so the serial
				// list still has a single entry.
				Assert.Single(qi.GetSerial(context));
				// SaveAsNew stores a further version, and its read-back copy keeps every
				// extension-table setting.
				Assert.True(again.SaveAsNew(context));
				QueryInstance copy = (QueryInstance)again.Raw(context);
				Assert.Equal("top", copy.ExtTableDirector);
				Assert.Equal(2, copy.ExtTableRowCount);
				Assert.Equal("kh_code='1'", copy.ExtTableCondition.Exp);

				// A version owned by another user is not deleted. The owner's own version is, and
				// after that Raw finds nothing.
				again.Owner = "other";
				Assert.False(again.Delete(context));
				Assert.True(qi.Delete(context));
				Assert.Null(qi.Raw(context));
			}
			finally
			{
				Remove(query, context);
			}
		}

		/// <summary>
		/// Deletes the stored copy read by id. The query must still exist, because SearchById
		/// returns null for a missing one.
		/// </summary>
		private static void Remove(Query.Query query, Context context)
		{
			QueryDataAccess.SearchById(query.ID, context).Delete(context);
		}
	}
}
