using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// Common/FileDownload.aspx through the running web application (scripts/start.sh).
	/// (System.Web's HttpUtility is not used here: under Mono it turns ConfigurationManager to web.config.)
	/// A page of the test's own, put for the test's time beside it, calls WebViewBaseBehinder.FileDownloadUrl.
	/// </summary>
	public class DownloadTests
	{
		private const string PutPage = "<%@ Page Language=\"C#\" Inherits=\"Salary.UIP.WebViewBaseBehinder\" %>\n"
			+ "<script runat=\"server\">\n"
			+ "public override string CallerName { get { return \"ExcelTests\"; } }\n"
			+ "protected override void OnInit(EventArgs e) { Response.Write(FileDownloadUrl(Request.QueryString[\"f\"], Request.QueryString[\"n\"] ?? \"\")); Response.End(); }\n"
			+ "</script>\n";

		public DownloadTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void SessionFileComesBackUnderItsNameAndUnknownKeyIsRefused()
		{
			string id = Guid.NewGuid().ToString("N");
			string page = Path.Combine(TestWeb.Dir(), "Common", "ExcelTestPut" + id + ".aspx");
			string src = Path.Combine(Path.GetTempPath(), "工资" + id + ".xls");
			byte[] content = { 0xD0, 0xCF, 0x11, 0xE0, 1, 2, 3 };
			File.WriteAllText(page, PutPage);
			File.WriteAllBytes(src, content);
			try
			{
				string own;
				using (HttpClient client = TestWeb.Client())
				{
					string put = "Common/ExcelTestPut" + id + ".aspx?f=" + Uri.EscapeDataString(src);
					string named = client.GetStringAsync(put + "&n=" + Uri.EscapeDataString("报表.xls")).Result;
					own = client.GetStringAsync(put).Result;

					HttpResponseMessage r = client.GetAsync(new Uri(TestWeb.Base, named)).Result;
					Assert.Equal(HttpStatusCode.OK, r.StatusCode);
					Assert.Equal(content, r.Content.ReadAsByteArrayAsync().Result);
					Assert.Equal("attachment; filename=" + Uri.EscapeDataString("报表.xls"), r.Content.Headers.GetValues("Content-Disposition").Single(), true);

					r = client.GetAsync(new Uri(TestWeb.Base, own)).Result;
					Assert.Equal("attachment; filename=" + Uri.EscapeDataString(Path.GetFileName(src)), r.Content.Headers.GetValues("Content-Disposition").Single(), true);

					// the path ReportFileHandlerFactory is registered for (web.config) gives the same page
					r = client.GetAsync("ReportFile.axd" + own.Substring(own.IndexOf('?'))).Result;
					Assert.Equal(content, r.Content.ReadAsByteArrayAsync().Result);

					r = client.GetAsync("Common/FileDownload.aspx?key=" + Guid.NewGuid()).Result;
					Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
				}
				// another session does not get the file
				using (HttpClient other = new HttpClient())
				{
					Assert.Equal(HttpStatusCode.NotFound, other.GetAsync(new Uri(TestWeb.Base, own)).Result.StatusCode);
				}
			}
			finally
			{
				File.Delete(page);
				File.Delete(src);
			}
		}
	}
}
