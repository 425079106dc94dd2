using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Salary.Tests
{
	/// <summary>
	/// The running web application (scripts/start.sh, /Salary/) and its folder Web/.
	/// </summary>
	public static class TestWeb
	{
		public static readonly Uri Base = new Uri("http://127.0.0.1:8080/Salary/");

		/// <summary>A client with a session of its own (it keeps its cookies).</summary>
		public static HttpClient Client()
		{
			return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Base };
		}

		/// <summary>The value of the page's input field name; "" without one.</summary>
		public static string Field(string html, string name)
		{
			Match m = Regex.Match(Regex.Match(html, "<input[^>]* name=\"" + name + "\"[^>]*>").Value, "value=\"([^\"]*)\"");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
		}

		/// <summary>The folder Web/, found upwards from the test's own folder.</summary>
		public static string Dir()
		{
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "Web", "web.config")))
				dir = dir.Parent;
			return Path.Combine(dir.FullName, "Web");
		}
	}
}
