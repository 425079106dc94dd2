// Stand-in for the UIP application block (Microsoft.ApplicationBlocks.UIProcess), not the real library:
// tasks, navigation, controllers and views, written from the callers in Salary.UIP.
using System;
using System.Collections;
using System.Web;
using System.Web.UI;

namespace Microsoft.ApplicationBlocks.UIProcess
{
	/// <summary>
	/// 由导航启动的任务: Get 为空时 Create 得到新的任务号.
	/// </summary>
	public interface ITask
	{
		void Create(Guid taskId);
		Guid Get();
		TaskArgumentsHolder Argument { get; }
	}

	public interface IView
	{
		Navigator Navigator { get; }
	}

	public interface IViewManager
	{
		void ActivateNode(string previousNode, string node, Navigator navigator);
		void ActivateNode(string previousNode, string node, Navigator navigator, TaskArgumentsHolder args);
		string GetCommandUri(string previousNode, string node, Navigator navigator);
	}

	public class TaskArgumentsHolder
	{
		private object _TaskArguments;

		public TaskArgumentsHolder(Guid taskId, string navigationGraph, object taskArguments)
		{
			_TaskArguments = taskArguments;
		}

		public object TaskArguments
		{
			get { return _TaskArguments; }
		}
	}

	/// <summary>
	/// ASP.NET 会话中记下的任务位置(导航图, 当前节点, 任务号).
	/// </summary>
	[Serializable]
	public class SessionMoniker
	{
		private const string KeyPrefix = "UIP.SessionMoniker.";
		private string _NavGraphName;
		private string _CurrentNodeName;
		private Guid _TaskId;

		public SessionMoniker(string navGraphName, string currentNodeName, Guid taskId)
		{
			_NavGraphName = navGraphName;
			_CurrentNodeName = currentNodeName;
			_TaskId = taskId;
		}

		public Guid TaskId
		{
			get { return _TaskId; }
		}

		public string NavGraphName
		{
			get { return _NavGraphName; }
		}

		public string CurrentNodeName
		{
			get { return _CurrentNodeName; }
		}

		public void StoreInSession()
		{
			HttpContext.Current.Session[KeyPrefix + _TaskId.ToString()] = this;
		}

		public void RemoveFromSession()
		{
			HttpContext.Current.Session.Remove(KeyPrefix + _TaskId.ToString());
		}

		public static SessionMoniker GetFromSession(Guid taskId)
		{
			return (SessionMoniker)HttpContext.Current.Session[KeyPrefix + taskId.ToString()];
		}

		public static SessionMoniker[] GetAllFromSession()
		{
			ArrayList result = new ArrayList();
			foreach (string key in HttpContext.Current.Session.Keys)
			{
				if (key.StartsWith(KeyPrefix))
					result.Add(HttpContext.Current.Session[key]);
			}
			return (SessionMoniker[])result.ToArray(typeof(SessionMoniker));
		}
	}

	/// <summary>
	/// 按导航图在节点间移动一个任务的状态, 由视图管理器打开节点的视图.
	/// </summary>
	public class Navigator
	{
		private string _Name;
		private State _State;
		private ControllerBase _Controller;

		internal Navigator(string name, State state)
		{
			_Name = name;
			_State = state;
		}

		public string Name
		{
			get { return _Name; }
		}

		public State CurrentState
		{
			get { return _State; }
		}

		internal NavigationGraphSettings Settings
		{
			get { return UIPConfiguration.Config[_Name].GetNavigationGraphSettings(_Name); }
		}

		/// <summary>
		/// 本导航器的控制器(配置的 controller 类型), 每个导航器一个.
		/// </summary>
		public ControllerBase GetController(IView view)
		{
			if (_Controller == null)
				_Controller = Settings.CreateController(this);
			return _Controller;
		}

		public string GetViewFromNode(string nodeName)
		{
			NodeSettings node = Settings[nodeName];
			return node == null ? null : node.View;
		}

