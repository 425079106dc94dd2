/*
 * Exports query results to an .xls workbook and checks them by reading the workbook back with
 * NPOI. Results builds two results with the same name over one six-column DataTable. Export opens
 * a SystemContext, sends the collection through AddTolExcel to a temporary file or to a memory
 * stream, and always closes the context in finally. The tests then read the rebuilt HSSFWorkbook
 * and check sheet names, the title row and its merge, header text, cell values and formats, blank
 * cells, column widths, the frozen pane and the footer. Nothing is shared between tests except the
 * environment set up by TestEnv.Init.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Query;
using Xunit;
using Expression = Salary.Common.Expression.Expression;

namespace Salary.Tests
{
	/// <summary>
	/// Query results exported to .xls (QueryResultCollection.AddTolExcel), read back with NPOI.
	/// 主管单位 codes are decoded from departmentfix (db/01_login.sql: 1 = 示例单位).
	/// </summary>
	public class ExportTests
	{
		public ExportTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Builds a QueryItem whose Expression is parsed from the given text, here a bare column
		/// name. Results gives one item an empty title, and the test expects that item to produce
		/// no column.
		/// </summary>
		private static QueryItem Item(string title, string exp)
		{
			QueryItem item = new QueryItem();
			item.Title = title;
			item.Expression = new Expression(exp);
			return item;
		}

		/// <summary>
		/// The first row fills every column. The second row has SuperDepartment 0 and DBNull salary
		/// and date, which the test expects to come out as blank cells. Its name, 李四长名字测试, has
		/// seven characters and sets the width of column 0. Both results carry the same name, so
		/// the second sheet gets a generated name. data.Copy() gives the second result its own
		/// table.
		/// </summary>
		private static QueryResultCollection Results()
		{
			DataTable data = new DataTable();
			data.Columns.Add("emp_name", typeof(string));
			data.Columns.Add("memo", typeof(string));
			data.Columns.Add(DataField.SuperDepartment.FieldName, typeof(int));
			data.Columns.Add("salary", typeof(decimal));
			data.Columns.Add("bgn_date", typeof(DateTime));
			data.Columns.Add("num", typeof(int));
			data.Rows.Add("张三", "x", 1, 1234.5m, new DateTime(2006, 5, 1), 3);
			data.Rows.Add("李四长名字测试", "y", 0, DBNull.Value, DBNull.Value, 12);
			QueryItem[] items = { Item("姓名", "emp_name"), Item("", "memo"), Item("主管单位", DataField.SuperDepartment.FieldName),
				Item("工资", "salary"), Item("入职日期", "bgn_date"), Item("人数", "num") };
			QueryResultCollection results = new QueryResultCollection();
			results.AddItem(new QueryResult("工资查询", items, data));
			results.AddItem(new QueryResult("工资查询", items, data.Copy()));
			return results;
		}

		/// <summary>
		/// With toFile false the workbook is written to a MemoryStream. Otherwise it goes to a temp
		/// file with a Guid in its name, which is read back and then deleted. Either way it returns
		/// a workbook parsed from the written bytes.
		/// </summary>
		private static HSSFWorkbook Export(QueryResultCollection results, bool toFile)
		{
			SystemContext context = new SystemContext(null);
			try
			{
				if (!toFile)
				{
					MemoryStream stream = new MemoryStream();
					results.AddTolExcel(stream, null, context);
					// Reading from a new stream over stream.ToArray() starts at position 0. This
					// way the read does not depend on where AddTolExcel left the position of the
					// stream it wrote.
					return new HSSFWorkbook(new MemoryStream(stream.ToArray()));
				}
				FileInfo file = new FileInfo(Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid() + ".xls"));
				results.AddTolExcel(file, null, context);
				using (FileStream fs = file.OpenRead())
				{
					HSSFWorkbook book = new HSSFWorkbook(fs);
					file.Delete();
					return book;
				}
			}
			finally
			{
				context.Close();
			}
		}

		[Fact]
		public void ResultsGoToFileAndStreamOneSheetEach()
		{
			HSSFWorkbook book = Export(Results(), true);
			Assert.Equal(2, book.NumberOfSheets);
			Assert.Equal("工资查询", book.GetSheetName(0));
			// The second result repeats the first name. The test expects the sheet to be named
			// Sheet_11 instead, with 11 as its title text.
			Assert.Equal("Sheet_11", book.GetSheetName(1));
			Assert.Equal("11", book.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);

			ISheet sheet = book.GetSheetAt(0);
			ICell title = sheet.GetRow(0).GetCell(0);
			Assert.Equal("工资查询", title.StringCellValue);
			// Region prints first row, last row, first column and last column. 0:0:0:4 means the
			// title spans five columns: the six items minus the untitled memo item.
			Assert.Equal("0:0:0:4", Region(sheet.GetMergedRegion(0)));
			Assert.Equal(18, title.CellStyle.GetFont(book).FontHeightInPoints);
			// NPOI gives row height in twips, so 480 is 24 points.
			Assert.Equal(480, sheet.GetRow(0).Height);

			// the untitled item leaves no column
			IRow head = sheet.GetRow(2);
			Assert.Equal(new[] { "姓名", "主管单位", "工资", "入职日期", "人数" },
				new[] { 0, 1, 2, 3, 4 }.Select(c => head.GetCell(c).StringCellValue));

			// Row 3 is the first data row, after the title in row 0 and the header in row 2.
			IRow row = sheet.GetRow(3);
			Assert.Equal("张三", row.GetCell(0).StringCellValue);
			Assert.Equal("示例单位", row.GetCell(1).StringCellValue);
			Assert.Equal(1234.5, row.GetCell(2).NumericCellValue);
			// Money, date and integer columns each get their own data format. A decimal gets
			// #,##0.00, a DateTime gets a format containing 年, and an int gets #.
			Assert.Equal("#,##0.00", row.GetCell(2).CellStyle.GetDataFormatString());
			Assert.Equal(new DateTime(2006, 5, 1), row.GetCell(3).DateCellValue);
			Assert.Contains("年", row.GetCell(3).CellStyle.GetDataFormatString());
			Assert.Equal(3, row.GetCell(4).NumericCellValue);
			Assert.Equal("#", row.GetCell(4).CellStyle.GetDataFormatString());

			// 主管单位 0, null money and date are blank
			row = sheet.GetRow(4);
			Assert.Equal(CellType.Blank, row.GetCell(1).CellType);
			Assert.Equal(CellType.Blank, row.GetCell(2).CellType);
			Assert.Equal(CellType.Blank, row.GetCell(3).CellType);
			Assert.Equal(12, row.GetCell(4).NumericCellValue);

			// widths: the longest text (7 wide characters) and "1234.5" + 6
			Assert.Equal(14 * 256, sheet.GetColumnWidth(0));
			// Column widths are in 1/256 of a character. Column 0 gets 14 units for seven wide
			// characters, that is two per character. Column 2 gets 12 units: the six characters of
			// 1234.5 plus 6.
			Assert.Equal(12 * 256, sheet.GetColumnWidth(2));
			// The split at row 3 freezes the title row, row 1 and the header row above the data.
			Assert.Equal(3, sheet.PaneInformation.HorizontalSplitPosition);
			Assert.False(sheet.DisplayZeros);
			Assert.Equal("第 &P 页，共 &N 页", sheet.Footer.Right);

			// the stream holds the workbook too
			Assert.Equal(2, Export(Results(), false).NumberOfSheets);
		}

		/// <summary>
		/// A result with a null name gets the generated sheet name Sheet_01 and 01 as its title
		/// text. With only two columns, the test expects no merged title region.
		/// </summary>
		[Fact]
		public void UnnamedNarrowResultGetsGeneratedNameAndNoMergedTitle()
		{
			DataTable data = new DataTable();
			data.Columns.Add("a", typeof(double));
			data.Columns.Add("b", typeof(string));
			data.Rows.Add(2.5, "乙");
			QueryItem money = Item("甲", "a");
			// The Format is set to the text null. The test still expects the double column to get
			// #,##0.00, so this text does not replace the money format.
			money.Format = "null";
			QueryResultCollection results = new QueryResultCollection();
			results.AddItem(new QueryResult(null, new[] { money, Item("乙", "b") }, data));

			ISheet sheet = Export(results, false).GetSheetAt(0);
			Assert.Equal("Sheet_01", sheet.SheetName);
			Assert.Equal("01", sheet.GetRow(0).GetCell(0).StringCellValue);
			Assert.Equal(0, sheet.NumMergedRegions);
			Assert.Equal("#,##0.00", sheet.GetRow(3).GetCell(0).CellStyle.GetDataFormatString());
		}

		/// <summary>
		/// Prints a merged range as firstRow:lastRow:firstColumn:lastColumn so one string
		/// comparison checks all four bounds.
		/// </summary>
		private static string Region(NPOI.SS.Util.CellRangeAddress r)
		{
			return r.FirstRow + ":" + r.LastRow + ":" + r.FirstColumn + ":" + r.LastColumn;
		}
	}
}
