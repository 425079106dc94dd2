<%@ Page Language="C#" %>
<%@ Register TagPrefix="fc" Namespace="Fetch.WebControls" Assembly="Fetch.WebControls" %>
<%@ Register TagPrefix="fm" Namespace="Fetch.WebControls.WebMenu" Assembly="Fetch.WebControls" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="Fetch.Common" %>
<script runat="server">
	// 控件示例: one of each Fetch.WebControls control. The tree lives in the session, so its edits last.
	Tree tree;

	void Page_Init(object sender, EventArgs e)
	{
		((TemplateColumn)Grid1.Columns[0]).ItemTemplate = new TextButtonTemplate("name", "pick", this);
	}

	void Page_Load(object sender, EventArgs e)
	{
		if (Request.QueryString["pick"] != null)
		{
			MainPanel.Visible = false;
			PickPanel.Visible = true;
			return;
		}
		tree = (Tree)Session["Controls.Tree"];
		if (tree == null)
		{
			tree = new Tree("id");
			AddNode(tree.BlankTreeNode(0), "1", "工资");
			AddNode(tree.BlankTreeNode(1), "2", "查询");
			AddNode(tree[0].BlankTreeNode(0), "11", "基本工资");
			AddNode(tree[0].BlankTreeNode(1), "12", "津贴");
			Session["Controls.Tree"] = tree;
		}
		Tree1.DataSource = tree;
		switch (Tree1.Command)
		{
			case "expand":
				Tree1.ChangeNodeStatus();
				break;
			case "move":
				Message.Text = Tree1.Move() ? "已移动" : "不能移到自己的下级";
				break;
			case "select":
				Message.Text = "选中节点: " + Tree1.SelectNode1["name"];
				break;
		}
		if (Dialog1.ReturnValue != "")
			Message.Text = "对话框返回: " + Dialog1.ReturnValue;
		Dialog1.Visible = false;
		if (!IsPostBack)
		{
			DataTable t = new DataTable();
			t.Columns.Add("name");
			t.Rows.Add("张三");
			t.Rows.Add("李四");
			Grid1.DataSource = t.DefaultView;
			Grid1.DataBind();
		}
	}

	void Page_PreRender(object sender, EventArgs e)
	{
		if (tree != null)
			Tree1.DataBind();
	}

	static void AddNode(Fetch.Common.TreeNode n, string id, string name)
	{
		n["id"] = id;
		n["name"] = name;
	}

	void Tab1_TabIndexChanged(object sender, EventArgs e)
	{
		Message.Text = "当前选项卡: " + Tab1.ActiveTab;
	}

	void AddButton_Click(object sender, EventArgs e)
	{
		if (!Tree1.Add())
		{
			Message.Text = "请先点选一个节点";
			return;
		}
		string id = Guid.NewGuid().ToString("N").Substring(0, 4);
		AddNode(Tree1.AcceptEdit(), id, "新节点" + id);
	}

	void RemoveButton_Click(object sender, EventArgs e)
	{
		if (Tree1.SelectNode1 == null)
			Message.Text = "请先点选一个节点";
		else if (!Tree1.Remove())
			Message.Text = "节点有下级，不能删除";
	}

	void DialogButton_Click(object sender, EventArgs e)
	{
		Dialog1.Url = "/Controls.aspx?pick=1";
		Dialog1.Visible = true;
	}

	void Grid1_ItemCommand(object sender, DataGridCommandEventArgs e)
	{
		Message.Text = e.CommandName + ": 第" + (e.Item.ItemIndex + 1) + "行";
	}
</script>
<html>
<head>
<title>控件示例</title>
<script>
	// modern browsers have no showModelessDialog: a popup window stands in for it
	if (!window.showModelessDialog) window.showModelessDialog = function (url) { return window.open(url, "_blank", "width=300,height=200"); };
	function pick(v) { var f = window.opener.document.getElementById("Form1"); f.Dialog1_ReturnValue.value = v; f.submit(); window.close(); }
</script>
</head>
<body>
<form id="Form1" runat="server">
<asp:Panel ID="PickPanel" runat="server" Visible="false">
	<a href="#" onclick="pick('甲');return false;">甲</a> <a href="#" onclick="pick('乙');return false;">乙</a>
</asp:Panel>
<asp:Panel ID="MainPanel" runat="server">
	<p><a href="Default.aspx">返回</a> <asp:Label ID="Message" runat="server" ForeColor="Blue" /></p>

	<fm:WebMenu ID="Menu1" runat="server" CssFile="/css/c1menus_WinXP.css" IsRootMenu="true" IsHorz="true" CssVisible="true">
		<fm:WebMenuItem runat="server" Text="文件" MenuItemStyle="Root">
			<fm:WebMenu runat="server">
				<fm:WebMenuItem runat="server" Text="新建" MenuItemStyle="Sub" ClientScript="alert('新建')" />
				<fm:WebMenuItem runat="server" MenuItemStyle="Hr" />
				<fm:WebMenuItem runat="server" Text="返回首页" MenuItemStyle="Sub" Url="Default.aspx" />
			</fm:WebMenu>
		</fm:WebMenuItem>
		<fm:WebMenuItem runat="server" Text="帮助" MenuItemStyle="Root" ClientScript="alert('控件示例')" />
	</fm:WebMenu>

	<fc:WebTab ID="Tab1" runat="server" OnTabIndexChanged="Tab1_TabIndexChanged">
		<fc:WebTabItem runat="server" Text="第一页" />
		<fc:WebTabItem runat="server" Text="第二页" ImageUrl="/images/on.gif" />
	</fc:WebTab>

	<p>
		<fc:TextButton ID="AddButton" runat="server" Text="添加下级" OnClick="AddButton_Click" />
		<fc:ToolBarSeparation ID="Sep1" runat="server" />
		<fc:TextButton ID="RemoveButton" runat="server" Text="删除" OnClick="RemoveButton_Click" />
		<fc:ToolBarSeparation ID="Sep2" runat="server" />
		<fc:TextButton ID="DialogButton" runat="server" Text="对话框..." OnClick="DialogButton_Click" />
	</p>

	<fc:TreeView ID="Tree1" runat="server" KeyField="id" TextField="name" PopMenuId=""
		ClientOnClick="Command='select';Form1.submit();" Height="160px" Style="overflow:auto" />

	<asp:DataGrid ID="Grid1" runat="server" AutoGenerateColumns="false" OnItemCommand="Grid1_ItemCommand">
		<Columns><asp:TemplateColumn HeaderText="姓名" /></Columns>
	</asp:DataGrid>

	<fc:ModelessDialog ID="Dialog1" runat="server" />
</asp:Panel>
</form>
</body>
</html>
