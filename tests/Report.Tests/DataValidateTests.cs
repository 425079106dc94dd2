/*
 * Exercises validation schemes kept as XML resource files: a scheme is built in memory with
 * GetBlankValidate and GetItem, written by Save, read back by GetValidate and removed by Delete.
 * Items are looked up by their message text. Each item holds its own lists of extension tables and
 * counters, and setting an existing name again changes that entry in place. Tests that write files
 * add a Guid to the scheme name so that separate runs do not reuse a file.
 */
using System;
using System.IO;
using Salary.Common.Field;
using Salary.Query;
using Salary.SystemFramework;
using Xunit;

namespace Salary.Tests
{
	public class DataValidateTests
	{
		public DataValidateTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Gives the path where a scheme of this name is expected, so the tests can check that Save
		/// creates the file and Delete removes it.
		/// </summary>
		private static string SchemeFile(string name)
		{
			return ApplicationConfiguration.GetResourceFileName("数据验证/" + name + ".xml");
		}

		[Fact]
		public void SchemeIsBuiltSavedReadAndDeleted()
		{
			// The "N" format gives 32 hex digits with no hyphens, so the name is new and
			// GetValidate must return null before Save.
			string name = "测试方案" + Guid.NewGuid().ToString("N");
			Assert.Null(DataValidate.GetValidate(name));
			DataValidate dv = DataValidate.GetBlankValidate(name);
			// GetItem adds an item with this message when none exists; asking again for the same
			// message returns that item (see the quote test).
			DataValidateItem item = dv.GetItem("工资不能为负");
			item.condition = new Salary.Common.Expression.Expression("eua00<0");
			item.Target = DataTableCategoryEnum.Company;
			item.SetCounter("eua00", "emp_id");
			// The arguments are the table name, a join word, a where clause and a count condition;
			// only the name is checked after the round trip.
			item.SetExtTable("考核", "and", "年度='2005'", "count(*)>0");
			// A second item is added so that removing it later can be seen to leave the first one
			// alone.
			dv.GetItem("第二项");
			Assert.True(dv.Save());
			Assert.True(File.Exists(SchemeFile(name)));

			DataValidate read = DataValidate.GetValidate(name);
			// Both items are read back from the saved file, not from the in-memory scheme.
			Assert.Equal(2, read.ListItem().Length);
			DataValidateItem found = read.FindItem("工资不能为负");
			Assert.Equal("eua00<0", found.condition.Exp);
			Assert.Equal(DataTableCategoryEnum.Company, found.Target);
			Assert.Equal("*0", found.es.ToString());
			Assert.Equal("emp_id", found.conuters[0].main);
			ValidateExtTable ext = found.exttables[0];
			Assert.Equal("考核", ext.name);

			// 同名的扩展表和计数项就地修改, 不再增加
			found.SetExtTable("考核", "or", "", "");
			found.SetCounter("eua00", "dept_id");
			Assert.Single(found.exttables);
			Assert.Equal("dept_id", found.conuters[0].main);

			read.RemoveItem("第二项");
			Assert.Null(read.FindItem("第二项"));
			Assert.Single(read.ListItem());
			// Delete returns true only when it removed the file; the second Delete below finds
			// nothing and returns false.
			Assert.True(read.Delete());
			Assert.False(File.Exists(SchemeFile(name)));
			Assert.Null(DataValidate.GetValidate(name));
			Assert.False(read.Delete());
		}

		[Fact]
		public void SeedSchemeReadsWithDefaults()
		{
			// Reads a seed scheme shipped with the resources rather than one written by the test.
			DataValidateItem item = DataValidate.GetValidate("工资检查").FindItem("职务工资不能为负");
			Assert.Equal("eua00<0", item.condition.Exp);
			Assert.Equal(DataTableCategoryEnum.Person, item.Target);
			Assert.Equal("eua00", item.conuters[0].expression.Exp);
			// 没有的字段读为空
			Assert.Equal("", item.where.Exp);
			Assert.Equal("", item.maxCnt.Exp);
			Assert.Empty(item.exttables);
		}

		[Fact]
		public void NameWithPathCharactersGetsNoFile()
		{
			// A name containing '/' is refused: Save returns false and no file is written. A name
			// of only whitespace is refused in the same way below.
			DataValidate dv = DataValidate.GetBlankValidate("a/b");
			dv.GetItem("x");
			Assert.False(dv.Save());
			Assert.Null(DataValidate.GetValidate("a/b"));
			Assert.False(dv.Delete());
			Assert.False(DataValidate.GetBlankValidate(" ").Save());
		}

		[Fact]
		public void DeletingByNameOrIndexRemovesOnlyThisItemsRow()
		{
			DataValidate dv = DataValidate.GetBlankValidate("删除" + Guid.NewGuid().ToString("N"));
			DataValidateItem a = dv.GetItem("甲");
			DataValidateItem b = dv.GetItem("乙");
			a.SetExtTable("t1", "and", "", "");
			b.SetExtTable("t2", "and", "", "");
			b.SetExtTable("t3", "and", "", "");
			a.SetCounter("c1", "");
			b.SetCounter("c2", "");

			// Deleting by name only changes b's list; a's own list keeps "t1".
			b.DelExtTable("t2");
			Assert.Equal("t1", a.exttables[0].name);
			Assert.Equal("t3", b.exttables[0].name);
			// Deleting by index 0 removes the only remaining table of b.
			b.DelExtTable(0);
			Assert.Empty(b.exttables);
			Assert.Single(a.exttables);

			// DelCounter matches a counter by its expression; c2 is removed from b only.
			b.DelCounter(new Salary.Common.Expression.Expression("c2"));
			Assert.Single(a.conuters);
			Assert.Empty(b.conuters);
			a.DelCounter(0);
			Assert.Empty(a.conuters);
		}

		[Fact]
		public void MessagesWithQuotesAndDuplicatesAreHandled()
		{
			DataValidate dv = DataValidate.GetBlankValidate("引号" + Guid.NewGuid().ToString("N"));
			dv.GetItem("it's");
			// Lookup is an exact match on the message, so "its" does not find "it's".
			Assert.Null(dv.FindItem("its"));
			Assert.Equal("it's", dv.FindItem("it's").message);
			// 同一消息再取得到同一项
			dv.GetItem("it's");
			Assert.Single(dv.ListItem());
			// 消息重复的两项不能按消息找到或删除
			dv.GetItem("重复").message = "it's";
			Assert.Null(dv.FindItem("it's"));
			// The message now matches two items, so RemoveItem removes neither and both stay in
			// the list.
			dv.RemoveItem("it's");
			Assert.Equal(2, dv.ListItem().Length);
		}
	}
}
