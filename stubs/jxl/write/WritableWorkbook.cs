// Stand-in for the JExcelApi port "jxl" (outside code nobody serves): only the members that
// Salary.Query/queryresult.cs calls, written from that caller; NPOI writes the .xls file.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace jxl.write
{
	/// <summary>
	/// 可写的工作簿（xls）。
	/// </summary>
	public class WritableWorkbook
	{
		private HSSFWorkbook book = new HSSFWorkbook();
		private Stream stream;
		private FileInfo file;
		private System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();

		internal WritableWorkbook(Stream stream, FileInfo file)
		{
			this.stream = stream;
			this.file = file;
		}

		/// <summary>
		/// 各工作表新建时给的名称，按顺序（文件里的名称是Excel允许的写法）。
		/// </summary>
		public string[] SheetNames
		{
			get { return names.ToArray(); }
		}

		/// <summary>
		/// 在index处新建工作表；名称中Excel不允许的字符换掉，超过31个字符的截断。
		/// </summary>
		public WritableSheet createSheet(string name, int index)
		{
			ISheet sheet = book.CreateSheet(WorkbookUtil.CreateSafeSheetName(name));
			book.SetSheetOrder(sheet.SheetName, index);
			names.Insert(index, name);
			return new WritableSheet(sheet);
		}

		/// <summary>
		/// 写出整个工作簿：写到文件时新建（覆盖）文件，写到流时流保持打开。
		/// </summary>
		public void write()
		{
			if (file != null)
			{
				using (FileStream fs = file.Create())
				{
					book.Write(fs);
				}
			}
			else
			{
				book.Write(stream);
				stream.Flush();
			}
		}

		public void close()
		{
			book.Close();
		}
	}

	/// <summary>
	/// 可写的工作表。
	/// </summary>
	public class WritableSheet
	{
		private ISheet sheet;
		private jxl.SheetSettings settings;

		internal WritableSheet(ISheet sheet)
		{
			this.sheet = sheet;
			settings = new jxl.SheetSettings(sheet);
		}

		public jxl.SheetSettings Settings
		{
			get
			{
				return settings;
			}
		}

		private IRow GetRow(int row)
		{
			return sheet.GetRow(row) ?? sheet.CreateRow(row);
		}

		/// <summary>
		/// 写入单元格，同一位置已有的单元格被替换。
		/// </summary>
		public void addCell(WritableCell cell)
		{
			ICell c = GetRow(cell.Row).CreateCell(cell.Column);
			if (cell.Format != null)
				c.CellStyle = cell.Format.GetStyle(sheet.Workbook);
			cell.SetValue(c);
		}

		/// <summary>
		/// 列宽；Excel最多255个字符宽。
		/// </summary>
		public void setColumnView(int col, jxl.CellView view)
		{
			sheet.SetColumnWidth(col, Math.Min(view.Size, 255 * 256));
		}

		public void mergeCells(int col1, int row1, int col2, int row2)
		{
			sheet.AddMergedRegion(new CellRangeAddress(row1, row2, col1, col2));
		}

		/// <summary>
		/// 行高，单位为1/20磅。
		/// </summary>
		public void setRowView(int row, int height)
		{
			GetRow(row).Height = (short)height;
		}

		/// <summary>
		/// 页脚，可用&amp;P（页码）、&amp;N（总页数）。
		/// </summary>
		public void setFooter(string left, string centre, string right)
		{
			sheet.Footer.Left = left;
			sheet.Footer.Center = centre;
			sheet.Footer.Right = right;
		}
	}
}
