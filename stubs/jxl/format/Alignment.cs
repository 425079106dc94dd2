// Stand-in for the JExcelApi port "jxl" (outside code nobody serves): only the members that
// Salary.Query/queryresult.cs calls; the values map to NPOI's horizontal alignment.
using NPOI.SS.UserModel;

namespace jxl.format
{
	/// <summary>
	/// 水平对齐方式。
	/// </summary>
	public class Alignment
	{
		public static readonly Alignment CENTRE = new Alignment(HorizontalAlignment.Center);
		public static readonly Alignment LEFT = new Alignment(HorizontalAlignment.Left);
		public static readonly Alignment RIGHT = new Alignment(HorizontalAlignment.Right);

		internal readonly HorizontalAlignment Value;

		private Alignment(HorizontalAlignment value)
		{
			Value = value;
		}
	}
}
