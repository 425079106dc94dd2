// Stand-in for the JExcelApi port "jxl" (outside code nobody serves): only the members that
// Salary.Query/queryresult.cs calls, written from that caller; NPOI writes the .xls file.
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace jxl
{
	/// <summary>
	/// 创建可写的Excel工作簿。
	/// </summary>
	public class Workbook
	{
		/// <summary>
		/// 写到流中，流由调用者关闭。
		/// </summary>
		public static jxl.write.WritableWorkbook createWorkbook(Stream stream)
		{
			return new jxl.write.WritableWorkbook(stream, null);
		}

		/// <summary>
		/// 写到文件中。
		/// </summary>
		public static jxl.write.WritableWorkbook createWorkbook(FileInfo file)
		{
			return new jxl.write.WritableWorkbook(null, file);
		}
	}

	/// <summary>
	/// 列的显示设置。
	/// </summary>
	public class CellView
	{
		/// <summary>
		/// 列宽，单位为字符宽度的1/256。
		/// </summary>
		public int Size { internal get; set; }
	}

	/// <summary>
	/// 工作表的设置。
	/// </summary>
	public class SheetSettings
	{
		private ISheet sheet;

		internal SheetSettings(ISheet sheet)
		{
			this.sheet = sheet;
		}

		/// <summary>
		/// 冻结上面的行数。
		/// </summary>
		public int VerticalFreeze
		{
			set
			{
				sheet.CreateFreezePane(0, value);
			}
		}

		/// <summary>
		/// 是否显示0值。
		/// </summary>
		public bool DisplayZeroValues
		{
			set
			{
				sheet.DisplayZeros = value;
			}
		}
	}
}
