<%@ Page Language="C#" %>
<%@ Import Namespace="Salary.Login" %>
<script runat="server">
	Logon logon;

	void Page_Load(object sender, EventArgs e)
	{
		logon = (Logon)Session[Salary.Common.Context.WebContext.LogonKey];
		if (logon == null)
			Response.Redirect("Login.aspx");
	}

	void LogoffButton_Click(object sender, EventArgs e)
	{
		LoginManager.Logoff(logon);
		Session.Remove(Salary.Common.Context.WebContext.LogonKey);
		Response.Redirect("Login.aspx");
	}
</script>
<html>
<head><title>工资管理</title></head>
<body>
<form id="Form1" runat="server">
	<p>当前用户: <span id="user"><%= Server.HtmlEncode(logon.RealName) %> (<%= Server.HtmlEncode(logon.LoginName) %>)</span>
	<asp:Button ID="LogoffButton" runat="server" Text="退出登录" OnClick="LogoffButton_Click" /></p>
	<p><a href="Controls.aspx">控件示例</a>
	<a id="tasks" href="UIP/Task.aspx">任务</a></p>
</form>
</body>
</html>
