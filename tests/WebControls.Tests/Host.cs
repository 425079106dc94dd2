using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Salary.Tests
{
	/// <summary>A page with a form Form1; the test builds its controls and reacts on Load.</summary>
	public class TestPage : Page
	{
		public Action<TestPage, HtmlForm> Build;
		public Action<TestPage> Loaded;
		protected override void FrameworkInitialize()
		{
			base.FrameworkInitialize();
			HtmlForm f = new HtmlForm();
			f.ID = "Form1";
			Controls.Add(f);
			Build(this, f);
		}
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (Loaded != null) Loaded(this);
		}
		/// <summary>A naming container "box" in the form, for the controls put inside it.</summary>
		public static UserControl Box(HtmlForm f)
		{
			UserControl box = new UserControl();
			box.ID = "box";
			f.Controls.Add(box);
			return box;
		}
	}

	/// <summary>Runs pages in-process through Page.ProcessRequest, as the server does, and posts
	/// the form back as a browser would: every hidden input of the last answer plus the given fields.</summary>
	public class Browser
	{
		public string Html;

		static Browser()
		{
			// What ApplicationHost sets on the domain of an application (Mono reads these).
			AppDomain d = AppDomain.CurrentDomain;
			d.SetData(".appPath", d.BaseDirectory);
			d.SetData(".appVPath", "/app");
			d.SetData(".appId", "test");
			d.SetData(".hostingVirtualPath", "/app");
			d.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
		}

		public string Get(Page page)
		{
			return Html = Run(page, null);
		}

		/// <summary>fields: name, value, name, value ...</summary>
		public string Post(Page page, params string[] fields)
		{
			NameValueCollection form = new NameValueCollection();
			foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			StringBuilder sb = new StringBuilder();
			foreach (string k in form)
				sb.Append(HttpUtility.UrlEncode(k)).Append('=').Append(HttpUtility.UrlEncode(form[k])).Append('&');
			return Html = Run(page, sb.ToString());
		}

		static string Run(Page page, string form)
		{
			StringWriter sw = new StringWriter();
			HttpContext ctx = new HttpContext(new Req(form, sw));
			HttpContext.Current = ctx;
			((IHttpHandler)page).ProcessRequest(ctx);
			ctx.Response.Flush();
			HttpContext.Current = null;
			return sw.ToString();
		}

		class Req : SimpleWorkerRequest
		{
			byte[] body;
			public Req(string form, TextWriter output)
				: base("/app", AppDomain.CurrentDomain.BaseDirectory, "test.aspx", "", output)
			{
				if (form != null) body = Encoding.UTF8.GetBytes(form);
			}
			public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
			public override string GetKnownRequestHeader(int index)
			{
				if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
				if (body != null && index == HeaderContentLength) return body.Length.ToString();
				return base.GetKnownRequestHeader(index);
			}
			public override string MapPath(string path)
			{
				return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(Math.Min(path.Length, 5)));
			}
			public override byte[] GetPreloadedEntityBody() { return body; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		}
	}
}
