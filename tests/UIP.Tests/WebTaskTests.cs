/*
 * Walks the example task through the live web application over HTTP. Each test opens a Web session
 * that logs in as admin, starts the task from UIP/Task.aspx, posts forms between views and calls
 * the behind page. It then checks the Task row with direct SQL and the state file under App_Data.
 * Web keeps the last response's path and HTML, and Post always resends the current page's
 * __VIEWSTATE, so each post must follow a load of the page whose form it submits. State files
 * appear and vanish some time after the request, so their checks go through Eventually.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Salary.Common.Context;
using Salary.Login;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// The example task (web.config graph SalaryExample) through the running web application (scripts/start.sh, /Salary/).
	/// </summary>
	public class WebTaskTests
	{
		/// <summary>
		/// The query id is sent both in the start URL and in the month form.
		/// </summary>
		private const string Query = "6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11";

		public WebTaskTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Each Web has its own HttpClient with its own cookies, so two instances are two separate
		/// sessions (used in the resume test).
		/// </summary>
		private class Web : IDisposable
		{
			public HttpClient Client = TestWeb.Client();
			public string Html = "";
			public string Url = "";

			public Web()
			{
				// The login page is read first so that the login post can carry its __VIEWSTATE.
				Get("Login.aspx");
				Post("Login.aspx", "LoginButton", "登录", "UserName", "admin", "Password", "admin");
			}

			public string Get(string url)
			{
				return Read(Client.GetAsync(url).Result);
			}

			/// <summary>Posts the current page's form back to url with the given name/value pairs.</summary>
			public string Post(string url, params string[] pairs)
			{
				Dictionary<string, string> form = new Dictionary<string, string>();
				// The __VIEWSTATE comes from the current Html ("" if the page has none); a pair
				// with the same name replaces it.
				form["__VIEWSTATE"] = Field("__VIEWSTATE");
				// Pairs alternate name, value, name, value; an odd count fails at pairs[i + 1].
				for (int i = 0; i < pairs.Length; i += 2)
					form[pairs[i]] = pairs[i + 1];
				return Read(Client.PostAsync(url, new FormUrlEncodedContent(form)).Result);
			}

			private string Read(HttpResponseMessage response)
			{
				// Url records the final address after any redirect, with "/Salary/" replaced by
				// "/", giving paths such as "/UIP/ExampleMonth.aspx?uip_taskid=…".
				Url = response.RequestMessage.RequestUri.PathAndQuery.Replace("/Salary/", "/");
				Html = response.Content.ReadAsStringAsync().Result;
				// The status is checked after the body is read, so a failure message shows the
				// page.
				Assert.True(response.IsSuccessStatusCode, Url + "\n" + Html);
				return Html;
			}

			/// <summary>Posts the current page's form to its action, resolved as a browser resolves it.</summary>
			public string PostBack(params string[] pairs)
			{
				string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value);
				// Url.Substring(1) drops the leading '/' so the page resolves under the /Salary/
				// base. The form action is then resolved against that page, so a relative action
				// such as "ExampleResult.aspx?…" lands beside it in UIP/.
				return Post(new Uri(new Uri(Client.BaseAddress, Url.Substring(1)), action).AbsoluteUri, pairs);
			}

			public string Field(string name)
			{
				return TestWeb.Field(Html, name);
			}

			/// <summary>Starts the example task; returns its id from the first view's uip_taskid.</summary>
			public string Start(string args)
			{
				// Args must start with '&' because it is appended to the query string.
				Get("UIP/Task.aspx?task=SalaryExample&queryid=" + Query + "&scope=31" + args);
				Assert.StartsWith("/UIP/ExampleMonth.aspx?uip_taskid=", Url);
				// The id is the text after the first '=', which relies on uip_taskid being the
				// only parameter in the first view's URL.
				return Url.Substring(Url.IndexOf('=') + 1);
			}

			public string Behind(string id, string command)
			{
				// Command is passed in the form "&Command=Init"; myAjaxKey is set to the task id.
				return Get("UIP/ExampleRunBehind.aspx?uip_taskid=" + id + command + "&myAjaxKey=" + id);
			}

			/// <summary>Month view -> run view -> its behind page (Init) -> result view.</summary>
			public void RunToResult(string id, string month)
			{
				Post("UIP/ExampleMonth.aspx?uip_taskid=" + id, "QueryId", Query, "Month", month, "Next", "运行");
				Assert.Equal("/UIP/ExampleRun.aspx?uip_taskid=" + id, Url);
				Assert.Contains("月份 " + month, Html);
				Assert.Contains("__myAjax.url=\"ExampleRunBehind.aspx?uip_taskid=" + id + "&Command=\"", Html);
				// Behind replaces Html with the behind page's reply, so the next assertion checks
				// that this reply links to the result view.
				Assert.Contains("<MyAjax result=\"success\">", Behind(id, "&Command=Init"));
				Assert.Contains("ExampleResult.aspx?uip_taskid=" + id, Html);
				Get("UIP/ExampleResult.aspx?uip_taskid=" + id);
			}

			public void Listbar(string id, string key)
			{
				// The listbar is driven by posting __EVENTTARGET "Layout" to the current page with
				// the command key as __EVENTARGUMENT.
				Post(Url.Substring(1), "__EVENTTARGET", "Layout", "__EVENTARGUMENT", key);
			}

			public void Dispose()
			{
				Client.Dispose();
			}
		}

		private static object Row(string id, string column)
		{
			// The row is read with a context opened on a null logon, and that context is closed
			// before the value is returned.
			Context context = new LogonContext(null, false);
			object value = context.ExecuteScalar("select " + column + " from Task where task_id=@0", id);
			context.Close();
			return value;
		}

		private static string StateFile(string id)
		{
			// State files are named by task id under Web/App_Data/UIP StatePersistence.
			return Path.Combine(TestWeb.Dir(), "App_Data", "UIP StatePersistence", id);
		}

		private static bool Eventually(Func<bool> condition)
		{
			// Tries up to 40 times, 100 ms apart (about 4 s), then checks once more and returns
			// that result.
			for (int i = 0; i < 40 && !condition(); i++)
				Thread.Sleep(100);
			return condition();
		}

		[Fact]
		public void StartCreatesTaskRowAndStateAndOpensFirstViewWithTaskArguments()
		{
			using (Web web = new Web())
			{
				// workingtime 202401 fills the Month field and becomes the task_argument text
				// "处理数据日期：2024年01月".
				string id = web.Start("&workingtime=202401");
				Assert.Contains("TaskController.suspend", web.Html);
				Assert.Equal("202401", web.Field("Month"));
				Assert.Equal(Query, web.Field("QueryId"));
				// A newly started task has task_state 1.
				Assert.Equal(1, Convert.ToInt32(Row(id, "task_state")));
				Assert.Equal("admin", Row(id, "logon"));
				Assert.Equal("处理数据日期：2024年01月", Row(id, "task_argument"));
				Assert.True(Eventually(() => File.Exists(StateFile(id))));
				// The task list shows the task's title followed by its argument text.
				Assert.Contains("示例：按月运行查询：处理数据日期：2024年01月", web.Get("UIP/Task.aspx"));

				// not mastered: no layout; no workingtime: the working date is the current month
				web.Get("UIP/ExampleMonth.aspx?uip_taskid=" + id + "&Notmastered=yes");
				// With Notmastered=yes, the page is served without the listbar.
				Assert.DoesNotContain("listbar", web.Html);
				web.Start("");
				// Without workingtime, Month defaults to today's year and month.
				Assert.Equal(DateTime.Today.ToString("yyyyMM"), web.Field("Month"));
			}
		}

		[Fact]
		public void NavigationRunsTheQueryOffersExcelAndEndEndsTheTask()
		{
			using (Web web = new Web())
			{
				string id = web.Start("");
				web.RunToResult(id, "202401");
				string link = WebUtility.HtmlDecode(Regex.Match(web.Html, "id=\"download\" href=\"([^\"]+)\"").Groups[1].Value);
				Assert.StartsWith("/Salary/Common/FileDownload.aspx?key=", link);
				byte[] xls = web.Client.GetByteArrayAsync(link).Result;
				// Compares the first four bytes of the downloaded file with a fixed signature.
				Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, new[] { xls[0], xls[1], xls[2], xls[3] });

				// Finish redirects to the task list, sets task_state to 2, removes the state file
				// and drops the id from the list.
				web.Post(web.Url.Substring(1), "Finish", "完成");
				Assert.StartsWith("/UIP/Task.aspx", web.Url);
				Assert.Equal(2, Convert.ToInt32(Row(id, "task_state")));
				Assert.True(Eventually(() => !File.Exists(StateFile(id))));
				Assert.DoesNotContain(id, web.Html);
			}
		}

		[Fact]
		public void StopAtLocalViewEndsTheTaskAndStays()
		{
			using (Web web = new Web())
			{
				string id = web.Start("");
				web.RunToResult(id, "202401");
				// Keep also ends the task (state 2) but stays on the result view and no longer
				// offers suspend.
				web.Post(web.Url.Substring(1), "Keep", "结束并留在本页");
				Assert.Equal("/UIP/ExampleResult.aspx?uip_taskid=" + id, web.Url);
				Assert.Contains("任务已结束。", web.Html);
				Assert.DoesNotContain("TaskController.suspend", web.Html);
				Assert.Equal(2, Convert.ToInt32(Row(id, "task_state")));
			}
		}

		[Fact]
		public void SuspendSavesStateAndTaskPageResumesItThenStopDeletesIt()
		{
			using (Web web = new Web())
			{
				string id = web.Start("&workingtime=202312");
				// Suspend redirects to the task list with a resume link, sets task_state to 3 and
				// writes the state file.
				web.Listbar(id, "TaskController.suspend");
				Assert.StartsWith("/UIP/Task.aspx", web.Url);
				Assert.Contains("Task.aspx?taskid=" + id, web.Html);
				Assert.Equal(3, Convert.ToInt32(Row(id, "task_state")));
				Assert.True(Eventually(() => File.Exists(StateFile(id))));

				// Resuming returns to the month view with the saved month 202312, sets the state
				// back to 1 and clears task_suspend to NULL.
				web.Get("UIP/Task.aspx?taskid=" + id);
				Assert.Equal("/UIP/ExampleMonth.aspx?uip_taskid=" + id, web.Url);
				Assert.Equal("202312", web.Field("Month"));
				Assert.Equal(1, Convert.ToInt32(Row(id, "task_state")));
				Assert.True(Row(id, "task_suspend") is DBNull);

				// Stop sets state 2 and removes the state file, after which the resume link
				// reports the task as gone.
				web.Listbar(id, "TaskController.stop");
				Assert.StartsWith("/UIP/Task.aspx", web.Url);
				Assert.Equal(2, Convert.ToInt32(Row(id, "task_state")));
				Assert.True(Eventually(() => !File.Exists(StateFile(id))));
				Assert.Contains("任务不存在或已结束。", web.Get("UIP/Task.aspx?taskid=" + id));
			}
		}

		[Fact]
		public void TaskSuspendedAtSilentViewResumesByTransferAndOtherSessionResumesActiveTask()
		{
			using (Web web = new Web())
			{
				string id = web.Start("");
				web.RunToResult(id, "202401");
				web.Listbar(id, "TaskController.suspend");
				Assert.Equal(3, Convert.ToInt32(Row(id, "task_state")));
				web.Get("UIP/Task.aspx?taskid=" + id);
				// A task suspended at the result view is resumed at the Task.aspx address itself;
				// the result is served there with no redirect.
				Assert.Equal("/UIP/Task.aspx?taskid=" + id, web.Url);
				Assert.Contains("查询结果", web.Html);
				Assert.Contains("FileDownload.aspx?key=", web.Html);
				using (Web other = new Web())
				{
					// A second session opening the run view of the now active task is shown the
					// result, and the task stays active.
					other.Get("UIP/ExampleRun.aspx?uip_taskid=" + id);
					Assert.Contains("查询结果", other.Html);
					Assert.Equal(1, Convert.ToInt32(Row(id, "task_state")));
				}
				// the resumed view's own buttons post back to it
				web.PostBack("Keep", "结束并留在本页");
				Assert.Equal("/UIP/ExampleResult.aspx?uip_taskid=" + id, web.Url);
				Assert.Contains("任务已结束。", web.Html);
			}
		}

		[Fact]
		public void BehindPageAnswersFailureAndError()
		{
			using (Web web = new Web())
			{
				string id = web.Start("");
				// Month 199001 has no data, so Init answers failure with that month in its
				// message.
				web.Post("UIP/ExampleMonth.aspx?uip_taskid=" + id, "QueryId", Query, "Month", "199001", "Next", "运行");
				Assert.Contains("<MyAjax result=\"failure\"><message>199001 没有数据。</message>", web.Behind(id, "&Command=Init"));
				// A missing Command gives failure; an unknown command gives error; an unknown task
				// id gives failure.
				Assert.Contains("<MyAjax result=\"failure\"><message>参数不全</message>", web.Behind(id, ""));
				Assert.Contains("<MyAjax result=\"error\"><message>未知的命令: Other</message>", web.Behind(id, "&Command=Other"));
				Assert.Contains("<MyAjax result=\"failure\"><message>任务不存在或已结束。</message>", web.Behind(Guid.NewGuid().ToString(), "&Command=Init"));
				// None of these answers changes the task, which stays in state 1.
				Assert.Equal(1, Convert.ToInt32(Row(id, "task_state")));
			}
		}
	}
}
