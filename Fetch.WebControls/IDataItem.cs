using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Fetch.WebControls
{
	/// <summary>
	/// 单行数据操作器件，用于在ItemDataBound里初始化本器件，获取行数据等
	/// </summary>
	public interface IDataItem
	{	
		/// <summary>
		/// 初始化本器件，把自己作为行数据对象
		/// </summary>
		/// <param name="container">包含本器件的DataGridItem对象，来获取行数据</param>
		void SetContainer( DataGridItem container );
		
		/// <summary>
		/// 获取本行数据的某一个字符串字段
		/// </summary>
		/// <param name="colName">列名</param>
		/// <returns>值</returns>
		string GetValue( string colName);

		/// <summary>
		/// 检查列名是否存在
		/// </summary>
		/// <param name="colName">列名</param>
		/// <returns></returns>
		bool HasColumn( string colName );
	}
}
