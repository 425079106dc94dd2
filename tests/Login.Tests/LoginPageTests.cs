/*
 * Drives Login.aspx and Default.aspx over HTTP through the running site, and also checks login
 * directly through LoginManager. Each form post first fetches the page, so the posted form carries
 * that page's hidden __VIEWSTATE fields. The HTTP tests use one TestWeb client per test, so login,
 * logoff and the next request go through the same client.
 */
using System.Collections.Generic;
using System.Net.Http;
using Salary.Login;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// Login through the running web application (scripts/start.sh) and through LoginManager.
	/// </summary>
	[Collection("LoginManager")]
	public class LoginPageTests
	{
		public LoginPageTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Loads Login.aspx, copies its __VIEWSTATE and __VIEWSTATEGENERATOR, and posts the user
		/// name and password with LoginButton named so the page handles it as that button's click.
		/// Returns the HTML of the response.
		/// </summary>
		private static string PostLogin(HttpClient client, string user, string password)
		{
			string page = client.GetStringAsync("Login.aspx").Result;
			var form = new FormUrlEncodedContent(new Dictionary<string, string>
			{
				{ "__VIEWSTATE", TestWeb.Field(page, "__VIEWSTATE") },
				{ "__VIEWSTATEGENERATOR", TestWeb.Field(page, "__VIEWSTATEGENERATOR") },
				{ "UserName", user },
				{ "Password", password },
				{ "LoginButton", "登录" },
			});
			return client.PostAsync("Login.aspx", form).Result.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void LoginPageShowsUserOnStartPageAndLogsOff()
		{
			using (HttpClient client = TestWeb.Client())
			{
				// After a good login the response shows the real name followed by the login name
				// in brackets.
				string start = PostLogin(client, "admin", "admin");
				Assert.Contains("系统管理员 (admin)", start);
				var form = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{ "__VIEWSTATE", TestWeb.Field(start, "__VIEWSTATE") },
					{ "LogoffButton", "退出登录" },
				});
				// The logoff post sends LogoffButton with the start page's __VIEWSTATE. The next
				// two checks expect the login form both in the reply and on a fresh GET of
				// Default.aspx.
				string after = client.PostAsync("Default.aspx", form).Result.Content.ReadAsStringAsync().Result;
				Assert.Contains("LoginButton", after);
				Assert.Contains("LoginButton", client.GetStringAsync("Default.aspx").Result);
			}
		}

		[Fact]
		public void WrongPasswordAndQuotedNameAreRefused()
		{
			using (HttpClient client = TestWeb.Client())
			{
				Assert.Contains("用户名或密码错误", PostLogin(client, "admin", "wrong"));
				// A name containing quotes and an always-true condition gets the same error as a
				// wrong password.
				Assert.Contains("用户名或密码错误", PostLogin(client, "admin' or '1'='1", "admin"));
			}
		}

		[Fact]
		public void LoginLoadsRolesAndPurviewBits()
		{
			Logon logon = LoginManager.login("admin", "admin");
			Assert.True(logon.Vertifyed);
			Assert.Equal("Default", logon.LoginClass.LoginClassName);
			Assert.Contains(logon.Roles, r => ((Salary.Purview.Role)r).ID == 1);
			// For admin, the purview bits expected are 1 and 2 set and 3 clear.
			Assert.True(logon.Purview[1]);
			Assert.True(logon.Purview[2]);
			Assert.False(logon.Purview[3]);
			Assert.True(LoginManager.CheckPasswordInLogon(logon, "admin"));
			Assert.False(LoginManager.CheckPasswordInLogon(logon, "x"));
		}
	}
}
