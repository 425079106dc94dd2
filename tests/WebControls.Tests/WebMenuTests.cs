/*
 * Tests WebMenu markup by running pages through Browser and matching the HTML with regular
 * expressions. Page builds a horizontal root menu in which each item holds its sub-menu as a child
 * WebMenu; the disabled variant shows that no event handlers are written. A vertical menu inside
 * the Box naming container gets its items on Load, and its selection is checked after a postback.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using Xunit;
using Fetch.WebControls.WebMenu;

namespace Salary.Tests
{
	public class WebMenuTests
	{
		public WebMenuTests() { TestEnv.Init(); }

		/// <summary>
		/// Builds a menu item from its text and style; the style decides whether it renders as a
		/// root item, a sub-menu item or a separator.
		/// </summary>
		static WebMenuItem Item(string text, ItemStyle style)
		{
			WebMenuItem i = new WebMenuItem();
			i.Text = text;
			i.MenuItemStyle = style;
			return i;
		}

		/// <summary>A horizontal root: 文件 (新建, ---, 退出), 帮助.</summary>
		static TestPage Page(bool disabled)
		{
			TestPage p = new TestPage();
			p.Build = delegate(TestPage pg, HtmlForm f)
			{
				WebMenu m = new WebMenu();
				m.ID = "menu";
				m.CssFile = "/css/c1menus_WinXP.css";
				m.IsRootMenu = true;
				m.IsHorz = true;
				m.CssVisible = true;
				m.Disabled = disabled;
				f.Controls.Add(m);
				WebMenuItem file = Item("文件", ItemStyle.Root);
				m.Controls.Add(file);
				WebMenu sub = new WebMenu();
				// The sub-menu is a child control of the item, and its client id is derived from
				// the item's id.
				file.Controls.Add(sub);
				sub.Controls.Add(Item("新建", ItemStyle.Sub));
				sub.Controls.Add(Item("", ItemStyle.Hr));
				WebMenuItem quit = Item("退出", ItemStyle.Sub);
				quit.ClientScript = "alert(\"bye\")";
				sub.Controls.Add(quit);
				m.Controls.Add(Item("帮助", ItemStyle.Root));
			};
			return p;
		}

		[Fact]
		public void RendersRootSubMenuAndSeparator()
		{
			string html = new Browser().Get(Page(false));
			
			// The script path is fixed, while CssFile is resolved under the application path
			// "/app".
			Assert.Contains("src=\"/app/aspnet_client/salary.net/c1menu.js\"", html);
			Assert.Contains("href=\"/app/css/c1menus_WinXP.css\"", html);
			// Root items are numbered by position (menu_0, menu_1), and their text is padded with
			// two &nbsp; on each side. A root item with a sub-menu names it with the "_SUBMENU"
			// suffix and opens it on click.
			Assert.Matches("<span id=\"menu\" class=\"c1menus_WinXP_c1_rootmenu\" c1_horz=\"true\"[^>]*><span>"
				+ "<span id=\"menu_0\" class=\"c1menus_WinXP_c1_rootmenu_item\" c1_submenu_id=\"menu_0_SUBMENU\" c1_submenu_open=\"click\"[^>]*onclick=\"c1c_onclick\\(event,this\\);\"[^>]*>"
				+ "<span[^>]*>&nbsp;&nbsp;文件&nbsp;&nbsp;</span></span>"
				+ "<span id=\"menu_1\" class=\"c1menus_WinXP_c1_rootmenu_item\"", html);
			// Whitespace around line breaks is removed first, so the pattern can run across the
			// rendered lines. The separator takes index 1 and the _hr class, so 退出 is index 2. Its
			// double quotes appear as single quotes after c1c_onclick.
			Assert.Matches("<div id=\"menu_0_SUBMENU\"[^>]*><div class=\"c1menus_WinXP_c1_submenu\">"
				+ "<div id=\"menu_0_SUBMENU_0\" class=\"c1menus_WinXP_c1_submenu_item\"[^>]*>.*?新建</div></div>"
				+ "<div id=\"menu_0_SUBMENU_1\" class=\"c1menus_WinXP_c1_submenu_item_hr\"[^>]*></div>"
				+ "<div id=\"menu_0_SUBMENU_2\" class=\"c1menus_WinXP_c1_submenu_item\"[^>]*onclick=\"c1c_onclick\\(event,this\\);alert\\('bye'\\);\"", Regex.Replace(html, "\\s*\n\\s*", ""));
			Assert.Contains("onmouseover=\"c1c_onmouseover(event,this);\"", html);
		}

		[Fact]
		public void DisabledMenuWritesNoHandlers()
		{
			string html = new Browser().Get(Page(true));
			// A disabled menu keeps its ids and classes.
			Assert.Contains("<span id=\"menu_0\" class=\"c1menus_WinXP_c1_rootmenu_item\"", html);
			// the root's own items; the sub-menu is a menu of its own
			Assert.DoesNotMatch("<span id=\"menu_\\d\"[^>]*on(click|mouse)", html);
		}

		[Fact]
		public void VerticalMenuInANamingContainerBuiltOnLoad()
		{
			Func<bool, TestPage> page = first =>
			{
				TestPage p = new TestPage();
				WebMenu m = new WebMenu();
				p.Build = delegate(TestPage pg, HtmlForm f)
				{
					UserControl box = TestPage.Box(f);
					m.ID = "menu";
					m.CssFile = "/css/c1menus_WinXP.css";
					m.IsRootMenu = true;
					m.CssVisible = true;
					box.Controls.Add(m);
				};
				// the items come after the menu's Init; the first request selects one, and the post keeps it
				p.Loaded = delegate
				{
					WebMenuItem file = Item("文件", ItemStyle.Root);
					m.Controls.Add(file);
					if (first) file.Selected = "true";
					WebMenu sub = new WebMenu();
					file.Controls.Add(sub);
					sub.Controls.Add(Item("新建", ItemStyle.Sub));
				};
				return p;
			};
			Browser b = new Browser();
			b.Get(page(true));
			// No event fields are sent; this request only carries the hidden fields of the first
			// answer.
			string html = b.Post(page(false));
			// In the naming container the menu's client id is box_menu, and without IsHorz it
			// renders as a div.
			Assert.Contains("<div id=\"box_menu\"", html);
			// The sub-menu's id is generated, so it is read from the root item and then required
			// as a div id.
			Assert.Contains("<div id=\"" + Regex.Match(html, "c1_submenu_id=\"([^\"]+)\"").Groups[1].Value + "\"", html);
			Assert.Contains("class=\"c1menus_WinXP_c1_rootmenu_selected_item\"", html);
		}
	}
}
