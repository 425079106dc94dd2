/*
 * Base page that binds an ASP.NET page to a task driven by the UIP navigation graph. On Load it
 * reads uip_taskid, finds the task's SessionMoniker, and builds a GraphNavigator and
 * SalaryController from it. When no moniker exists, the members that read task state fall back to
 * ViewState, the query string or empty results. Arguments, runtime info, execute info and the
 * indexer all prefer the controller's task state when there is one. The list bar offers suspend
 * and stop items for an active task, and clicks on them go back to the controller.
 */
namespace Salary.UIP
{
	using System;
	using System.Collections.Specialized;
	using NameValueCollection = System.Collections.Specialized.NameValueCollection;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Microsoft.ApplicationBlocks.UIProcess;
	using Infragistics.WebUI.UltraWebListbar;
	using Fetch.Common;
	using Salary.SystemFramework;
	using Salary.Common.Context;
	using Salary.Common;
	using Salary.Common.ExecuteInfo;
	using Salary.Common.Time;
	using Salary.DataAccess;
	/// <summary>
	/// 在进行Page开发时，必须继承该类．
	/// </summary>
	/// <remarks>
	/// 该类提供了Page和Controller的联系．
	/// </remarks>
	public class WebViewBase : Fetch.Common.CompressedPage, Microsoft.ApplicationBlocks.UIProcess.IView, Salary.Common.InfragisticsCom.IListBarContenetProvider, Jordao.MasterPages.IMasteredPage
	{
		
		public const string CurrentTaskKey = "CurrentTask";
		/// <summary>
		/// Set together with _controller in WebViewBase_Load. It stays null when the request has no
		/// session moniker, and Report and ReportFromClient test it before touching the controller.
		/// </summary>
		private Navigator _Navigator;

		/// <summary>
		/// Hooking Load in the constructor means Load handlers added later, including those of
		/// derived pages, run after this one. TaskId, Navigator and Controller are therefore
		/// already set when those handlers run.
		/// </summary>
		public WebViewBase()
		{
			this.Load += new EventHandler(this.WebViewBase_Load);
		}

		/// <summary>
		/// PageBase私有变量
		/// </summary>
		private SalaryController _controller = null;
		/// <summary>
		/// UIP Framework内部使用，开发人员一般不需要使用．
		/// </summary>
		public Microsoft.ApplicationBlocks.UIProcess.ControllerBase Controller 
		{
			get{ return _controller; }
		}
		
		/// <summary>
		/// PageBase私有变量
		/// </summary>
		private Microsoft.ApplicationBlocks.UIProcess.SessionMoniker _sessionMoniker = null;
		/// <summary>
		/// 获取当前任务的Id．
		/// </summary>
		public System.Guid TaskId
		{
			// Guid.Empty marks a page not bound to a task; AjaxKey in WebViewBaseForside tests for
			// exactly this.
			get
			{
				if(_sessionMoniker == null)
				{
					return Guid.Empty;
				}

				return _sessionMoniker.TaskId;
			}
		}

		/// <summary>
		/// 获取当前View的名称．
		/// </summary>
		public string ViewName
		{
			get
			{
				// Null before Load or without a moniker; otherwise the navigator maps the
				// moniker's current node to its view name.
				if(_sessionMoniker == null)
				{
					return null;
				}
				
				return Navigator.GetViewFromNode(_sessionMoniker.CurrentNodeName);
			}
		}

		/// <summary>
		/// 获取导航器(UIP Framework中概念)．
		/// </summary>
		public Microsoft.ApplicationBlocks.UIProcess.Navigator Navigator
		{
			get	{ return _Navigator; }
		}
		
		public void Enable(bool enabled)
		{
			
		}
		
		public virtual void Initialize(	TaskArgumentsHolder args
			,ViewSettings settings)
		{
			
		}
		
		/// <summary>
		/// 获取ListBar的内容
		/// </summary>
		public Group[] ListbarGroups
		{
			get
			{
				// Two cases. With task state, the task record is loaded, and only an Active task
				// gets a group whose item keys are the ones listbar_ItemClicked tests. Without
				// state, on a non-postback request carrying a GUID uip_taskid for an Active or
				// Suspended task, the request is redirected to /UIP/Task.aspx with that id;
				// passing true ends the response there. Every other path yields null.
				if(_controller != null && _controller.State != null)
				{
					SalaryTask task = new SalaryTask("",new WebContext(this),null);
					if(!task.Get(_controller.State.TaskId))
					{
						return null;
					}
					if(task._State!=(int)SalaryTask.TaskState.Active)
					{
						return null;
					}

					Group group = new Group("任务控制", "TaskController");
					group.Items.Add("暂停", "TaskController.suspend");
					group.Items.Add("停止", "TaskController.stop");
					return new Group[] {group};
				}
				if(!IsPostBack)
				{
					string taskid = Request.QueryString["uip_taskid"];
					if(PowerTools.IsGuidString(taskid))
					{
						SalaryTask task = new SalaryTask("",new WebContext(this),null);
						if(!task.Get(new System.Guid(taskid)))
						{
							return null;							
						}
						if(task._State==(int)SalaryTask.TaskState.Active || task._State == (int)SalaryTask.TaskState.Suspended)
						{
							Response.Redirect(Request.ApplicationPath.TrimEnd('/') + "/UIP/Task.aspx?taskid="+ taskid ,true);
						}
					}
				}
				return null;
			}
		}

