/*
 * Checks that report and text-output definitions survive a round trip through Save and the
 * DataAccess searches. It also reads report and text definitions from configuration files. Two
 * logon contexts are used: one whose login name matches the Manager value and one that does not.
 * They show that a protected definition accepts changes only from its manager. Definitions with
 * LocalDefine false are not written and keep an empty Id.
 */
using System;
using System.IO;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Login;
using Salary.Query;
using Salary.Query.DataAccess;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// 报表定义和文本输出定义: 保存, 删除, 查找 (数据库和配置文件).
	/// </summary>
	[Collection("Report")]
	public class DefinitionTests
	{
		/// <summary>
		/// The login names matter: only owner's name is later stored as Manager.
		/// </summary>
		private static readonly Context owner = new LogonContext(new Logon("rpt_owner", "报表管理员"), false);
		private static readonly Context other = new LogonContext(new Logon("rpt_other", "其他人"), false);

		public DefinitionTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void ReportIsSavedSearchedAndDeletedByItsManagerOnly()
		{
			string name = "测试报表" + Guid.NewGuid().ToString("N");
			Report r = new Report();
			r.Name = name;
			r.ExcelFile = "x.xls";
			// An empty DataProviderClass is read back as "default" (see the assertion below).
			r.DataProviderClass = "";
			r.TimeStyle = TimeScope.TimeUnit.Season;
			r.Parameters = "queryid=" + Guid.NewGuid();
			r.Save(owner);
			// The first Save gives the definition a new Id; later saves use that Id.
			Assert.NotEqual(Guid.Empty, r.Id);
			// Manager is set after the first save, so the second Save updates the existing row.
			r.Manager = "rpt_owner";
			r.Save(owner);

			Report read = ReportDataAccess.SearchById(r.Id, other);
			Assert.Equal(name, read.Name);
			Assert.Equal("default", read.DataProviderClass);
			Assert.Equal(TimeScope.TimeUnit.Season, read.TimeStyle);
			// ModiProtected reads back true although the test never set it.
			Assert.True(read.ModiProtected);
			Assert.False(read.Stoped);

			// 受保护的定义只有管理员能改和删
			read.Name = name + "改";
			// Save and Delete by a context that is not the manager do nothing and raise no error,
			// so the name stays unchanged.
			read.Save(other);
			read.Delete(other);
			Assert.Equal(name, ReportDataAccess.SearchById(r.Id, other).Name);
			read.Stoped = true;
			// The manager's Save writes both the new name and Stoped.
			read.Save(owner);
			Assert.Equal(name + "改", ReportDataAccess.SearchById(r.Id, other).Name);

			Assert.Contains(ReportDataAccess.SearchByName(name, other), x => x.Id == r.Id);
			Assert.Contains(ReportDataAccess.SearchByReportNameAndTimeUnit(name, (int)TimeScope.TimeUnit.Season, other), x => x.Id == r.Id);
			Assert.Empty(ReportDataAccess.SearchByReportNameAndTimeUnit(name, (int)TimeScope.TimeUnit.Month, other));
			// The value 6 gives null, while Month, which simply has no match, gives an empty
			// array.
			Assert.Null(ReportDataAccess.SearchByReportNameAndTimeUnit(name, 6, other));
			// Stoped was saved as true, so the report is found only when searching with true.
			Assert.Single(ReportDataAccess.SearchByReportNameAndReportStoped(name, true, other));
			Assert.Empty(ReportDataAccess.SearchByReportNameAndReportStoped(name, false, other));

			// 取消保护后谁都能删
			read.ModiProtected = false;
			read.Delete(other);
			// After the delete, the report is gone from both SearchById and ReportList.
			Assert.Null(ReportDataAccess.SearchById(r.Id, other));
			Assert.DoesNotContain(ReportDataAccess.ReportList(other), x => x.Id == r.Id);
		}

		[Fact]
		public void DefinitionsNotLocalAreNeverWritten()
		{
			Report r = new Report();
			r.Name = "非本地" + Guid.NewGuid().ToString("N");
			// With LocalDefine false, Save writes nothing: Id stays Guid.Empty and no search finds
			// the name.
			r.LocalDefine = false;
			r.Save(owner);
			Assert.Equal(Guid.Empty, r.Id);
			Assert.Empty(ReportDataAccess.SearchByName(r.Name, owner));

			TextOutput t = new TextOutput();
			t.Name = r.Name;
			t.LocalDefine = false;
			t.Save(owner);
			Assert.Equal(Guid.Empty, t.Id);
		}

		[Fact]
		public void ReportConfigFilesListOnlyCompletePairs()
		{
			// Configuration reports have both an .xls and an .xml file, named after the report.
			Report seed = XmlReportDataAccess.SearchByName("工资汇总表");
			Assert.Equal("工资汇总表.xls", seed.ExcelFile);
			Assert.Equal("工资汇总表.xml", seed.FormatFile);
			Assert.Null(XmlReportDataAccess.SearchByName("没有的报表"));

			// The path is joined by plain concatenation below, so it relies on ReportConfigDir
			// ending with a separator. Backslashes become '/' so the path also works on a Unix
			// file system.
			string dir = XmlReportDataAccess.ReportConfigDir.Replace('\\', '/');
			string lone = "只有格式" + Guid.NewGuid().ToString("N");
			// Only the .xml file is written, with no .xls beside it, so this is not a complete
			// pair and both search and list must skip it.
			File.WriteAllText(dir + lone + ".xml", "<Report />");
			try
			{
				Assert.Null(XmlReportDataAccess.SearchByName(lone));
				Report[] list = XmlReportDataAccess.ReportList();
				Assert.Contains(list, x => x.Name == "工资汇总表");
				Assert.DoesNotContain(list, x => x.Name == lone);
			}
			finally
			{
				// The file is deleted in finally so that a failed assertion does not leave it for
				// later runs.
				File.Delete(dir + lone + ".xml");
			}
		}

		[Fact]
		public void TextOutputIsSavedFoundAndDeleted()
		{
			string name = "测试文本" + Guid.NewGuid().ToString("N");
			TextOutput t = new TextOutput();
			t.Name = name;
			t.FormatFile = "f.xml";
			t.DataProviderClass = "datacompare";
			t.Parameters = "compareid=" + Guid.NewGuid();
			t.Manager = "rpt_owner";
			// Saving as other writes nothing while the manager is rpt_owner, so Id stays empty
			// until the owner saves.
			t.Save(other);
			Assert.Equal(Guid.Empty, t.Id);
			t.Save(owner);
			Assert.NotEqual(Guid.Empty, t.Id);

			TextOutput read = TextOutputDataAccess.SearchById(t.Id, owner);
			Assert.Equal(name, read.Name);
			Assert.Equal("datacompare", read.DataProviderClass);
			Assert.Equal(t.Parameters, read.Parameters);
			Assert.Contains(TextOutputDataAccess.TextOutputList(owner), x => x.Id == t.Id);

			read.Name = name + "改";
			// For this text definition, Save and Delete by other do take effect.
			read.Save(other);
			Assert.Equal(name + "改", TextOutputDataAccess.SearchById(t.Id, owner).Name);
			read.Delete(other);
			Assert.Null(TextOutputDataAccess.SearchById(t.Id, owner));

			// A text definition found by name in the configuration files has no database row, so
			// its Id is Guid.Empty.
			TextOutput file = TextOutputDataAccess.SearchByName("工资变动文本");
			Assert.Equal("工资变动文本.xml", file.FormatFile);
			Assert.Equal(Guid.Empty, file.Id);
			Assert.Null(TextOutputDataAccess.SearchByName("没有的文本"));
		}
	}
}
