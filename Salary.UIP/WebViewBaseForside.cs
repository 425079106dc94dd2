/*
 * Front-page base that pairs a task-bound WebViewBase page with a behind page answering its MyAjax
 * commands. On Load it creates and saves a MyAjajHelper. It then registers a startup script that
 * points a MyAjax object at behindUrl, passing the current uip_taskid and the helper's key, and
 * immediately issues the Init command. Its IMyAjaxCaller members return null, do nothing, or pass
 * the query string and cache through.
 */
using System;
using System.Collections.Specialized;
using Fetch.Common;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Salary.SystemFramework;

namespace Salary.UIP
{
	/// <summary>
	/// 该类为封装了框架特性的一个封装．
	/// </summary>
	public abstract class WebViewBaseForside : WebViewBase, Fetch.Common.IMyAjaxBeginCaller, Fetch.Common.IMyAjaxCaller
	{
		/// <summary>
		/// 返回相应该前台页面相应的后台处理的页面．
		/// </summary>
		public abstract string behindUrl { get;}
		/// <summary>
		/// 返回Ajax调用者的名称
		/// </summary>
		public abstract string CallerName { get;}
		
		
		public  WebViewBaseForside()
		{
			// Added after WebViewBase's own handler, so the base Load has already bound the task
			// when this handler runs.
			this.Load += new EventHandler(this.WebViewBaseForside_Load);
		}

		protected MyAjajHelper helper = null;

		private void WebViewBaseForside_Load(object sender, System.EventArgs e)
		{
			helper = new MyAjajHelper(this,Salary.SystemFramework.ApplicationConfiguration.ApplicationFilePath+"\\Temp");
			helper.Save();

			//页面加载时，开始异步处理．
			string taskid = Request.QueryString["uip_taskid"];
			if(taskid == null)
				taskid = "";
			// The id is URL-encoded for the query string, then escaped for the JavaScript string
			// literal it is placed in. A missing id becomes empty.
			taskid = HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(taskid));
			this.RegisterStartupScript("HelperKey", 
				String.Format( 
				@"
				<script>
					var __myAjax=new MyAjax(""__myAjax"");
					__myAjax.url=""{1}?uip_taskid={0}&Command="";
					__myAjax.myAjaxKey='" + helper.keyId +@"';__myAjax.Command('Init','','正在加载数据，请稍侯。');</script>",taskid,behindUrl )
				);

		}


		#region IMyAjaxBeginCaller

		public string FileDownloadUrl(string srcfile,string fname)
		{
			return null;
		}
		/// <summary>
		/// done nothing
		/// </summary>
		/// <param name="xml"></param>
		public void Write(string xml)
		{
			
		}
		/// <summary>
		/// 从Application中获取缓冲
		/// </summary>
		public System.Web.Caching.Cache GetCache()
		{
			return this.Cache;
		}
		/// <summary>
		/// 从Request.QueryString中获取必须的参数
		/// </summary>
		public System.Collections.Specialized.NameValueCollection GetCommandParam()
		{
			return Request.QueryString;
		}

		/// <summary>
		/// 从WebViewBase调用，
		/// 在异步处理程序中，可以通过该内容获取相应的命令定义．
		/// 该方法为由IMyAjaxCaller接口方法．
		/// </summary>
		public void SetCommand(string cmd)
		{
		}

		public Guid AjaxKey
		{
			// Returns the stable task id when bound. Otherwise every read returns a new GUID, so
			// two reads on an unbound page differ.
			get
			{
				if(TaskId != Guid.Empty)
					return TaskId;
				return System.Guid.NewGuid();
			}
		}
		#endregion
	}

	/// <summary>
	///	本类为流程状态的定义
	/// </summary>
	public enum TaskState
	{
		/// <summary>
		/// 可执行的
		/// </summary>
		normal=1,
		/// <summary>
		/// 已经完成的
		/// </summary>
		finish=2,
		/// <summary>
		/// 挂起的，需要恢复
		/// </summary>
		suspend=3,
		/// <summary>
		/// 失败，需要恢复
		/// </summary>
		fail=4,
		/// <summary>
		/// 系统管理员功能
		/// </summary>
		systemManage =5
	}
}
