<%@ Control Language="C#" %>
<%@ Implements Interface="System.Web.UI.IPostBackEventHandler" %>
<%@ Import Namespace="Salary.Common.InfragisticsCom" %>
<script runat="server">
	// 任务页面的布局: 页面 IsMastered() 时才显示; 显示页面的 ListbarGroups, 点击一项时调用页面的 ItemClickedEventHandler.
	bool Mastered()
	{
		Jordao.MasterPages.IMasteredPage page = Page as Jordao.MasterPages.IMasteredPage;
		return page == null || page.IsMastered();
	}

	// 视图经 Server.Transfer 显示时, 表单仍回发到视图自己的路径和查询串.
	protected override void OnPreRender(EventArgs e)
	{
		base.OnPreRender(e);
		Page.Form.Action = Request.CurrentExecutionFilePath + "?" + Request.QueryString;
	}

	protected override void Render(HtmlTextWriter writer)
	{
		if (!Mastered())
			return;
		writer.Write("<div class=\"listbar\">");
		IListBarContenetProvider provider = Page as IListBarContenetProvider;
		Infragistics.WebUI.UltraWebListbar.Group[] groups = provider == null ? null : provider.ListbarGroups;
		if (groups != null)
		{
			foreach (Infragistics.WebUI.UltraWebListbar.Group group in groups)
			{
				writer.Write("<span class=\"group\">" + Server.HtmlEncode(group.Text) + ":</span>");
				foreach (Infragistics.WebUI.UltraWebListbar.Item item in group.Items)
				{
					writer.Write(" <a id=\"" + Server.HtmlEncode(item.Key) + "\" href=\""
						+ Server.HtmlEncode(Page.ClientScript.GetPostBackClientHyperlink(this, item.Key)) + "\">"
						+ Server.HtmlEncode(item.Text) + "</a>");
				}
			}
		}
		writer.Write("</div>");
	}

	public void RaisePostBackEvent(string eventArgument)
	{
		IListBarContenetProvider provider = Page as IListBarContenetProvider;
		Infragistics.WebUI.UltraWebListbar.Group[] groups = provider == null ? null : provider.ListbarGroups;
		if (groups == null)
			return;
		foreach (Infragistics.WebUI.UltraWebListbar.Group group in groups)
		{
			foreach (Infragistics.WebUI.UltraWebListbar.Item item in group.Items)
			{
				if (item.Key == eventArgument)
					provider.ItemClickedEventHandler(this, new Infragistics.WebUI.UltraWebListbar.WebListbarItemEvent(item));
			}
		}
	}
</script>