		public ItemClickedEventHandler ItemClickedEventHandler
		{
			get
			{
				return new Infragistics.WebUI.UltraWebListbar.ItemClickedEventHandler(this.listbar_ItemClicked);
			}
		}
		
		private void WebViewBase_Load(object sender, System.EventArgs e)
		{
			// The order matters: the moniker supplies the graph name and task id, the navigator
			// supplies the controller, and the controller gets a WebContext for this page before
			// anything uses it.
			_sessionMoniker = this.GetSessionMoniker();
			if( _sessionMoniker == null )
			{
				return;
			}

			_Navigator = GetNavigator(_sessionMoniker.NavGraphName
				,_sessionMoniker.TaskId);
			_controller = (SalaryController)(_Navigator.GetController(this));
			_controller.Context = new WebContext(this,false);

			//不允许后退
			if (( Controller != null ) && (Controller.State != null  )  )
			{
			    // Registered only when task state exists. It pushes the browser forward so that
			    // Back cannot return to an earlier view of the running task.
			    this.RegisterStartupScript( "DisableHistory", "<script>window.history.forward(1);</script>" );
			}
		}

		private SessionMoniker GetSessionMoniker()
		{
			// Request[...] searches the query string, form, cookies and server variables, unlike
			// the query-string-only lookups elsewhere in this class.
			string taskid = Request["uip_taskid"];
			if( ! PowerTools.IsGuidString(taskid) )
			{
				return null;
			}

			SessionMoniker sessionMoniker = SessionMoniker.GetFromSession(new Guid(taskid));
			// With no moniker in session, the task is loaded, activated and run, yet null is still
			// returned. This request is therefore handled as unbound.
			if (sessionMoniker == null)
			{
				WebContext context = new WebContext(this.Page);
				SalaryTask task = new SalaryTask("",context,null);
				if(! task.Get( new Guid(taskid) ) )
				{
					return null;
				}
				task.Active();
				task.Run();
				return null;
			}
			return sessionMoniker;
		}
		/// <summary>
		/// 为UIP FrameWork内部使用．
		/// </summary>
		private Navigator GetNavigator(string navigationGraphName
			,System.Guid taskId)
		{
			return new GraphNavigator(navigationGraphName,taskId);
		}				
		
		/// <summary>
		/// 向UIP通知指定的事件．
		/// </summary>
		/// <param name="eventName"></param>
		/// <remarks>
		/// 导航事件必须要在导航图中定义．
		/// </remarks>
		protected void Report(String eventName)
		{
			// A non-null _Navigator implies _controller was assigned in the same Load, so this
			// check guards both. Before Load, or without a task, the event is dropped silently.
			if( _Navigator != null)
			{
				_controller.Navigate(eventName,this.Context);
			}
		}

		protected void ReportFromClient(String eventName)
		{
			if( _Navigator != null)
			{
				_controller.NavigateFromClient(eventName,this.Context,this);
			}
		}

		protected NameValueCollection GetArguments()
		{
			// Task-state arguments come first, then every query-string key overwrites or adds. The
			// URL wins on a conflict: state a=1 with query a=2 gives a=2.
			NameValueCollection arguments = null;
			if(Controller != null && Controller.State != null)
			{
				arguments = (NameValueCollection)Controller.State["TaskArgumentsHolder"];
			}
			if(arguments == null)
				arguments = new NameValueCollection();

			foreach(string key in Request.QueryString.Keys)
			{
				arguments[key] = Request.QueryString[key];
			}
			return arguments;
		}
		
