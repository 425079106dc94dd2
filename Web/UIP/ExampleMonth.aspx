<%@ Page Language="C#" Inherits="Salary.UIP.WebViewBase" %>
<%@ Register TagPrefix="uip" TagName="Layout" Src="Layout.ascx" %>
<%@ Import Namespace="Salary.Common.Context" %>
<script runat="server">
	// 示例任务第一步: 选择查询与月份(任务参数 queryid, workingtime 为缺省值; 其余参数如 scope 交给运行时信息).
	string message = "";

	void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
		{
			QueryId.Text = GetArgument("queryid");
			Month.Text = GetArgument("workingtime");
			if (Month.Text == "")
				Month.Text = GetWorkingDate().FromDate.ToString("yyyyMM");
		}
	}

	void Next_Click(object sender, EventArgs e)
	{
		if (!Fetch.Common.PowerTools.IsGuidString(QueryId.Text) || Fetch.Common.DateFormat.Format(Month.Text, "yyyyMM") == new DateTime(1900, 1, 1))
		{
			message = "请输入查询的 ID 与月份(yyyyMM)。";
			return;
		}
		// 任务参数(如 scope)与本页的月份
		System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection(GetArguments());
		parameters["fromdate"] = Month.Text;
		SetRuntimeInfo(new Salary.DataAccess.RuntimeInfo(parameters, new WebContext(this)));
		this["queryid"] = QueryId.Text;
		this["month"] = Month.Text;
		Report("next");
	}
</script>
<html>
<head><title>选择月份</title></head>
<body>
<form id="Form1" runat="server">
	<uip:Layout ID="Layout" runat="server" />
	<h3>选择查询与月份</h3>
	<p>查询 ID <asp:TextBox ID="QueryId" runat="server" Columns="40" /></p>
	<p>月份 <asp:TextBox ID="Month" runat="server" Columns="8" /> <span class="message"><%= message %></span></p>
	<p><asp:Button ID="Next" runat="server" Text="运行" OnClick="Next_Click" /></p>
</form>
</body>
</html>
