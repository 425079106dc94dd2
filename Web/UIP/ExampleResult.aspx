<%@ Page Language="C#" Inherits="Salary.UIP.WebViewBase" %>
<%@ Register TagPrefix="uip" TagName="Layout" Src="Layout.ascx" %>
<script runat="server">
	// 示例任务第三步(静默视图): 下载查询结果; 完成(回到任务页), 或结束并留在本页, 或换月份.
	string done = "";

	void Finish_Click(object sender, EventArgs e)
	{
		Report("finish");
	}

	void Keep_Click(object sender, EventArgs e)
	{
		Report("keep");
		done = "任务已结束。";
	}

	void Back_Click(object sender, EventArgs e)
	{
		Report("back");
	}
</script>
<html>
<head><title>查询结果</title></head>
<body>
<form id="Form1" runat="server">
	<uip:Layout ID="Layout" runat="server" />
	<h3>查询结果</h3>
	<p><a id="download" href="<%= Server.HtmlEncode((string)this["file"] ?? "") %>">下载 Excel 文件</a> <span id="done"><%= done %></span></p>
	<p><asp:Button ID="Back" runat="server" Text="换月份" OnClick="Back_Click" />
	<asp:Button ID="Finish" runat="server" Text="完成" OnClick="Finish_Click" />
	<asp:Button ID="Keep" runat="server" Text="结束并留在本页" OnClick="Keep_Click" /></p>
</form>
</body>
</html>
