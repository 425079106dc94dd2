/*
 * Runs queries over seeded salary data and checks the rows and decoded values they return. The
 * static helpers are shared with other test classes: Admin logs in, Info builds RuntimeInfo from
 * request-style parameters, and Instance builds an unsaved version whose items map one-to-one to
 * result columns. A run goes either through QueryExecutor, which splits the time range into months
 * and picks a version for each, or through QueryExecutorInstance. QueryExecutorInstance runs one
 * version and can also return its SQL, a page of rows, or the fields the scope may not read.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.DataAccess;
using Salary.Login;
using Salary.Query;
using Salary.Query.DataAccess;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// Runs and decodes queries over the seed of db/03_query.sql (employees 101, 102 in 示例单位, 103 in 第二单位).
	/// </summary>
	public class QueryRunTests
	{
		/// <summary>
		/// Id of a query in the seed data, read by two tests through QueryDataAccess.SearchById.
		/// </summary>
		public static readonly Guid SavedQuery = new Guid("6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11");

		public QueryRunTests()
		{
			TestEnv.Init();
		}

		public static Context Admin()
		{
			// Each call logs in again and returns a new context.
			return new LogonContext(LoginManager.login("admin", "admin"), false);
		}

		/// <summary>Runtime parameters as a request gives them; scope 31 reads every type and all data fields but eua00.</summary>
		public static RuntimeInfo Info(Context context, string from, string to, string extra)
		{
			NameValueCollection nvc = new NameValueCollection();
			nvc["fromdate"] = from;
			nvc["todate"] = to;
			nvc["scope"] = "31";
			// extra is an "&"-separated list of key=value pairs; for example, "department=3" sets
			// nvc["department"] to "3". Every pair needs an "=" or the [1] index throws. Only the
			// text between the first and the second "=" is kept. A later key overwrites fromdate,
			// todate or scope.
			if (extra != null)
				foreach (string pair in extra.Split('&'))
					nvc[pair.Split('=')[0]] = pair.Split('=')[1];
			return new RuntimeInfo(nvc, context);
		}

		/// <summary>An unsaved version valid from 2000 on, one item per expression (title = expression).</summary>
		public static QueryInstance Instance(Query.Query query, params string[] expressions)
		{
			QueryInstance qi = new QueryInstance();
			qi.QueryID = query.ID;
			qi.Query = query;
			qi.Owner = "admin";
			// Begin and implement dates share one value, as do end and disable dates, so the
			// version is valid across every month the tests use.
			qi.Bgn_Date = qi.Implement_Date = new DateTime(2000, 1, 1);
			qi.End_Date = qi.Disable_Date = TimeController.MaxDate();
			foreach (string exp in expressions)
			{
				QueryItem item = new QueryItem();
				item.Expression = new Expression(exp);
				item.Title = exp;
				// Items keep their argument order, so expression n becomes column n of DataMatrix.
				// Tests rely on this when they read Rows[i][2].
				qi.Items.AddItem(item);
			}
			return qi;
		}

		private static DataTable Run(QueryInstance qi, RuntimeInfo info, Context context)
		{
			// When the executor gives no result, Run returns null instead of a table. This happens
			// when nothing matches or when a field cannot be read.
			QueryResult qr = new QueryExecutorInstance(qi, info, "t", qi.Query.ES).ExecuteSingle(context);
			return qr == null ? null : qr.DataMatrix;
		}

		[Fact]
		public void SavedQueryGivesOneResultPerMonthWithTheVersionValidThen()
		{
			Context context = Admin();
			Query.Query query = QueryDataAccess.SearchById(SavedQuery, context);
			// The range 202312 to 202401 gives two results, one per month. Employee 101 has eua01
			// 400 in the first month and 500 in the second.
			QueryResultCollection results = new QueryExecutor(query, context, Info(context, "202312", "202401", null), TimeScope.TimeUnit.Month).Execute(context);
			Assert.Equal(2, results.Count);
			DataTable dec = results[0].DataMatrix, jan = results[1].DataMatrix;
			Assert.Equal(3, jan.Rows.Count);
			Assert.Equal(101, jan.Rows[0]["emp_id"]);
			Assert.Equal(400m, dec.Rows[0]["eua01"]);
			Assert.Equal(500m, jan.Rows[0]["eua01"]);

			// Each month runs the query version valid at its end; a month without one gives no result.
			Query.Query versioned = new Query.Query();
			// Neither version is saved. old covers only 202312 and now starts at 202401. Only old
			// gets a fresh id, which keeps the two apart in the list.
			QueryInstance old = Instance(versioned, "emp_id"), now = Instance(versioned, "emp_id", "emp_name");
			old.End_Date = new DateTime(2023, 12, 31);
			now.Bgn_Date = new DateTime(2024, 1, 1);
			old.Bgn_Date = new DateTime(2023, 12, 1);
			old.ID = Guid.NewGuid();
			versioned.QueryInstances = new QueryInstanceList();
			versioned.QueryInstances.Add(now);
			versioned.QueryInstances.Add(old);
			// the list keeps one instance per id
			versioned.QueryInstances.Add(now);
			Assert.Equal(2, versioned.QueryInstances.Count);
			// 202311 has no valid version, so the three months give two results: 202312 with old's
			// one item and 202401 with now's two.
			results = new QueryExecutor(versioned, context, Info(context, "202311", "202401", null), TimeScope.TimeUnit.Month).Execute(context);
			Assert.Equal(2, results.Count);
			Assert.Single(results[0].Items);
			Assert.Equal(2, results[1].Items.Length);
			// Removing now leaves old as the only version.
			versioned.QueryInstances.Remove(now);
			Assert.Same(old, Assert.Single(versioned.QueryInstances.ToArray()));
		}

		[Fact]
		public void RunFiltersByDepartmentEtypesAndScopeAndPagesRows()
		{
			Context context = Admin();
			Query.Query query = new Query.Query();
			query.ES = new EtypeSelection("1");
			QueryInstance qi = Instance(query, "emp_id", "emp_name");
			qi.Order = "emp_id";
			// With etype selection "1", 202401 gives two rows, employees 101 and 102.
			Assert.Equal(2, Run(qi, Info(context, "202401", null, null), context).Rows.Count);
			qi = Instance(query, "emp_id", "emp_name");
			// With page arguments 1 and 1, ExecuteSingle returns a single row, here employee 102.
			DataTable page = new QueryExecutorInstance(qi, Info(context, "202401", null, null), "t", query.ES).ExecuteSingle(context, 1, 1).DataMatrix;
			Assert.Equal(1, page.Rows.Count);
			Assert.Equal(102, page.Rows[0]["emp_id"]);

			query.ES = new EtypeSelection("*0");
			// department=3 narrows the rows to employee 103, whom selection "1" left out; that is
			// why the selection becomes "*0" here.
			DataTable dept3 = Run(Instance(query, "emp_id"), Info(context, "202401", null, "department=3"), context);
			Assert.Equal(103, Assert.Single(dept3.Select())["emp_id"]);
			// An employee filter that matches no one makes the run return null, not an empty
			// table.
			Assert.Null(Run(Instance(query, "emp_id"), Info(context, "202401", null, "employee=999"), context));

			// Scope 1 limits a department logon to its own department (dept_id=$1 from LimitedDeptID).
			Logon dept = new Logon("deptuser", "单位用户");
			dept.ExtProps["LimitedDeptID"] = "3";
			Context deptContext = new LogonContext(dept, false);
			// Only fromdate is given, yet the result holds just employee 103 of department 3.
			NameValueCollection nvc = new NameValueCollection();
			nvc["fromdate"] = "202401";
			DataTable own = Run(Instance(query, "emp_id"), new RuntimeInfo(nvc, deptContext), deptContext);
			Assert.Equal(103, Assert.Single(own.Select())["emp_id"]);
		}

		[Fact]
		public void GroupHavingOrderAndExtensionTableBuildTheSql()
		{
			Context context = Admin();
			Query.Query query = new Query.Query();
			// No Group is set, yet one row comes back per dept_id. Having keeps departments whose
			// sum is over 500: only department 1, with 1100 (500 + 600).
			QueryInstance qi = Instance(query, "dept_id", "sum(eua01)");
			qi.Having = new Expression("sum(eua01)>500");
			qi.Order = "dept_id";
			DataTable sums = Run(qi, Info(context, "202401", null, null), context);
			Assert.Equal(1, Assert.Single(sums.Select())["dept_id"]);
			Assert.Equal(1100m, sums.Rows[0][1]);

			// The director picks which extension rows join. "last" and "first" give two rows in
			// all and "all" gives three. For employee 101, "first" yields 2022 and "last" 2023;
			// with "all", the second row in year order is 2023.
			foreach (string director in new string[] { "last", "first", "all" })
			{
				qi = Instance(query, "emp_id", "ext.kh_year", "ext.kh_code");
				qi.ExtTable = "kh";
				qi.ExtTableDirector = director;
				qi.Order = "emp_id, ext.kh_year";
				RuntimeInfo info = Info(context, "202401", null, null);
				// GetSql returns the SQL text, which must join the extension table to employeefix
				// on emp_id.
				string sql = new QueryExecutorInstance(qi, info, "t", query.ES).GetSql(context);
				Assert.Contains("ext.emp_id = employeefix.emp_id", sql);
				DataTable rows = Run(qi, info, context);
				Assert.Equal(director == "all" ? 3 : 2, rows.Rows.Count);
				Assert.Equal(director == "first" ? "2022" : "2023", rows.Select("emp_id=101")[director == "all" ? 1 : 0]["kh_year"]);
			}
		}

		[Fact]
		public void FieldsTheScopeMayNotReadStopTheRunAndAreListed()
		{
			Context context = Admin();
			Query.Query query = new Query.Query();
			// ExecuteSingle returns null instead of throwing. PurviewLack then holds one message
			// that names the field's title, its code and the missing read right.
			QueryExecutorInstance exe = new QueryExecutorInstance(Instance(query, "emp_id", "eua00", "eua01"), Info(context, "202401", null, null), "t", query.ES);
			Assert.Null(exe.ExecuteSingle(context));
			string lack = Assert.Single(exe.PurviewLack);
			Assert.Contains("职务工资（eua00）", lack);
			Assert.Contains("读取", lack);
		}

		[Fact]
		public void ResultsDecodeEnumsDepartmentsSectionsProxiesAndEtypeFields()
		{
			Context context = Admin();
			RuntimeInfo info = Info(context, "202401", null, null);
			QueryResult saved = new QueryExecutor(QueryDataAccess.SearchById(SavedQuery, context), context, info, TimeScope.TimeUnit.Month).Execute(context)[0];
			// rows: 101 科员/一档/一级 (在职), 102 科长/一档/二级, 103 科员/一档/退一级 (离退休)
			Assert.Equal("科员", saved.GetPublicTranslate(0, 6, info, context));
			// Column 7 combines two codes into one text, so 科员 and 一档 give 科员一档. Row 2, the 离退休
			// employee, gives 退一级 in column 8. Column 5 decodes to an empty string for row 0.
			Assert.Equal("科员一档", saved.GetPublicTranslate(0, 7, info, context));
			Assert.Equal("科长一档", saved.GetPublicTranslate(1, 7, info, context));
			Assert.Equal("一级", saved.GetPublicTranslate(0, 8, info, context));
			Assert.Equal("退一级", saved.GetPublicTranslate(2, 8, info, context));
			Assert.Equal("", saved.GetPublicTranslate(0, 5, info, context));

			Query.Query query = new Query.Query();
			QueryInstance qi = Instance(query, "emp_id", "dept_id", "sec_id", "super_dept_id");
			// EnumID -1 decodes the column as a department. EnumID -2 decodes it as a section,
			// looked up with the row's value of the field named by EnumField.
			qi.Items[1].EnumID = -1;
			qi.Items[2].EnumID = -2;
			qi.Items[2].EnumField = "dept_id";
			qi.Order = "emp_id";
			QueryResult qr = new QueryExecutorInstance(qi, info, "t", query.ES).ExecuteSingle(context);
			Assert.Equal("示例单位", qr.GetPublicTranslate(0, 1, info, context));
			Assert.Equal("办公室", qr.GetPublicTranslate(0, 2, info, context));
			Assert.Equal("财务科", qr.GetPublicTranslate(1, 2, info, context));
			Assert.Equal("第二单位", qr.GetPublicTranslate(2, 1, info, context));
			Assert.Equal("综合科", qr.GetPublicTranslate(2, 2, info, context));
			// super_dept_id has no EnumID set, yet it decodes to a department name for row 2 and
			// to a single space for row 0.
			Assert.Equal("示例单位", qr.GetPublicTranslate(2, 3, info, context));
			Assert.Equal(" ", qr.GetPublicTranslate(0, 3, info, context));
		}

		[Fact]
		public void QueryImportedFromXmlKeepsItsVersionsAndRuns()
		{
			Context context = Admin();
			XmlDocument doc = new XmlDocument();
			// &gt; in the XML is ">", so the version's Where is eua01>=500.
			doc.LoadXml(@"<QueryXmlDefine><Query><QueryID>0b5c7d9e-2f41-4a63-8c85-a7e9c1b3d5f7</QueryID><QueryName>导入查询</QueryName>
<TimeMode>1</TimeMode><QueryManager>mgr</QueryManager>
<QueryEtype><EtypeID>1</EtypeID><Style></Style></QueryEtype>
<QueryInstance><QueryInstanceID>1d3f5b7a-9c2e-4b6d-8f1a-3c5e7a9b1d20</QueryInstanceID><Where>eua01&gt;=500</Where><Order>emp_id</Order>
<BgnDate>2000-01-01</BgnDate><EndDate>9999-12-31</EndDate><ImplementDate>2000-01-01</ImplementDate><DisableDate>9999-12-31</DisableDate>
<QueryItem><Expression>emp_id</Expression><Title>人员ID</Title><Length>8</Length></QueryItem>
<QueryItem><Expression>euc01</Expression><Title>职务</Title><Length>x</Length></QueryItem>
<QueryItem><Expression>sum(eua01) as total</Expression><Title>合计</Title><Length>8</Length></QueryItem>
</QueryInstance></Query></QueryXmlDefine>");
			Query.Query query = new Query.Query();
			// GetQuery fills the given Query from the QueryXmlDefine element.
			XmlQueryDataAccess.GetQuery(query, doc.DocumentElement, context);
			Assert.Equal("导入查询", query.Name);
			// TimeMode 1 reads back as MultiMonth, and the imported query is not locally defined.
			Assert.Equal(Query.Query.TimeModeEnum.MultiMonth, query.TimeMode);
			Assert.False(query.LocalDefine);
			Assert.Equal("1", query.ES.AllEtypes.ToString());
			QueryInstance qi = Assert.Single(query.QueryInstances.ToArray());
			// Without extension-table elements, the director defaults to "last". The non-numeric
			// Length "x" becomes 0, and euc01 gets its dictionary enum.
			Assert.Equal("last", qi.ExtTableDirector);
			Assert.Equal(8, qi.Items[0].Length);
			Assert.Equal(0, qi.Items[1].Length);
			Assert.Equal("科长", qi.Items[1].Enum.GetByKey("02"));

			QueryResultCollection results = new QueryExecutor(query, context, Info(context, "202401", null, null), TimeScope.TimeUnit.Month).Execute(context);
			Assert.Single(results);
			DataTable rows = results[0].DataMatrix;
			// Where keeps employees 101 (500) and 102 (600), ordered by emp_id. Column 2 is the
			// aggregate, which is 600 for 102.
			Assert.Equal(new object[] { 101, 102 }, new object[] { rows.Rows[0][0], rows.Rows[1][0] });
			Assert.Equal(600m, rows.Rows[1][2]);
		}
	}
}
