/*
 * Stores, reads back and parses data comparison definitions. The first test takes one definition
 * through insert, read, update, both list calls and delete, checking which values survive and
 * which defaults appear. The second builds a definition from a CompareXmlDefine element and checks
 * how its flags, etypes and projects are read. Both tests share one static context, built from a
 * Logon object without logging in.
 */
using System;
using System.Xml;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Login;
using Salary.Query;
using Salary.Query.DataAccess;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// 数据比较定义: 数据库 (DataCompareDefineDataAccess) 和 XML (XmlCompareDataAccess).
	/// </summary>
	[Collection("Report")]
	public class CompareDefineTests
	{
		/// <summary>
		/// Being static, one context serves every test in the class; the first test checks at its
		/// end that its reader is closed.
		/// </summary>
		private static readonly Context context = new LogonContext(new Logon("admin", "管理员"), false);

		public CompareDefineTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void DefineIsSavedListedReadAndDeleted()
		{
			DataCompareDefine d = new DataCompareDefine();
			// The random suffix keeps the name unique across runs.
			d.Name = "比较" + Guid.NewGuid().ToString("N");
			d.Projects.Add(new DataField("eua00", ""));
			d.Projects.Add(new DataField("eun00", ""));
			d.comapreTarget = DataTableCategoryEnum.Dynamic;
			d.Exp = new Salary.Common.Expression.Expression("eua00>0");
			d.CompareDel = false;
			DataCompareDefineDataAccess.Insert(d, context);
			Assert.NotEqual(Guid.Empty, d.ID);

			DataCompareDefine read = DataCompareDefineDataAccess.SearcherById(d.ID, context);
			Assert.Equal(d.Name, read.Name);
			Assert.Equal(2, read.Projects.Count);
			Assert.Equal("eun00", read.Projects[1].FieldName);
			Assert.Equal(DataTableCategoryEnum.Dynamic, read.comapreTarget);
			Assert.Equal("eua00>0", read.Exp.Exp);
			// CompareDiff and ES were never set, yet they read back as true and "*0".
			Assert.True(read.CompareDiff);
			Assert.False(read.CompareDel);
			Assert.Equal("*0", read.ES.ToString());

			read.Name = d.Name + "改";
			read.CompareNew = false;
			DataCompareDefineDataAccess.Update(read, context);
			// DataCompareDefines returns an array, searched here by id. DataCompareDefines_all
			// must also carry the definition's two projects.
			DataCompareDefine listed = Array.Find(DataCompareDefineDataAccess.DataCompareDefines(context), x => x.ID == d.ID);
			Assert.Equal(d.Name + "改", listed.Name);
			Assert.False(listed.CompareNew);
			Assert.Contains(DataCompareDefineDataAccess.DataCompareDefines_all(context), x => x.ID == d.ID && x.Projects.Count == 2);

			DataCompareDefineDataAccess.Delete(d.ID, context);
			Assert.Null(DataCompareDefineDataAccess.SearcherById(d.ID, context));
			// After these data access calls, the shared context's reader is left closed.
			Assert.True(context.Reader.IsClosed);
		}

		[Fact]
		public void XmlDefineGivesProjectsOfAllInstancesAndOnlyOneTurnsFlagsOn()
		{
			XmlDocument doc = new XmlDocument();
			// Flag value 1 reads as true, while 2 and 0 read as false. Style "*" on the first
			// etype gives "*1,2". The projects of both CompareInstance elements are joined in
			// order, three in all, and each Title becomes FieldDesc.
			doc.LoadXml("<CompareXmlDefine><Compare><Name>工资比较</Name><TargetID>" + (int)DataTableCategoryEnum.Money + "</TargetID>"
				+ "<Expression>dept_id=1</Expression><CompareDel>1</CompareDel><CompareDiff>2</CompareDiff><CompareNew>0</CompareNew>"
				+ "<CompareEtype><EtypeID>1</EtypeID><Style>*</Style></CompareEtype><CompareEtype><EtypeID>2</EtypeID><Style></Style></CompareEtype>"
				+ "<CompareInstance><Project><Expression>eua00</Expression><Title>职务工资</Title></Project></CompareInstance>"
				+ "<CompareInstance><Project><Expression>eua01</Expression><Title>级别工资</Title></Project>"
				+ "<Project><Expression>eun01</Expression><Title>级别</Title></Project></CompareInstance></Compare></CompareXmlDefine>");
			DataCompareDefine d = new DataCompareDefine();
			XmlCompareDataAccess.GetCompareDefine(d, doc.DocumentElement, context);
			// Parsing does not assign an ID.
			Assert.Equal(Guid.Empty, d.ID);
			Assert.Equal("工资比较", d.Name);
			Assert.Equal(DataTableCategoryEnum.Money, d.comapreTarget);
			Assert.Equal("dept_id=1", d.Exp.Exp);
			Assert.True(d.CompareDel);
			Assert.False(d.CompareDiff);
			Assert.False(d.CompareNew);
			Assert.Equal("*1,2", d.ES.ToString());
			Assert.Equal(3, d.Projects.Count);
			Assert.Equal("eua01", d.Projects[1].FieldName);
			Assert.Equal("级别", d.Projects[2].FieldDesc);
		}
	}
}
