<%@ Page Language="C#" Inherits="Salary.UIP.WebViewBaseBehinder" %>
<%@ Import Namespace="Salary.Common.Context" %>
<%@ Import Namespace="Salary.DataAccess" %>
<%@ Import Namespace="Salary.Query" %>
<%@ Import Namespace="Salary.Query.DataAccess" %>
<script runat="server">
	// 示例任务第二步的后台: Command=Init 以任务状态中的查询与运行时信息运行查询, 生成 Excel 文件, 转到下一视图.
	public override string CallerName
	{
		get { return "ExampleRun"; }
	}

	protected override void Command()
	{
		base.Command();
		if (state == null)
			throw new Salary.SystemFramework.ApplicationException("任务不存在或已结束。");
		if (cmd != "Init")
			throw new Exception("未知的命令: " + cmd);
		WebContext context = new WebContext(this);
		try
		{
			Query query = QueryDataAccess.SearchById(new Guid((string)this["queryid"]), context);
			if (query == null)
				throw new Salary.SystemFramework.ApplicationException("查询不存在。");
			RuntimeInfo info = state.GetRuntimeInfo(context);
			QueryResultCollection results = new QueryExecutor(query, context, info, Salary.Common.Time.TimeScope.TimeUnit.Month).Execute(context);
			if (results.Count == 0)
				throw new Salary.SystemFramework.ApplicationException((string)this["month"] + " 没有数据。");
			string file = Salary.SystemFramework.ApplicationConfiguration.ApplicationFilePath + "/Temp/" + state.TaskId + ".xls";
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			results.AddTolExcel(new System.IO.FileInfo(file), info, context);
			this["file"] = FileDownloadUrl(file, query.Name + (string)this["month"] + ".xls");
		}
		finally
		{
			context.Close();
		}
		Report("next");
	}
</script>
