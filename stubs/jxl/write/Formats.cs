// Stand-in for the JExcelApi port "jxl" (outside code nobody serves): only the format members that
// Salary.Query/queryresult.cs calls; a WritableCellFormat becomes one NPOI cell style per workbook.
using System.Text;
using NPOI.SS.UserModel;

namespace jxl.write
{
	/// <summary>
	/// 单元格格式：数字或日期格式、对齐、字体。
	/// </summary>
	public class WritableCellFormat
	{
		private string pattern;
		private jxl.format.Alignment alignment;
		private Font font;
		private IWorkbook owner;
		private ICellStyle style;

		public WritableCellFormat()
		{
		}

		public WritableCellFormat(NumberFormat format)
		{
			pattern = format.Pattern;
		}

		public WritableCellFormat(DateFormat format)
		{
			pattern = format.Pattern;
		}

		public void setAlignment(jxl.format.Alignment alignment)
		{
			this.alignment = alignment;
			style = null;
		}

		public void setFont(Font font)
		{
			this.font = font;
			style = null;
		}

		/// <summary>
		/// 该格式在工作簿中的样式，第一次用时建立。
		/// </summary>
		internal ICellStyle GetStyle(IWorkbook book)
		{
			if (style != null && owner == book)
				return style;
			owner = book;
			style = book.CreateCellStyle();
			if (pattern != null)
				style.DataFormat = book.CreateDataFormat().GetFormat(pattern);
			if (alignment != null)
				style.Alignment = alignment.Value;
			if (font != null)
			{
				IFont f = book.CreateFont();
				f.FontName = font.Name.Name;
				f.FontHeightInPoints = (short)font.PointSize;
				f.IsBold = font.Bold.Bold;
				style.SetFont(f);
			}
			return style;
		}
	}

	/// <summary>
	/// 数字格式，如"#,##0.00"，按Excel的格式写入。
	/// </summary>
	public class NumberFormat
	{
		internal readonly string Pattern;

		public NumberFormat(string pattern)
		{
			Pattern = pattern;
		}
	}

	/// <summary>
	/// 日期格式，如"yyyy年M月d日"：M（月）、H（时）换成Excel的m、h，中文等文字加引号。
	/// </summary>
	public class DateFormat
	{
		internal readonly string Pattern;

		public DateFormat(string pattern)
		{
			StringBuilder sb = new StringBuilder();
			bool quoted = false;
			foreach (char c in pattern)
			{
				bool literal = c > 127;
				if (literal != quoted)
				{
					sb.Append('"');
					quoted = literal;
				}
				sb.Append(c == 'M' ? 'm' : c == 'H' ? 'h' : c);
			}
			if (quoted)
				sb.Append('"');
			Pattern = sb.ToString();
		}
	}

	/// <summary>
	/// 字体。
	/// </summary>
	public class Font
	{
		public class FontName
		{
			internal readonly string Name;

			internal FontName(string name)
			{
				Name = name;
			}
		}

		public class BoldStyle
		{
			internal readonly bool Bold;

			internal BoldStyle(bool bold)
			{
				Bold = bold;
			}
		}

		public static readonly FontName TIMES = new FontName("Times New Roman");
		public static readonly BoldStyle BOLD = new BoldStyle(true);

		internal readonly FontName Name;
		internal readonly int PointSize;
		internal readonly BoldStyle Bold;

		public Font(FontName name, int pointSize, BoldStyle bold)
		{
			Name = name;
			PointSize = pointSize;
			Bold = bold;
		}
	}
}
