/*
 * Compresses a page's rendered output with gzip when the request's Accept-Encoding header mentions
 * gzip. It marks the request context so that a page reached by Server.Transfer does not wrap the
 * response a second time.
 */
using System;
using System.IO.Compression;
using System.Web;
using System.Web.UI;

namespace Fetch.Common
{
	/// <summary>
	/// 输出压缩的页面: 浏览器接受 gzip 时, 页面输出以 gzip 压缩.
	/// </summary>
	public class CompressedPage : System.Web.UI.Page
	{
		private const string CompressedKey = "Fetch.Common.CompressedPage";

		protected override void Render(HtmlTextWriter writer)
		{
			// Server.Transfer 到另一压缩页时只压缩一次
			string accept = Request.Headers["Accept-Encoding"];
			if (accept != null && accept.ToLower().IndexOf("gzip") >= 0 && Context.Items[CompressedKey] == null)
			{
				Context.Items[CompressedKey] = true;
				// The new filter wraps whatever filter is already installed, so rendered bytes
				// pass through gzip before they reach the earlier stream.
				Response.Filter = new GZipStream(Response.Filter, CompressionMode.Compress);
				Response.AppendHeader("Content-Encoding", "gzip");
			}
			base.Render(writer);
		}
	}
}
