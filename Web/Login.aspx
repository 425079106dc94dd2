<%@ Page Language="C#" %>
<%@ Import Namespace="Salary.Login" %>
<script runat="server">
	void LoginButton_Click(object sender, EventArgs e)
	{
		Logon logon = LoginManager.login(UserName.Text, Password.Text);
		if (logon != null && logon.Vertifyed)
		{
			Session[Salary.Common.Context.WebContext.LogonKey] = logon;
			Response.Redirect("Default.aspx");
		}
		else
			Message.Text = "用户名或密码错误";
	}
</script>
<html>
<head><title>登录</title></head>
<body>
<form id="Form1" runat="server">
	<p>用户名 <asp:TextBox ID="UserName" runat="server" /></p>
	<p>密码 <asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
	<p><asp:Button ID="LoginButton" runat="server" Text="登录" OnClick="LoginButton_Click" /></p>
	<p><asp:Label ID="Message" runat="server" ForeColor="Red" /></p>
</form>
</body>
</html>
