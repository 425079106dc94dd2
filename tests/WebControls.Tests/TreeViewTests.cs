using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Xunit;
using Fetch.Common;
using Fetch.WebControls;
using TreeView = Fetch.WebControls.TreeView;
using TreeNode = Fetch.Common.TreeNode;

namespace Salary.Tests
{
	public class TreeViewTests
	{
		public TreeViewTests() { TestEnv.Init(); }

		Tree tree;
		Browser b = new Browser();
		object result;

		/// <summary>1 (11, 12), 2</summary>
		static Tree Sample()
		{
			Tree t = new Tree("id");
			TreeNode n1 = t.BlankTreeNode(0);
			n1["id"] = "1"; n1["name"] = "一";
			TreeNode n2 = t.BlankTreeNode(1);
			n2["id"] = "2"; n2["name"] = "二";
			TreeNode c = n1.BlankTreeNode(0);
			c["id"] = "11"; c["name"] = "一一";
			c = n1.BlankTreeNode(1);
			c["id"] = "12"; c["name"] = "一二";
			return t;
		}

		/// <summary>A blank node gets its fields before it is drawn.</summary>
		static TreeNode Named(TreeNode n, string id)
		{
			n["id"] = id;
			n["name"] = "新";
			return n;
		}

		/// <summary>The page binds the tree, which sits in a naming container and has no node with an
		/// image field, on every request; act runs on Load before binding.</summary>
		TestPage Page(Func<TreeView, object> act)
		{
			TestPage p = new TestPage();
			TreeView tv = null;
			p.Build = delegate(TestPage pg, HtmlForm f)
			{
				UserControl box = TestPage.Box(f);
				tv = new TreeView();
				tv.ID = "tv";
				tv.KeyField = "id";
				tv.TextField = "name";
				tv.ImageField = "img";
				tv.PopMenuId = "";
				box.Controls.Add(tv);
			};
			p.Loaded = delegate
			{
				tv.DataSource = tree;
				if (act != null) result = act(tv);
				tv.DataBind();
			};
			return p;
		}

		string Post(string select1, Func<TreeView, object> act)
		{
			return b.Post(Page(act), "box_tv_Select1", select1);
		}

		[Fact]
		public void RendersAndOpensNodes()
		{
			tree = Sample();
			string html = b.Get(Page(null));
			Assert.Contains("src=\"/app/aspnet_client/fetch/treeview.js\"", html);
			Assert.Contains("<input type=\"hidden\" name=\"box_tv_Select1\" id=\"box_tv_Select1\" value=\"\" />", html);
			Assert.Contains("<img id=\"box_tv_DragImage\"", html);
			// a closed node with children shows the opened image, a leaf the closed one
			Assert.Matches("<span id=\"box_MenuItem_1\"[^>]*onmouseover=\"return Fetch_TreeView_SelectItem\\(this\\);\"", html);
			Assert.Contains("<img onclick=\"return Fetch_TreeView_Expand(&#39;1&#39;,Form1.box_tv_Command,Form1.box_tv_Select1);\" src=\"/app/images/on.gif\" />", html);
			Assert.Matches("MenuItem_2.*?/app/images/over.gif", html);
			Assert.Matches("MenuItem_1\"[^>]*Left:40px", html);
			Assert.DoesNotContain("MenuItem_11", html);

			html = Post("1", tv => { tv.ChangeNodeStatus(); return null; });
			Assert.Matches("MenuItem_1.*?/app/images/over.gif", html);
			Assert.Matches("MenuItem_11\"[^>]*Left:80px", html);
			Assert.Contains("<span class=\"TextStyle\">12:一二</span>", html);

			// the opened list lives in the view state; selecting again closes it
			html = Post("1", tv => { tv.ChangeNodeStatus(); return null; });
			Assert.DoesNotContain("MenuItem_11", html);
		}

		[Fact]
		public void SelectionComesFromThePostThenFromViewState()
		{
			tree = Sample();
			b.Get(Page(null));
			Post("11", tv => tv.SelectNode1);
			Assert.Equal("11", ((TreeNode)result).KEY());
			Post("", tv => tv.SelectNodeKey1 + "/" + tv.SelectNode1.Container.Root.KEY());
			Assert.Equal("11/1", result);
		}

		[Fact]
		public void AddAddPreAddNextAndEdit()
		{
			tree = Sample();
			b.Get(Page(null));
			// Add: a child appended after 11 and 12; the parent is opened
			string html = Post("1", tv => { Assert.True(tv.Add()); return Named(tv.AcceptEdit(), "13"); });
			TreeNode added = (TreeNode)result;
			Assert.Equal("1", added.Container.Root.KEY());
			Assert.Equal(2, added.Sort);
			Assert.Contains("MenuItem_13", html);

			Post("12", tv => { tv.AddPre(); return Named(tv.AcceptEdit(), "14"); });
			Assert.Equal(1, ((TreeNode)result).Sort);
			Assert.Equal(2, tree.HasChild("12").Sort);

			Post("2", tv => { tv.AddNext(); return Named(tv.AcceptEdit(), "3"); });
			Assert.Null(((TreeNode)result).Container.Root);
			Assert.Same(result, tree[2]);

			Post("2", tv => { Assert.True(tv.Edit()); return tv.AcceptEdit(); });
			Assert.Same(tree.HasChild("2"), result);

			Post("", tv => { tv.CancelEdit(); return tv.AcceptEdit(); });
			Assert.Null(result);

			// an empty tree takes the new node at the top
			tree = new Tree("id");
			b.Get(Page(null));
			Post("", tv => { tv.Add(); return Named(tv.AcceptEdit(), "1"); });
			Assert.Same(tree[0], result);
		}

		[Fact]
		public void MoveAndRemove()
		{
			tree = Sample();
			b.Get(Page(null));
			// moving 12 under 2
			b.Post(Page(tv => tv.Move()), "box_tv_Select1", "12", "box_tv_Select2", "2");
			Assert.Equal(true, result);
			Assert.Equal("2", tree.HasChild("12").Container.Root.KEY());
			// a node cannot go under its own child
			b.Post(Page(tv => tv.Move()), "box_tv_Select1", "1", "box_tv_Select2", "11");
			Assert.Equal(false, result);

			// Remove refuses a node with children, takes a leaf
			Post("1", tv => tv.Remove());
			Assert.Equal(false, result);
			Assert.NotNull(tree.HasChild("1"));
			Post("12", tv => tv.Remove());
			Assert.Equal(true, result);
			Assert.Null(tree.HasChild("12"));
			Assert.Null(tree.HasChild("2").Branch);

			// RemoveSelf leaves the children in the node's place
			Post("1", tv => tv.RemoveSelf());
			Assert.Equal(true, result);
			Assert.Null(tree.HasChild("1"));
			Assert.Same(tree.HasChild("11"), tree[0]);

			// RemoveTotal takes the subtree
			tree = Sample();
			Post("1", tv => tv.RemoveTotal());
			Assert.Equal(true, result);
			Assert.Single(tree);
			Assert.Null(tree.HasChild("11"));
		}
	}
}
