/*
 * Links stylesheet and script files into a page once per file path. The path serves as the
 * ClientScript registration key and is prefixed with the application path.
 */
using System;
using System.Web.UI;

namespace Fetch.Common
{
	/// <summary>
	/// 页面用的工具.
	/// </summary>
	public class WebPowerTools
	{
		private WebPowerTools()
		{
		}

		/// <summary>
		/// 在页面上链接样式文件，同一文件只链接一次．路径相对于应用程序根
		/// </summary>
		public static void RegistCssFile(Page page, string cssFile)
		{
			page.ClientScript.RegisterClientScriptBlock(typeof(WebPowerTools), cssFile,
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"" + AppUrl(page, cssFile) + "\" />\n");
		}

		/// <summary>
		/// 在页面上链接脚本文件，同一文件只链接一次．路径相对于应用程序根
		/// </summary>
		public static void RegistScriptFile(Page page, string scriptFile)
		{
			page.ClientScript.RegisterClientScriptInclude(typeof(WebPowerTools), scriptFile, AppUrl(page, scriptFile));
		}

		private static string AppUrl(Page page, string file)
		{
			// TrimEnd avoids a double slash at the site root: "/" plus "/a.js" gives "/a.js", and
			// "/app" gives "/app/a.js".
			return page.Request.ApplicationPath.TrimEnd('/') + file;
		}
	}
}
