using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Fetch.Common;
using Salary.Common.Context;
namespace Fetch.WebControls.FirstPagePanel
{
	/// <summary>
	/// 打包面板内容提供模块接口
	/// </summary>
	public interface  IPanelContentProvider
	{
		/// <summary>
		/// 模块名称
		/// </summary>
		string ProviderName
		{get;}
		
		/// <summary>
		/// 模块说明
		/// </summary>
		string ProviderDesc
		{get;}
		/// <summary>
		/// 模块内部名称
		/// </summary>
		string Key
		{set;}
		/// <summary>
		/// 初始化
		/// </summary>
		/// <param name="context"></param>
		void Init(object  param,Context context, Page page);


        /// <summary>
        /// 处理远程调用
        /// </summary>
        /// <param name="cmd">远程调用传过来的命令</param>
        /// <param name="container">出错时的传递控制器</param>
        /// <param name="helper">Ajax帮手</param>
        /// <returns></returns>
		bool Command(string cmd, System.Web.UI.Control container, Fetch.Common.MyAjajHelper helper); 

	}
}
