<%@ Page Language="C#" EnableViewState="false" %>
<%-- 下载文件：WebViewBaseBehinder.FileDownloadUrl把文件(FileInfo)放在Session["FileInfo"+key]中，
     本页按key发送该文件，文件名取FileName参数，没有则用文件本身的名称；未知的key拒绝。
     ReportFileHandlerFactory把它的路径上的请求也交给本页。 --%>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		System.IO.FileInfo file = Session["FileInfo" + Request.QueryString["key"]] as System.IO.FileInfo;
		Response.Clear();
		if (file == null)
		{
			Response.StatusCode = 404;
			Response.ContentType = "text/plain";
			Response.Write("文件不存在或已过期。");
			Response.End();
		}
		string name = Request.QueryString["FileName"];
		if (name == null || name == "")
			name = file.Name;
		Response.ContentType = "application/octet-stream";
		Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(name).Replace("+", "%20"));
		Response.WriteFile(file.FullName);
		Response.End();
	}
</script>