		public string GetArgument(string key)
		{
			// The query string is read first. A missing or empty value falls through to the task
			// arguments, with the key lowercased before that lookup. A null or empty key yields
			// string.Empty.
			if(key != null && key != string.Empty)
			{
				string value = Request.QueryString[key];
				if(value == null || value == string.Empty)
				{
					return GetTaskArgument(key.ToLower());
				}
				else
					 return value;
			}

			return string.Empty;
		}

		
		protected string GetTaskArgument(string key)
		{
			// Returns the stored value, or string.Empty when there is no controller, no holder, or
			// no non-empty value. As a side effect, the first read of a key whose
			// TranslateArguments text is non-empty adds that text to TaskArgumentsDesc in state.
			// It then rewrites the task record's ArgumentDesc as all texts joined in insertion
			// order. Later reads of the same key skip this because of the Contains check.
			if(Controller != null && key != null && key != string.Empty)
			{
				NameValueCollection arguments = (NameValueCollection)Controller.State["TaskArgumentsHolder"];
				if(arguments != null && arguments[key] != null && arguments[key] != string.Empty)
				{
					string value = arguments[key];
					string translate = TranslateArguments(key,value);
					if(translate != string.Empty)
					{
						System.Collections.Specialized.ListDictionary dictionary 
							= (System.Collections.Specialized.ListDictionary)Controller.State["TaskArgumentsDesc"];
						if(dictionary == null)
						{
							dictionary = new System.Collections.Specialized.ListDictionary();
						}
						if(! dictionary.Contains(key))
						{
							dictionary.Add(key,translate);
						
							Controller.State["TaskArgumentsDesc"] = dictionary;
							
							// A separate context is opened just for this save and closed
							// afterwards, whether or not the task record was found.
							WebContext context = new WebContext(this.Page,true);
							SalaryTask task = new SalaryTask("",context,null);
							if(task.Get(Controller.State.TaskId))
							{
								System.Text.StringBuilder description = new System.Text.StringBuilder();
								// ListDictionary keeps insertion order. Reading workingtimefrom
								// before workingtimeto joins the two texts into a from/to range,
								// with the second one starting with 至.
								foreach(object argumentKey in dictionary.Keys)
								{
									description.Append((string)dictionary[argumentKey]);
								}
								task.ArgumentDesc = description.ToString();
								task.Save();
							}
							context.Close();
						}
					}
					return value;	
				}
			}

			return string.Empty;
		}

		public Salary.DataAccess.RuntimeInfo GetRuntimeInfo()
		{
			// When bound, the value lives in task state. Otherwise it lives in ViewState, so an
			// unbound page keeps it only across its own postbacks.
			if(Controller != null && Controller.State != null)
			{
				SalaryState state = (SalaryState) Controller.State;
				return state.GetRuntimeInfo(new WebContext(this.Page));
			}
			object info = ViewState["RuntimeInfo"];
			if(info != null)
				return (Salary.DataAccess.RuntimeInfo)info;
			return null;
		}

		public void SetRuntimeInfo(Salary.DataAccess.RuntimeInfo value)
		{
			// Writes to the same place GetRuntimeInfo reads from, keeping the two in step.
			if(Controller != null && Controller.State != null )
			{
				SalaryState state = (SalaryState) Controller.State;
				state.SetRuntimeInfo(value);
			}
			else
			{
				ViewState["RuntimeInfo"] = value;
			}
		}
		/// <summary>
		/// Per-request cache for unbound pages. Its id survives postbacks through ViewState under
		/// _eif_id.
		/// </summary>
		ExceuteInformation _eif =null;

		public ExceuteInformation GetExecuteInfo()
		{
			// When bound, returns the state's value, or one generated under the task id and stored
			// back on first use. When unbound, generates it once per request: a new GUID on the
			// first request and the ViewState id afterwards, so postbacks regenerate it under the
			// same id.
			if(Controller != null)
			{
				SalaryState state = (SalaryState) Controller.State;
				ExceuteInformation value = state.GetExecuteInfo();
				if(value == null)
				{
					WebContext context = new WebContext(this.Page);
					value = ExceuteInformation.GenerateExceuteInformation(Controller.State.TaskId.ToString(),context.Logon);
					state.SetExecuteInfo(value);
				}
				return value;
			}
			if(_eif == null)
			{
				WebContext context = new WebContext(this.Page);
				object eif_id = ViewState["_eif_id"];
				if(eif_id == null)
				{
					eif_id = Guid.NewGuid().ToString();
					_eif = ExceuteInformation.GenerateExceuteInformation((string)eif_id,context.Logon);
					ViewState["_eif_id"] = eif_id;
				}
				else
					_eif = ExceuteInformation.GenerateExceuteInformation((string)eif_id,context.Logon);
			}
			return _eif;
		}
		public void SetExecuteInfo(ExceuteInformation value)
		{
			// Bound pages store the value in task state. Unbound pages save a non-null value
			// immediately and cache it in _eif.
			if(Controller != null)
			{
				SalaryState state = (SalaryState) Controller.State;
				state.SetExecuteInfo(value);
			}
			else
			{
				if(value !=null)
					value.Save();

				_eif = value;
			}
		}

		protected void SaveState()
		{
			// Persists the task state, including values set through the indexer; does nothing when
			// the page is unbound.
			if(Controller == null || Controller.State == null)
			{
				return;
			}
			Controller.State.Save();
		}