		/// <summary>
		/// 按当前节点的 navigateTo 移到下一节点并保存状态; 返回原节点.
		/// </summary>
		internal string MoveTo(string navigateValue)
		{
			string previous = _State.CurrentNode;
			_State.MoveTo(Settings[previous][navigateValue].Node, navigateValue);
			_State.Save();
			return previous;
		}

		internal void Navigate(string navigateValue)
		{
			string previous = MoveTo(navigateValue);
			Settings.CreateViewManager().ActivateNode(previous, _State.CurrentNode, this);
		}

		/// <summary>
		/// 移到下一节点, 由浏览器端脚本打开其视图.
		/// </summary>
		public void NavigateFromClient(string navigateValue, Page page)
		{
			string url = NavigateUrl(navigateValue);
			page.ClientScript.RegisterStartupScript(typeof(Navigator), "UIP.Navigate", "<script>window.location.href='" + url + "';</script>");
		}

		internal string NavigateUrl(string navigateValue)
		{
			string previous = MoveTo(navigateValue);
			return Settings.CreateViewManager().GetCommandUri(previous, _State.CurrentNode, this);
		}

		/// <summary>
		/// 进入开始节点.
		/// </summary>
		internal void Enter(TaskArgumentsHolder args)
		{
			_State.MoveTo(Settings.StartNode, null);
			_State.Save();
			Settings.CreateViewManager().ActivateNode(null, _State.CurrentNode, this, args);
		}

		/// <summary>
		/// 回到状态所在的节点.
		/// </summary>
		internal void Resume()
		{
			Settings.CreateViewManager().ActivateNode(null, _State.CurrentNode, this);
		}
	}

	public class GraphNavigator : Navigator
	{
		/// <summary>
		/// 只读导航图配置, 不带任务.
		/// </summary>
		public GraphNavigator(string navigationGraphName) : base(navigationGraphName, null)
		{
		}

		/// <summary>
		/// 带任务的导航器: 状态取自缓存或保存处.
		/// </summary>
		public GraphNavigator(string navigationGraphName, Guid taskId)
			: base(navigationGraphName, StateFactory.Load(navigationGraphName, taskId))
		{
		}

		public string Description
		{
			get { return Settings.Description; }
		}

		/// <summary>
		/// 移到下一节点, 返回其视图的地址.
		/// </summary>
		public string NavigateFromClientUrl(string navigateValue)
		{
			return NavigateUrl(navigateValue);
		}
	}

	/// <summary>
	/// 任务的控制器: 进入、导航、挂起、完成.
	/// </summary>
	public class ControllerBase
	{
		private Navigator _Navigator;

		public ControllerBase(Navigator navigator)
		{
			_Navigator = navigator;
		}

		public Navigator Navigator
		{
			get { return _Navigator; }
		}

		public State State
		{
			get { return _Navigator.CurrentState; }
		}

		public virtual void EnterTask(TaskArgumentsHolder taskArguments)
		{
			_Navigator.Enter(taskArguments);
		}

		public void Navigate(string navigateValue)
		{
			_Navigator.Navigate(navigateValue);
		}

		/// <summary>
		/// 保存状态以便恢复, 并移出缓存.
		/// </summary>
		public void SuspendTask()
		{
			State.Save();
			StateCache.RemoveFromCache(State.TaskId);
		}

		/// <summary>
		/// 任务结束: 删除其状态.
		/// </summary>
		public void CompleteTask()
		{
			State.Delete();
		}
	}

	public class UIPManager
	{
		private UIPManager()
		{
		}

		/// <summary>
		/// task.Get() 为空时: 建状态, task.Create(新任务号), 由控制器进入开始节点;
		/// 否则读入该任务的状态并回到其节点.
		/// </summary>
		public static void StartNavigationTask(string navigationGraph, ITask task)
		{
			Guid taskId = task.Get();
			if (taskId == Guid.Empty)
			{
				taskId = Guid.NewGuid();
				StateFactory.Create(navigationGraph, taskId);
				task.Create(taskId);
				GraphNavigator navigator = new GraphNavigator(navigationGraph, taskId);
				navigator.GetController(null).EnterTask(task.Argument);
			}
			else
			{
				new GraphNavigator(navigationGraph, taskId).Resume();
			}
		}
	}
}
