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
	<a id="start" href="UIP/Task.aspx?task=SalaryExample&amp;queryid=6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11&amp;scope=31">开始示例任务</a></p>
	<table id="tasks">
		<% foreach (Salary.UIP.SalaryTask task in Salary.UIP.SalaryTask.ListNotFinishedByLogon(logon)) { %>
		<tr><td><%= Server.HtmlEncode(task.Description) %></td><td><a href="UIP/Task.aspx?taskid=<%= task.TaskIdString %>">继续</a></td></tr>
		<% } %>
	</table>
</form>
</body>
</html>
