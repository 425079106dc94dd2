/*
 * Runs the report data providers on seeded data. A Report definition is loaded by id, and
 * ReportProviderManager picks a provider from its DataProviderClass. GetRuntimeParameters fills in
 * the labels for a period, and GetData returns a DataSet of named tables. Each request is a
 * NameValueCollection built by Args and wrapped in a RuntimeInfo, and every test shares one admin
 * context.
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
	/// Report data over the seed of db/04_report.sql (employees 201-203 in 2010; scope 32 reads every report field).
	/// </summary>
	[Collection("Report")]
	public class ReportDataTests
	{
		/// <summary>
		/// These four seeded report ids each select a different provider class (see the first
		/// test).
		/// </summary>
		public static readonly Guid DefaultReport = new Guid("a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a61");
		public static readonly Guid UnitReport = new Guid("a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a62");
		public static readonly Guid ZzspbReport = new Guid("a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a63");
		public static readonly Guid GrxxcjbReport = new Guid("a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a64");
		/// <summary>
		/// This query is listed twice in one report to check that each query's results are decoded
		/// in their own rows.
		/// </summary>
		private const string DutyQuery = "5e7a1c3b-2d4f-4a6b-8c9d-0e1f2a3b4c5d";

		/// <summary>
		/// The login runs when the class is first used, so a reachable seeded database is needed
		/// before any test starts.
		/// </summary>
		private static readonly Context context = new LogonContext(LoginManager.login("admin", "admin"), false);

		public ReportDataTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Extra holds "key=value" pairs joined by '&amp;'; for example,
		/// "department=1&amp;section=2" adds department "1" and section "2". Each pair needs an
		/// '='. Extra is applied last, so it can override fromdate, todate or scope.
		/// </summary>
		public static NameValueCollection Args(string from, string to, string extra)
		{
			NameValueCollection nvc = new NameValueCollection();
			nvc["fromdate"] = from;
			nvc["todate"] = to;
			nvc["scope"] = "32";
			if (extra != null)
				foreach (string pair in extra.Split('&'))
					nvc[pair.Split('=')[0]] = pair.Split('=')[1];
			return nvc;
		}

		private RuntimeInfo Info(string from, string to, string extra)
		{
			return new RuntimeInfo(Args(from, to, extra), context);
		}

		private IReportDataProvider Provider(Guid id)
		{
			// The definition is fetched again on each call, so a change a test makes to one
			// provider's ReportDefine does not reach the next provider.
			return ReportProviderManager.GetProvider(ReportDataAccess.SearchById(id, context), context);
		}

		/// <summary>
		/// Scans the key/value rows of the 系统参数 table and returns the value for key, or null when
		/// no row has that key.
		/// </summary>
		private static object Value(DataTable variables, string key)
		{
			foreach (DataRow row in variables.Rows)
				if ((string)row["key"] == key)
					return row["value"];
			return null;
		}

		[Fact]
		public void ProviderIsChosenByNameAndUnknownNamesAreRefused()
		{
			Report r = ReportDataAccess.SearchById(DefaultReport, context);
			Assert.IsType<QueryReportDataProvider>(ReportProviderManager.GetProvider(r, context));
			// An empty DataProviderClass falls back to the same default provider.
			r.DataProviderClass = "";
			Assert.IsType<QueryReportDataProvider>(ReportProviderManager.GetProvider(r, context));
			Assert.IsType<QueryUnitReportDataProvider>(Provider(UnitReport));
			Assert.IsType<ZZSPBReportDataProvider>(Provider(ZzspbReport));
			Assert.IsType<GRXXCJBReportDataProvider>(Provider(GrxxcjbReport));
			// The class name is matched directly, so "ZZSPB" picks the approval-table provider; an
			// unknown name throws.
			r.DataProviderClass = "ZZSPB";
			Assert.IsType<ZZSPBReportDataProvider>(ReportProviderManager.GetProvider(r, context));
			r.DataProviderClass = "nosuch";
			// Assert.Throws needs the exact type, so the provider manager must throw
			// System.Exception itself, not a subclass.
			Exception e = Assert.Throws<Exception>(() => ReportProviderManager.GetProvider(r, context));
			Assert.Equal("指定的报表的数据提供者不存在", e.Message);
		}

		[Fact]
		public void PeriodUnitSectionAndPersonAreLabelled()
		{
			IReportDataProvider p = Provider(DefaultReport);
			// The labels for 201001 to 201105 depend on the unit. For Season, January falls in
			// quarter 1 and May in quarter 2, giving "2010年1季度-2011年2季度". For HalfYear, both
			// months fall in the first half.
			string[] expected = { "2010-2011年度", "2010年上半年-2011年上半年", "2010年1季度-2011年2季度", "2010年1月-2011年5月" };
			TimeScope.TimeUnit[] units = { TimeScope.TimeUnit.Year, TimeScope.TimeUnit.HalfYear, TimeScope.TimeUnit.Season, TimeScope.TimeUnit.Month };
			for (int i = 0; i < units.Length; i++)
			{
				p.ReportDefine.TimeStyle = units[i];
				p.GetRuntimeParameters(Info("201001", "201105", null));
				Assert.Equal(expected[i], p.RuntimeParameters["数据时间"]);
				// 工资日期 is the same label with "1日" added.
				Assert.Equal(expected[i] + "1日", p.RuntimeParameters["工资日期"]);
			}
			// For a single month the label is "2010年6月". Department 1 is shown by its name, while
			// section and employee are passed through as given.
			p.GetRuntimeParameters(Info("201006", "201006", "department=1&section=2&employee=203"));
			Assert.Equal("2010年6月", p.RuntimeParameters["数据时间"]);
			Assert.Equal("示例单位", p.RuntimeParameters["单位"]);
			Assert.Equal("2", p.RuntimeParameters["部门"]);
			Assert.Equal("203", p.RuntimeParameters["个人"]);
			// With a comma list of departments, the raw list is stored under " 单位" (with a leading
			// space), and "单位" stays null.
			p.GetRuntimeParameters(Info("201006", "201006", "department=1,3"));
			Assert.Equal("1,3", p.RuntimeParameters[" 单位"]);
			Assert.Null(p.RuntimeParameters["单位"]);

			// 审批表、采集表和多查询报表各有自己的标签代码
			IReportDataProvider z = Provider(ZzspbReport);
			IReportDataProvider g = Provider(GrxxcjbReport);
			IReportDataProvider u = Provider(UnitReport);
			for (int i = 0; i < units.Length; i++)
			{
				z.ReportDefine.TimeStyle = units[i];
				g.ReportDefine.TimeStyle = units[i];
				u.ReportDefine.TimeStyle = units[i];
				z.GetRuntimeParameters(Info("201001", "201105", null));
				g.GetRuntimeParameters(Info("201001", "201105", null));
				u.GetRuntimeParameters(Info("201001", "201105", null));
				Assert.Equal(expected[i], z.RuntimeParameters["数据时间"]);
				Assert.Equal(expected[i], g.RuntimeParameters["数据时间"]);
				// The unit-report provider puts its label under 报表时间 instead of 数据时间.
				Assert.Equal(expected[i], u.RuntimeParameters["报表时间"]);
			}
		}

		[Fact]
		public void DefaultReportGivesVariablesAndResult()
		{
			DataSet ds = Provider(DefaultReport).GetData(Info("201006", "201006", "department=1"));
			// GetData returns a 系统参数 table of key/value rows and a Result table.
			DataTable variables = ds.Tables["系统参数"];
			Assert.Equal("系统管理员", Value(variables, "操作员"));
			Assert.Equal("示例单位", Value(variables, "站点名称"));
			Assert.Equal("2010年6月", Value(variables, "数据时间"));
			DataTable result = ds.Tables["Result"];
			// The rows are sorted by 人员ID before comparing, so the order GetData returns does not
			// matter.
			Assert.Equal(new[] { 101, 102, 201, 203 }, Array.ConvertAll(result.Select("", "人员ID"), r => (int)r["人员ID"]));
			Assert.Equal("测试丙", result.Select("人员ID=203")[0]["姓名"]);
			// 没有数据的月份整张报表为 null
			Assert.Null(Provider(DefaultReport).GetData(Info("199001", "199001", null)));
		}

		[Fact]
		public void UnitReportGivesOneColumnPerMonth()
		{
			// Over two months, Result has 人员ID plus one column per month, which makes three
			// columns; the second month's column is named 实发2.
			DataSet ds = Provider(UnitReport).GetData(Info("201005", "201006", null));
			DataTable result = ds.Tables["Result"];
			Assert.Equal(3, result.Columns.Count);
			Assert.Equal("实发2", result.Columns[2].ColumnName);
			DataRow[] rows = result.Select("", "人员ID");
			Assert.Equal(new object[] { 201, 1300m, 1350m }, rows[0].ItemArray);
			// 203 六月才来, 五月为 0
			Assert.Equal(new object[] { 203, 0m, 1050m }, rows[1].ItemArray);
			// The period label for the two months is stored in 系统参数 under 报表时间.
			Assert.Equal("2010年5月-6月", Value(ds.Tables["系统参数"], "报表时间"));

			// 一个月时结果原样返回
			Assert.Equal(2, Provider(UnitReport).GetData(Info("201006", "201006", null)).Tables["Result"].Columns.Count - 1);

			// 两个查询: 行键只算一次
			Report r = ReportDataAccess.SearchById(UnitReport, context);
			r.Parameters = "queryid=4f6e2a10-3c5b-4d7e-9a81-6b2c0d4e8f21,4f6e2a10-3c5b-4d7e-9a81-6b2c0d4e8f21";
			// With the same query listed twice, 203's row still has exactly three values, so the
			// key column is not repeated.
			rows = ReportProviderManager.GetProvider(r, context).GetData(Info("201005", "201006", null)).Tables["Result"].Select("", "人员ID");
			Assert.Equal(new object[] { 203, 0m, 1050m }, rows[1].ItemArray);
		}

		[Fact]
		public void EveryResultOfEveryQueryIsDecodedAndFormattedInItsOwnRows()
		{
			// 两个查询, 各有六月、七月两个结果和两个翻译项 (职务, 按职务代理的档次)
			Report r = ReportDataAccess.SearchById(DefaultReport, context);
			// The text output gets the same two queries, so the report provider and the text
			// provider run identical work.
			r.Parameters = "queryid=" + DutyQuery + "," + DutyQuery;
			TextOutput text = TextOutputDataAccess.SearchById(CompareTests.QueryText, context);
			text.Parameters = r.Parameters;
			// The report provider takes a RuntimeInfo, while the text provider's GetData takes the
			// raw NameValueCollection.
			DataTable report = ReportProviderManager.GetProvider(r, context).GetData(Info("201006", "201007", null)).Tables["Result"];
			DataTable texts = TextProviderManager.GetProvider(text, context).GetData(Args("201006", "201007", null)).Tables["Result"];
			foreach (DataTable t in new[] { report, texts })
			{
				Assert.Equal(6, t.Rows.Count);
				foreach (DataRow row in t.Rows)
				{
					// By these assertions, euc01 "01" decodes to 科员 and any other code to 科长, and
					// 档次 is 职务 followed by 一档 in every row of both tables.
					Assert.Equal((string)row["euc01"] == "01" ? "科员" : "科长", row["职务"]);
					Assert.Equal(row["职务"] + "一档", row["档次"]);
				}
			}
			// 文本里的月份为 yyyyMMdd, 实发按格式 "0" 取整, 七月没有实发
			Assert.Equal("20100701", texts.Rows[5]["月份"]);
			Assert.Equal("1350", texts.Rows[0]["实发"].ToString());
			Assert.Equal(DBNull.Value, texts.Rows[5]["实发"]);
		}

		[Fact]
		public void ZzspbGivesPayChangesAndPaddedAppraisals()
		{
			// For 201006, the approval-table provider returns 工资变动信息, 基本信息 and 考核情况.
			DataSet ds = Provider(ZzspbReport).GetData(Info("201006", "201006", null));
			DataTable changes = ds.Tables["工资变动信息"];
			// 201 加了级别工资, 203 是新来的; 走了的 202 不在变动之中
			Assert.Equal(new[] { 201, 203 }, Array.ConvertAll(changes.Select("", "人员ID"), r => (int)r["人员ID"]));
			Assert.Equal(350m, changes.Select("人员ID=201")[0]["级别工资"]);
			Assert.Equal("02", changes.Select("人员ID=203")[0]["职务"]);
			Assert.NotNull(ds.Tables["基本信息"]);
			DataTable kh = ds.Tables["考核情况"];
			// 每人 2001-2005 年都有一行
			Assert.Equal(5, kh.Select("人员ID=102 and 年度>='2001' and 年度<='2005'").Length);
			// Besides the padded years, the appraisal rows also include a year outside 2001 to
			// 2005 that has a real code.
			Assert.Equal("1", kh.Select("人员ID=102 and 年度='2023'")[0]["代码"]);
		}

		[Fact]
		public void GrxxcjbGivesAllGroupsOfOnePerson()
		{
			// employee=201 limits the data to one person; the id is also echoed in 系统参数 under 个人.
			DataSet ds = Provider(GrxxcjbReport).GetData(Info("201001", "201012", "employee=201"));
			Assert.Equal("201", Value(ds.Tables["系统参数"], "个人"));
			Assert.Equal("0111", ds.Tables["职务变动"].Rows[0]["职务名称"]);
			Assert.Equal(5, ds.Tables["职务变动"].Rows.Count);
			// 考核情况并入一年优升: 1993-2006 每年一行
			DataTable kh = ds.Tables["考核情况"];
			// The years 1993 to 2006 inclusive give 14 rows.
			Assert.Equal(14, kh.Rows.Count);
			Assert.Equal("是", kh.Select("年度='2004'")[0]["一年优升"]);
			Assert.Equal("1", kh.Select("年度='2004'")[0]["代码"]);
			Assert.Equal("2", kh.Select("年度='2005'")[0]["代码"]);
			// 一年优升 is merged into 考核情况 as a column and is not returned as a table of its own.
			Assert.Null(ds.Tables["一年优升"]);
			DataTable jl = ds.Tables["奖励情况"];
			Assert.Equal("J1", jl.Rows[0]["奖励代码_工改后"]);
			Assert.Equal("J2", jl.Rows[0]["奖励代码_工改前"]);
			DataTable sq = ds.Tables["山区工资情况"];
			// 时间段 joins two DateTime values with "至" using their current-culture ToString, so the
			// zh-CN culture set by TestEnv.Init decides the expected text.
			Assert.Equal(new DateTime(1990, 1, 1) + "至" + new DateTime(1994, 12, 31), sq.Rows[0]["时间段"]);
			Assert.NotNull(ds.Tables["离退休其他情况"]);
		}

		[Fact]
		public void GrxxcjbJoinsAwardsByPersonAndEmptyRanks()
		{
			// 101 只有工改后的奖励, 201 两种都有; 203 没有专业技术等级
			DataSet ds = Provider(GrxxcjbReport).GetData(Info("201001", "201012", null));
			DataTable jl = ds.Tables["奖励情况"];
			// 101 has no pre-reform award, but its row is kept with DBNull in that column.
			Assert.Equal(DBNull.Value, jl.Select("人员ID=101")[0]["奖励代码_工改前"]);
			Assert.Equal("J2", jl.Select("人员ID=201")[0]["奖励代码_工改前"]);
			Assert.Equal("021", ds.Tables["职务变动"].Select("人员ID=203")[0]["职务名称"]);
			// When limited to 101, that person's post-reform code is J3.
			jl = Provider(GrxxcjbReport).GetData(Info("201001", "201012", "employee=101")).Tables["奖励情况"];
			Assert.Equal("J3", jl.Rows[0]["奖励代码_工改后"]);
		}
	}
}
