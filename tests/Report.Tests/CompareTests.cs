/*
 * Runs DataComparer on a seeded comparison definition and checks its result tables, the kinds of
 * change chosen, the condition and the read check. It then gets data from the two text output
 * providers. Compare builds RuntimeInfo from request-style arguments, runs the comparison between
 * two fixed months and returns the comparer. Its CompareResults holds one QueryResult per table.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Login;
using Salary.Query;
using Salary.Query.DataAccess;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// DataComparer and the text outputs over the seed of db/04_report.sql:
	/// from May to June 2010, 201's 级别工资 goes from 300 to 350, 202 leaves and 203 comes.
	/// </summary>
	[Collection("Report")]
	public class CompareTests
	{
		/// <summary>
		/// Ids of seeded records: the comparison definition and two text outputs, one for a query
		/// and one for a comparison.
		/// </summary>
		public static readonly Guid SeedCompare = new Guid("c3b2a190-8f7e-4d6c-b5a4-9382716f5e4d");
		public static readonly Guid QueryText = new Guid("b4c3d2e1-0f9a-4b8c-9d7e-6f5a4b3c2d11");
		public static readonly Guid CompareText = new Guid("b4c3d2e1-0f9a-4b8c-9d7e-6f5a4b3c2d12");

		private static readonly Context context = new LogonContext(LoginManager.login("admin", "admin"), false);

		public CompareTests()
		{
			TestEnv.Init();
		}

		private DataComparer Compare(DataCompareDefine define, NameValueCollection args)
		{
			RuntimeInfo info = new RuntimeInfo(args, context);
			// The two compared months are fixed, so args only add the runtime month, department
			// and scope. Every caller passes 200001, whose last day is the expected ToDate.
			DataComparer dc = new DataComparer(define, new DateTime(2010, 6, 1), new DateTime(2010, 5, 1), TimeController.CurrentDate(context), info);
			dc.Compare(context);
			// 比较之后运行参数的时间不变
			Assert.Equal(new DateTime(2000, 1, 31), info.Time.ToDate);
			return dc;
		}

		private static int[] Ids(DataTable table)
		{
			// Sorts by emp_id through DataTable.Select, so the row order of the result does not
			// matter.
			return Array.ConvertAll(table.Select("", "emp_id"), r => (int)r["emp_id"]);
		}

		[Fact]
		public void ChangedNewAndRemovedRowsAreFound()
		{
			DataCompareDefine d = DataCompareDefineDataAccess.SearcherById(SeedCompare, context);
			QueryResultCollection r = Compare(d, ReportDataTests.Args("200001", "200001", null)).CompareResults;
			// Three tables: all changes, then one holding 201 and 202, then one holding 201 and
			// 203.
			Assert.Equal(3, r.Count);
			DataTable all = r[0].DataMatrix;
			Assert.Equal(new[] { 201, 202, 203 }, Ids(all));
			DataRow changed = all.Select("emp_id=201")[0];
			// Row layout: emp_id, change type, current 职务工资 and 级别工资, then the previous values.
			// 201's 级别工资 goes from 300 to 350 while 职务工资 stays 1000.
			Assert.Equal(new object[] { 201, "变动", 1000m, 350m, 1000m, 300m }, changed.ItemArray);
			Assert.Equal("减少", all.Select("emp_id=202")[0]["变动类型"]);
			// A removed row has DBNull for the current value and the old 200 in the _上期 column.
			Assert.Equal(DBNull.Value, all.Select("emp_id=202")[0]["eua01"]);
			Assert.Equal(200m, all.Select("emp_id=202")[0]["eua01_上期"]);
			Assert.Equal("新增", all.Select("emp_id=203")[0]["变动类型"]);
			Assert.Equal("级别工资(上期)", r[0].Items[5].Title);
			Assert.Equal(new[] { 201, 202 }, Ids(r[1].DataMatrix));
			Assert.Equal(new[] { 201, 203 }, Ids(r[2].DataMatrix));
			Assert.Equal(250m, r[2].DataMatrix.Select("emp_id=203")[0]["eua01"]);
		}

		[Fact]
		public void OnlyTheChosenKindsAreGivenAndTheConditionApplies()
		{
			DataCompareDefine d = DataCompareDefineDataAccess.SearcherById(SeedCompare, context);
			// With only new rows chosen, just 203 remains.
			d.CompareDiff = false;
			d.CompareDel = false;
			Assert.Equal(new[] { 203 }, Ids(Compare(d, ReportDataTests.Args("200001", "200001", null)).CompareResults[0].DataMatrix));
			d = DataCompareDefineDataAccess.SearcherById(SeedCompare, context);
			// The condition sec_id=1 keeps 201 and 202.
			d.Exp = new Salary.Common.Expression.Expression("sec_id=1");
			Assert.Equal(new[] { 201, 202 }, Ids(Compare(d, ReportDataTests.Args("200001", "200001", null)).CompareResults[0].DataMatrix));
			// 运行参数的单位也是条件
			Assert.Empty(Compare(d, ReportDataTests.Args("200001", "200001", "department=3")).CompareResults[0].DataMatrix.Rows);
		}

		[Fact]
		public void FieldsTheScopeCannotReadAreRefused()
		{
			DataCompareDefine d = DataCompareDefineDataAccess.SearcherById(SeedCompare, context);
			NameValueCollection args = ReportDataTests.Args("200001", "200001", null);
			// Scope 31 cannot read eua00, so Compare throws with a message that names it.
			args["scope"] = "31";
			Exception e = Assert.Throws<Exception>(() => Compare(d, args));
			Assert.Contains("eua00", e.Message);
		}

		[Fact]
		public void TextOutputsGiveTheirData()
		{
			NameValueCollection args = ReportDataTests.Args("201006", "201006", "department=1");
			// GetProvider picks the provider class named by the text output.
			ITextDataProvider p = TextProviderManager.GetProvider(TextOutputDataAccess.SearchById(CompareText, context), context);
			Assert.IsType<DataCompareTextDataProvider>(p);
			p.GetRuntimeParameters(args);
			Assert.Equal(" 系统管理员 2010年6月 单位1", p.RuntimeParameters);
			DataSet ds = p.GetData(args);
			// The first table of GetData carries the runtime parameter string in 运行时参数, and the
			// Result table uses item titles as column names.
			Assert.Equal(p.RuntimeParameters, ds.Tables[0].Rows[0]["运行时参数"]);
			DataTable result = ds.Tables["Result"];
			Assert.Equal("人员ID", result.Columns[0].ColumnName);
			Assert.Equal("职务工资", result.Columns[2].ColumnName);
			Assert.Equal(3, result.Rows.Count);

			TextOutput text = TextOutputDataAccess.SearchById(QueryText, context);
			p = TextProviderManager.GetProvider(text, context);
			Assert.IsType<QueryTextDataProvider>(p);
			ds = p.GetData(args);
			// The query text output for department 1 returns employees 101, 102, 201 and 203.
			Assert.Equal(new[] { 101, 102, 201, 203 }, Array.ConvertAll(ds.Tables["Result"].Select("", "人员ID"), r => (int)r["人员ID"]));
			// An unknown DataProviderClass makes GetProvider throw.
			text.DataProviderClass = "nosuch";
			Assert.Throws<Exception>(() => TextProviderManager.GetProvider(text, context));
		}
	}
}
