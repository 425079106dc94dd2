// Stand-in for the JExcelApi port "jxl" (outside code nobody serves): only the cell types that
// Salary.Query/queryresult.cs creates; WritableSheet.addCell puts them into NPOI cells.
using NPOI.SS.UserModel;

namespace jxl.write
{
	/// <summary>
	/// 一个待写的单元格：位置、格式和值。
	/// </summary>
	public abstract class WritableCell
	{
		internal int Column;
		internal int Row;
		internal WritableCellFormat Format;

		internal WritableCell(int col, int row, WritableCellFormat format)
		{
			Column = col;
			Row = row;
			Format = format;
		}

		internal abstract void SetValue(ICell cell);
	}

	/// <summary>
	/// 文本。
	/// </summary>
	public class Label : WritableCell
	{
		private string cont;

		public Label(int col, int row, string cont, WritableCellFormat format) : base(col, row, format)
		{
			this.cont = cont;
		}

		internal override void SetValue(ICell cell)
		{
			cell.SetCellValue(cont);
		}
	}

	/// <summary>
	/// 空单元格。
	/// </summary>
	public class Blank : WritableCell
	{
		public Blank(int col, int row) : base(col, row, null)
		{
		}

		internal override void SetValue(ICell cell)
		{
		}
	}

	/// <summary>
	/// 数值。
	/// </summary>
	public class Number : WritableCell
	{
		private double value;

		public Number(int col, int row, double value, WritableCellFormat format) : base(col, row, format)
		{
			this.value = value;
		}

		internal override void SetValue(ICell cell)
		{
			cell.SetCellValue(value);
		}
	}

	/// <summary>
	/// 日期（名称与System.DateTime相同，本文件中后者写全名）。
	/// </summary>
	public class DateTime : WritableCell
	{
		private System.DateTime value;

		public DateTime(int col, int row, System.DateTime value, WritableCellFormat format) : base(col, row, format)
		{
			this.value = value;
		}

		internal override void SetValue(ICell cell)
		{
			cell.SetCellValue(value);
		}
	}
}
