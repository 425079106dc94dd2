/*
 * Tests a text button, a grid row button, a modeless dialog and a toolbar separator by running
 * real requests through the in-process Browser. Each request gets a new TestPage from a factory
 * delegate, whose Build recreates the controls with the same IDs so a postback can find them.
 * Browser.Get renders the first answer, and Browser.Post sends back its hidden fields plus the
 * event fields. Event handlers write into the shared field clicked, which each test then checks.
 * Designer output is checked by calling GetDesignTimeHtml on designers made without their
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Xunit;
using Fetch.WebControls;

namespace Salary.Tests
{
	public class ButtonTests
	{
		public ButtonTests() { TestEnv.Init(); }

		/// <summary>
		/// Set by the Click and ItemCommand handlers and by the dialog page's Loaded. xUnit makes a
		/// new instance for each test, so it starts as null in each one.
		/// </summary>
		string clicked;

		[Fact]
		public void TextButtonPostsBackAndRaisesClick()
		{
			// A page serves one request, so the GET and the POST each need a fresh page built the
			// same way.
			Func<TestPage> page = () =>
			{
				TestPage p = new TestPage();
				p.Build = delegate(TestPage pg, HtmlForm f)
				{
					TextButton btn = new TextButton();
					btn.ID = "ok";
					btn.Text = "确定";
					btn.ClientScript = "check()";
					btn.ToolTip = "提交";
					btn.Attributes["style"] = "color:red";
					btn.Click += delegate { clicked = "ok"; };
					f.Controls.Add(btn);
				};
				return p;
			};
			Browser b = new Browser();
			string html = b.Get(page());
			Assert.Contains("href=\"/app/css/button.css\"", html);
			// The lookaheads accept title, class and style in any order. The client script runs
			// before __doPostBack, and the quotes around the target come out encoded as &#39;.
			Assert.Matches("<span (?=[^>]*title=\"提交\")(?=[^>]*class=\"buttonU\")(?=[^>]*style=\"color:red;\")[^>]*onclick=\"javascript:check\\(\\);__doPostBack\\(&#39;ok&#39;,&#39;&#39;\\);\"[^>]*>确定</span>", html);

			// The button is re-added with ID "ok" under the form, so __EVENTTARGET "ok" routes the
			// postback to it and raises Click.
			b.Post(page(), "__EVENTTARGET", "ok", "__EVENTARGUMENT", "");
			Assert.Equal("ok", clicked);
		}

		[Fact]
		public void TemplateButtonShowsRowValueAndReachesItemCommand()
		{
			DataTable t = new DataTable();
			t.Columns.Add("name");
			t.Rows.Add("张三");
			// The angle brackets in this row are there to show that the cell text is HTML-encoded
			// (see the `&lt;四&gt;` check below).
			t.Rows.Add("李<四>");
			Func<bool, TestPage> page = first =>
			{
				TestPage p = new TestPage();
				DataGrid g = null;
				p.Build = delegate(TestPage pg, HtmlForm f)
				{
					g = new DataGrid();
					g.ID = "grid";
					g.AutoGenerateColumns = false;
					TemplateColumn c = new TemplateColumn();
					c.ItemTemplate = new TextButtonTemplate("name", "pick", null);
					g.Columns.Add(c);
					g.ItemCommand += (s, e) => clicked = e.CommandName + ":" + e.Item.ItemIndex;
					f.Controls.Add(g);
				};
				p.Loaded = delegate
				{
					// The grid is bound only on the first request; on the post it rebuilds its
					// rows from view state, so the row buttons keep their generated IDs.
					if (first)
					{
						g.DataSource = t.DefaultView;
						g.DataBind();
					}
				};
				return p;
			};
			Browser b = new Browser();
			string html = b.Get(page(true));
			Assert.Contains("class=\"button\"", html);
			Assert.Contains(">张三</span>", html);
			Assert.Contains(">李&lt;四&gt;</span>", html);

			// The grid generates the row button's UniqueID, so it is read from the onclick of the
			// button that shows "李" rather than written out. The group stops at the "&" of
			// "&#39;".
			string target = Regex.Match(html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;&#39;\\);\"[^>]*>李").Groups[1].Value;
			b.Post(page(false), "__EVENTTARGET", target, "__EVENTARGUMENT", "");
			// "pick" is the command name and 1 is the index of the second row, the one that was
			// posted.
			Assert.Equal("pick:1", clicked);
		}

		[Fact]
		public void ModelessDialogOpensAndReturnsValue()
		{
			ModelessDialog dlg = null;
			Func<TestPage> page = () =>
			{
				TestPage p = new TestPage();
				p.Build = delegate(TestPage pg, HtmlForm f)
				{
					dlg = new ModelessDialog();
					dlg.ID = "dlg";
					f.Controls.Add(dlg);
				};
				// Url is set on every request. ReturnValue reads the posted hidden field, which is
				// "" on the GET.
				p.Loaded = delegate { dlg.Url = "/Pick.aspx?a=1"; clicked = dlg.ReturnValue; };
				return p;
			};
			Browser b = new Browser();
			string html = b.Get(page());
			Assert.Contains("<input type=\"hidden\" name=\"dlg_ReturnValue\" id=\"dlg_ReturnValue\" value=\"\" />", html);
			// The application path "/app" is put before the Url, and notmastered=yes plus a
			// numeric rnd are appended. Because rnd changes from run to run, \d+ matches it.
			Assert.Matches("<script>var ret=window.showModelessDialog\\(\"/app/Pick.aspx\\?a=1&notmastered=yes&rnd=\\d+\",\"\",\"status:no;scroll=no;help=no;edge=sunken;\"\\);</script>", html);
			Assert.Equal("", clicked);

			// The field overrides the empty dlg_ReturnValue value copied from the previous answer.
			b.Post(page(), "dlg_ReturnValue", "42");
			Assert.Equal("42", clicked);
		}

		[Fact]
		public void SeparationAndDesigners()
		{
			TestPage p = new TestPage();
			p.Build = delegate(TestPage pg, HtmlForm f)
			{
				ToolBarSeparation s = new ToolBarSeparation();
				s.ID = "sep";
				f.Controls.Add(s);
			};
			string html = new Browser().Get(p);
			Assert.Contains("<img id=\"sep\" class=\"imgText\" src=\"/app/images/split.gif\"", html);

			TextButton btn = new TextButton();
			btn.Text = "保存";
			btn.Width = Unit.Pixel(60);
			// Only the width is set, so the height stays empty in the style.
			Assert.Equal("<span style='width:60px;height:' class='buttonU'>保存</SPAN>", Design(typeof(TxtBtnDesigner), btn));
			Assert.Equal("<img class='imgText' style='' src='/Salary.Net/images/split.gif'>", Design(typeof(ToolBarSeparationDesigner), new ToolBarSeparation()));
			WebTabItem item = new WebTabItem();
			item.Text = "页一";
			Assert.Equal("<span class=InActiveTabItem><span class=InActiveTabItemContent style='z-index:3000;'>&nbsp;&nbsp;页一&nbsp;&nbsp;</span></span>", Design(typeof(WebTabItemDesigner), item));
		}

		/// <summary>
		/// Returns the design-time HTML of component c as produced by the given designer type,
		/// which must derive from ControlDesigner.
		/// </summary>
		static string Design(Type designer, IComponent c)
		{
			// Mono's designers throw in their constructor and Initialize (not implemented there):
			// the object is made without them and given the component Initialize would keep.
			object d = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(designer);
			// Sets the private field behind Component, so that GetDesignTimeHtml renders c.
			typeof(System.ComponentModel.Design.ComponentDesigner).GetField("_component",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(d, c);
			return ((System.Web.UI.Design.ControlDesigner)d).GetDesignTimeHtml();
		}
	}
}
