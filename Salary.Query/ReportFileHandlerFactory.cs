/*
 * Serves every request routed to this factory with the application's compiled
 * Common/FileDownload.aspx page, ignoring the requested URL, type and path; ReleaseHandler does
 * nothing.
 */
using System.Web.UI;
using System.Web;

namespace Salary.Query
{
	/// <summary>
	/// 处理下载的类
	/// </summary>
	public class ReportFileHandlerFactory:IHttpHandlerFactory
	{
		#region IHttpHandlerFactory 成员
		public void ReleaseHandler(IHttpHandler handler)
		{
		}

		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			return PageParser.GetCompiledPageInstance("Common/FileDownload.aspx",context.Request.MapPath(context.Request.ApplicationPath+"/Common/FileDownload.aspx"),context); 
		}

		#endregion
	}
}