		protected object this[string key]
		{
			// The same key goes to task state when bound and to ViewState otherwise, so derived
			// pages can store values without checking which case applies.
			get
			{
				if( Controller == null || Controller.State == null )
				{
					return ViewState[key];
				}
				return Controller.State[key];
			}
			set
			{
				if( Controller == null || Controller.State == null )
				{
					ViewState[key] = value;
				}
				else
				{
					Controller.State[key] = value;
				}
			}
		}

		protected virtual void listbar_ItemClicked(object sender, Infragistics.WebUI.UltraWebListbar.WebListbarItemEvent e)
		{
			// The keys come from ListbarGroups. Controller returns _controller, which is a
			// SalaryController, so the as-cast yields it.
			if( e.Item.Key == "TaskController.suspend" )
			{
				if(Controller != null)
					(Controller as SalaryController).SuspendTask( System.Web.HttpContext.Current );
			}
			if( e.Item.Key == "TaskController.stop" ) 
			{
				if(Controller != null)
					(Controller as SalaryController).CompleteTask(System.Web.HttpContext.Current);
			}
		}
		
		
		protected override void OnUnload(EventArgs e)
		{
			base.OnUnload (e);
		}

		protected virtual string TranslateArguments(string key,string value)
		{
			// Builds the readable text that GetTaskArgument records. workingtime and
			// workingtimefrom share the 处理数据日期 prefix, while workingtimeto starts with 至. Values
			// are parsed as yyyyMM and shown in 年/月 form. A parse result equal to the fixed
			// DateTime tested below returns an empty string, as does any other key, and then no
			// description is recorded.
			if(key.ToLower() == "workingtime")
			{
				DateTime target = DateFormat.Format(value,"yyyyMM");
				if(target == new DateTime(1900,1,1))
					return string.Empty;
				return "处理数据日期：" + DateFormat.Format(target,"yyyy年MM月");
			}
			else if(key.ToLower() == "workingtimefrom")
			{
				DateTime target = DateFormat.Format(value,"yyyyMM");
				if(target == new DateTime(1900,1,1))
					return string.Empty;
				return "处理数据日期：" + DateFormat.Format(target,"yyyy年MM月");
			}
			else if(key.ToLower() == "workingtimeto")
			{
				DateTime target = DateFormat.Format(value,"yyyyMM");
				if(target == new DateTime(1900,1,1))
					return string.Empty;
				return "至" + DateFormat.Format(target,"yyyy年MM月");
			}
			else
			{
				return string.Empty;
			}
		}

		protected virtual string TaskNodeString()
		{
			// Task id text followed directly by the current node name, with no separator; empty
			// when unbound.
			if(Controller == null || Controller.State == null )
			{
				return "";
			}
			return Controller.State.TaskId.ToString() + Controller.State.CurrentNode;
		}

		protected delegate object GetObjectDelegate(string queryKey);

		protected object GetObjectOnLoad(string queryKey,string storeKey,GetObjectDelegate gdDelegate)
		{
			// Lookup order: the query string value for queryKey; then, when bound,
			// state[storeKey], returned as-is if non-null; then the task argument for queryKey.
			// Only a key string found in the first or third step is passed to gdDelegate. Null is
			// returned when none is found.
			object target = null;
			string key = Request.QueryString[queryKey];
			if(key == null || key == string.Empty)
			{
				if(Controller != null)
				{
					if(Controller.State.Contains(storeKey))
					{
						target = Controller.State[storeKey];
					}
					if(target != null)
						return target;
				}
				key = GetTaskArgument(queryKey);
			}


			if(key == null || key == string.Empty)
				return null;
			
			return gdDelegate(key);
		}

		public TimeScope GetWorkingDate()
		{
			// Builds a month scope. The start comes from workindDate, else workindDateFrom, else
			// TimeController.CurrentDate. The end is PowerTools.LastDayOfMonth of that start.
			// GetArgument returns an empty string when nothing is found, which is what the ""
			// checks rely on.
			WebContext context = new WebContext(this.Page);
			DateTime FromTime ,ToTime ;
			string workingDate = GetArgument("workindDate");
			if(workingDate == "")
			{
				workingDate = GetArgument("workindDateFrom");
				if(workingDate == "")
				{
					FromTime = TimeController.CurrentDate(context);
				}
				else
				{
					FromTime = DateFormat.Format(workingDate,"yyyyMM");
				}
			}
			else
			{
				FromTime = DateFormat.Format(workingDate,"yyyyMM");
			}
			ToTime = PowerTools.LastDayOfMonth(FromTime);

			return new TimeScope(FromTime,ToTime,context);
		}

		public bool IsMastered()
		{
			// True unless Notmastered is exactly yes. The comparison is case-sensitive, so YES
			// still counts as mastered.
			if(GetArgument("Notmastered") != "yes")
			{
				return true;
			}
			return false;
		}

	}
}
