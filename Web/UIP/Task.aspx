<%@ Page Language="C#" %>
<%@ Import Namespace="Salary.UIP" %>
<%@ Import Namespace="Salary.Common.Context" %>
<script runat="server">
	// 任务页: ?taskid= 恢复本人未完成的任务; ?task=<导航图>&<参数> 开始新任务; 否则列出本人未完成的任务.
	SalaryTask[] tasks;
	string message = "";

	void Page_Load(object sender, EventArgs e)
	{
		LogonBase logon = (LogonBase)Session[WebContext.LogonKey];
		if (logon == null)
		{
			Response.Redirect("~/Login.aspx");
			return;
		}
		tasks = SalaryTask.ListNotFinishedByLogon(logon);
		string taskid = Request.QueryString["taskid"];
		if (taskid != null)
		{
			foreach (SalaryTask listed in tasks)
			{
				if (listed.TaskIdString == taskid)
				{
					SalaryTask task = new SalaryTask("", new WebContext(this), null);
					task.Get(new Guid(taskid));
					task.Active();
					task.Run();
					return;
				}
			}
			message = "任务不存在或已结束。";
		}
		else if (Request.QueryString["task"] != null)
		{
			new SalaryTask(Request.QueryString["task"], new WebContext(this), Request.QueryString).Run();
		}
	}
</script>
<html>
<head><title>任务</title></head>
<body>
<form id="Form1" runat="server">
	<p><a href="../Default.aspx">首页</a> <a id="start" href="Task.aspx?task=SalaryExample&amp;queryid=6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11&amp;scope=31">开始示例任务</a></p>
	<p class="message"><%= Server.HtmlEncode(message) %></p>
	<table id="tasks">
		<tr><th>任务</th><th>开始</th><th>挂起</th><th></th></tr>
		<% foreach (SalaryTask task in tasks) { %>
		<tr>
			<td><%= Server.HtmlEncode(task.Description) %></td>
			<td><%= task.BgnDate.ToString("yyyy-MM-dd HH:mm") %></td>
			<td><%= task.SuspendDate == Salary.Common.Time.TimeController.MaxDate() ? "" : task.SuspendDate.ToString("yyyy-MM-dd HH:mm") %></td>
			<td><a href="Task.aspx?taskid=<%= task.TaskIdString %>">继续</a></td>
		</tr>
		<% } %>
	</table>
</form>
</body>
</html>
