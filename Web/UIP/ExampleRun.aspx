<%@ Page Language="C#" Inherits="Salary.UIP.WebViewBaseForside" %>
<%@ Register TagPrefix="uip" TagName="Layout" Src="Layout.ascx" %>
<script runat="server">
	// 示例任务第二步: 页面加载后由 ExampleRunBehind.aspx 以 Command=Init 运行查询.
	public override string behindUrl
	{
		get { return "ExampleRunBehind.aspx"; }
	}

	public override string CallerName
	{
		get { return "ExampleRun"; }
	}
</script>
<html>
<head><title>运行查询</title></head>
<body>
<form id="Form1" runat="server">
	<uip:Layout ID="Layout" runat="server" />
	<h3>运行查询</h3>
	<p>月份 <%= Server.HtmlEncode((string)this["month"] ?? "") %>：正在运行，请稍候。</p>
</form>
</body>
</html>
