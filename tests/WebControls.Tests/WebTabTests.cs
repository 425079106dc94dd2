/*
 * Tests WebTab by running pages through Browser. A postback to the tab's id with an item index as
 * the argument makes that item active and raises TabIndexChanged, and the active tab survives
 * later postbacks. With DynamicTabPos, each tab writes a script that passes its own ClientID,
 * whether it sits inside the Box naming container or has a generated id.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Xunit;
using Fetch.WebControls;

namespace Salary.Tests
{
	public class WebTabTests
	{
		public WebTabTests() { TestEnv.Init(); }

		/// <summary>
		/// Counts TabIndexChanged across the requests of one test. The handler is attached again on
		/// every page that Page() builds.
		/// </summary>
		int changed;

		TestPage Page()
		{
			TestPage p = new TestPage();
			p.Build = delegate(TestPage pg, HtmlForm f)
			{
				WebTab tab = new WebTab();
				tab.ID = "tab";
				f.Controls.Add(tab);
				WebTabItem a = new WebTabItem();
				a.Text = "甲";
				tab.Controls.Add(a);
				WebTabItem b = new WebTabItem();
				b.Text = "乙";
				tab.Controls.Add(b);
				tab.TabIndexChanged += delegate { changed++; };
			};
			return p;
		}

		[Fact]
		public void TabPostbackActivatesTabAndSurvives()
		{
			Browser b = new Browser();
			string html = b.Get(Page());
			Assert.Contains("/app/css/DefaultTab.css", html);
			// The __doPostBack argument is the item's index. The active first item gets z-index
			// 2004 and the inactive second one 2001.
			Assert.Contains("<span class=\"ActiveTabItem\" onclick=\"javascript:;__doPostBack(&#39;tab&#39;,&#39;0&#39;);\" style=\"z-index:2004;\"><span class=\"ActiveTabItemContent\">&nbsp;&nbsp;甲&nbsp;&nbsp;</span></span>", html);
			Assert.Contains("<span class=\"InActiveTabItem\" onclick=\"javascript:;__doPostBack(&#39;tab&#39;,&#39;1&#39;);\" style=\"z-index:2001;\"><span class=\"InActiveTabItemContent\">&nbsp;&nbsp;乙", html);
			Assert.Contains("<span class=\"TabTail\">&nbsp;</span>", html);

			// The argument "1" selects the second item, 乙.
			html = b.Post(Page(), "__EVENTTARGET", "tab", "__EVENTARGUMENT", "1");
			Assert.Equal(1, changed);
			Assert.Contains("<span class=\"ActiveTabItemContent\">&nbsp;&nbsp;乙", html);
			Assert.Contains("<span class=\"InActiveTabItemContent\">&nbsp;&nbsp;甲", html);

			// a postback of another control keeps the active tab
			html = b.Post(Page());
			// The count stays at 1 because a postback that does not target the tab raises no
			// change.
			Assert.Equal(1, changed);
			Assert.Contains("<span class=\"ActiveTabItemContent\">&nbsp;&nbsp;乙", html);
		}

		[Fact]
		public void DynamicTabsInANamingContainerOrWithoutID()
		{
			TestPage p = new TestPage();
			WebTab tab = new WebTab();
			p.Build = delegate(TestPage pg, HtmlForm f)
			{
				UserControl box = TestPage.Box(f);
				tab.ID = "tab";
				tab.DynamicTabPos = true;
				box.Controls.Add(tab);
				// Without an ID, this tab gets a generated ctl id.
				WebTab other = new WebTab();
				other.DynamicTabPos = true;
				f.Controls.Add(other);
			};
			// an item added after the tab's Init
			p.Loaded = delegate
			{
				WebTabItem a = new WebTabItem();
				a.Text = "甲";
				a.ImageUrl = "/images/on.gif";
				tab.Controls.Add(a);
			};
			string html = new Browser().Get(p);
			// ImageUrl is resolved under the application path "/app".
			Assert.Contains("<img src=\"/app/images/on.gif\" />", html);
			// each tab has its own script, which finds it by its ClientID
			Assert.Contains("<div id=\"box_tab\"", html);
			Assert.Contains("})(box_tab);</script>", html);
			// The backreference requires the script of the tab without an ID to pass the same
			// generated id as its div. (?s:.*) lets the match span lines.
			Assert.Matches("<div id=\"(ctl\\d+)\"(?s:.*)\\}\\)\\(\\1\\);</script>", html);
		}
	}
}
