/*
 * Checks two list sources: the base-information items offered for a data table category, and the
 * lists of deleted employees, departments and sections. Base items come from a per-user resource
 * file when one exists and from fixed fields otherwise. So the first test writes that file, reads
 * it, deletes it, and then reads a category that has no file.
 */
using System;
using System.Data;
using System.IO;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Query;
using Salary.SystemFramework;
using Xunit;

namespace Salary.Tests
{
	public class QueryListTests
	{
		public QueryListTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void BaseInfoItemsComeFromTheUsersFileElseTheFixedFields()
		{
			Context context = QueryRunTests.Admin();
			string file = ApplicationConfiguration.GetResourceFileName("admin", "BaseInfo_section.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// Each line holds an expression and a title, with an optional third field. A two-field
			// line leaves Title empty and puts its second field into Desc, and tl_id is appended
			// after the lines of the file.
			File.WriteAllText(file, "sec_name,部门名称,名称\ndept_id,单位,单位\nsec_id,部门,部门\nrem,说明\n");
			try
			{
				QueryItemList list = BaseInfoItemList.GetBaseItemList(DataTableCategoryEnum.sectiontable, context);
				Assert.Equal(new string[] { "sec_name", "dept_id", "sec_id", "rem", "tl_id" }, Exps(list));
				// EnumID -1 marks a department code. -2 marks a section code, looked up under the
				// department field named by EnumField.
				Assert.Equal(-1, list[1].EnumID);
				Assert.Equal(-2, list[2].EnumID);
				Assert.Equal("dept_id", list[2].EnumField);
				Assert.Equal("", list[3].Title);
				Assert.Equal("说明", list[3].Desc);
				Assert.Equal("", list[4].Title);
			}
			finally
			{
				// Deleting the file in finally keeps later calls and other tests on the fixed
				// fields.
				File.Delete(file);
			}
			QueryItemList fixedOnly = BaseInfoItemList.GetBaseItemList(DataTableCategoryEnum.departmenttable, context);
			Assert.Equal(new string[] { "dept_id", "rem" }, Exps(fixedOnly));
			Assert.Equal("单位", fixedOnly[0].Title);
		}

		private static string[] Exps(QueryItemList list)
		{
			string[] exps = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				exps[i] = list[i].Expression.Exp;
			return exps;
		}

		[Fact]
		public void DeletedEmployeesDepartmentsAndSectionsAreListedWithTheirLastMonth()
		{
			Context context = QueryRunTests.Admin();
			// Each list joins the deleted record with its department, section and etype names. The
			// seed holds exactly one deleted employee, one deleted department and one deleted
			// section.
			DataTable employees = new QueryDataobjDel("employee").GetList(context).DataMatrix;
			DataRow emp = Assert.Single(employees.Select());
			Assert.Equal(104, emp["emp_id"]);
			Assert.Equal("赵六", emp["emp_name"]);
			Assert.Equal("示例单位", emp["dept_name"]);
			Assert.Equal("办公室", emp["sec_name"]);
			Assert.Equal("在职", emp["etype_name"]);

			QueryResult departments = new QueryDataobjDel("department").GetList(context);
			Assert.Equal("删除月份", departments.Items[0].Title);
			Assert.Equal("撤销单位", Assert.Single(departments.DataMatrix.Select())["dept_name"]);
			DataRow sec = Assert.Single(new QueryDataobjDel("section").GetList(context).DataMatrix.Select());
			Assert.Equal("撤销科", sec["sec_name"]);
			Assert.Equal(3, sec["sec_id"]);
		}
	}
}
