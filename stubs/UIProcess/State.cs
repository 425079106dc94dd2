// Stand-in for the UIP application block (Microsoft.ApplicationBlocks.UIProcess), not the real library:
// task state, its cache and persistence, written from the callers in Salary.UIP.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Microsoft.ApplicationBlocks.UIProcess
{
	/// <summary>
	/// 保存任务状态的接口.
	/// </summary>
	public interface IStatePersistence
	{
		void Init(NameValueCollection statePersistenceParameters);
		void Save(State state);
		State Load(Guid taskId);
		void Remove(Guid taskId);
	}

	/// <summary>
	/// 一个任务的状态: 导航位置和数据包; 通过配置的 IStatePersistence 保存与删除.
	/// </summary>
	[Serializable]
	public class State : ISerializable
	{
		private Guid _TaskId = Guid.Empty;
		private string _NavigationGraph;
		private string _CurrentNode;
		private string _NavigateValue;
		private Hashtable _Bag = new Hashtable();
		[NonSerialized]
		private IStatePersistence _Persistence;

		public State()
		{
		}

		public State(IStatePersistence statePersistenceProvider)
		{
			_Persistence = statePersistenceProvider;
		}

		public State(Guid taskId)
		{
			_TaskId = taskId;
		}

		public State(Guid taskId, string navGraph) : this(taskId)
		{
			_NavigationGraph = navGraph;
		}

		public State(Guid taskId, string navGraph, string currentView) : this(taskId, navGraph)
		{
			_CurrentNode = currentView;
		}

		public State(Guid taskId, string navigationGraph, string currentView, string navigateValue, IStatePersistence statePersistence)
			: this(taskId, navigationGraph, currentView)
		{
			_NavigateValue = navigateValue;
			_Persistence = statePersistence;
		}

		protected State(SerializationInfo info, StreamingContext context)
		{
			_TaskId = new Guid(info.GetString("TaskId"));
			_NavigationGraph = info.GetString("NavigationGraph");
			_CurrentNode = info.GetString("CurrentNode");
			_NavigateValue = info.GetString("NavigateValue");
			_Bag = (Hashtable)info.GetValue("Bag", typeof(Hashtable));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("TaskId", _TaskId.ToString());
			info.AddValue("NavigationGraph", _NavigationGraph);
			info.AddValue("CurrentNode", _CurrentNode);
			info.AddValue("NavigateValue", _NavigateValue);
			info.AddValue("Bag", _Bag);
		}

		public object this[string key]
		{
			get { return _Bag[key]; }
			set { _Bag[key] = value; }
		}

		public bool Contains(string key)
		{
			return _Bag.Contains(key);
		}

		public Guid TaskId
		{
			get { return _TaskId; }
		}

		public string NavigationGraph
		{
			get { return _NavigationGraph; }
		}

		public string CurrentNode
		{
			get { return _CurrentNode; }
		}

		internal void MoveTo(string node, string navigateValue)
		{
			_CurrentNode = node;
			_NavigateValue = navigateValue;
		}

		internal IStatePersistence Persistence
		{
			set { _Persistence = value; }
		}

		public void Save()
		{
			if (_Persistence != null)
				_Persistence.Save(this);
		}

		/// <summary>
		/// 删除保存的状态, 并移出缓存.
		/// </summary>
		public void Delete()
		{
			StateCache.RemoveFromCache(_TaskId);
			if (_Persistence != null)
				_Persistence.Remove(_TaskId);
		}
	}

	/// <summary>
	/// 进程内正在使用的任务状态, 按任务号.
	/// </summary>
	public class StateCache
	{
		private static Hashtable _States = Hashtable.Synchronized(new Hashtable());

		private StateCache()
		{
		}

		public static State LoadFromCache(Guid taskId)
		{
			return (State)_States[taskId];
		}

		public static void RemoveFromCache(Guid taskId)
		{
			_States.Remove(taskId);
		}

		internal static void PutInCache(State state)
		{
			_States[state.TaskId] = state;
		}
	}

	public class StateFactory
	{
		private StateFactory()
		{
		}

		/// <summary>
		/// 先取缓存中的状态, 否则由导航图配置的 IStatePersistence 读入.
		/// </summary>
		public static State Load(string navGraph, Guid taskId)
		{
			State state = StateCache.LoadFromCache(taskId);
			if (state != null)
				return state;
			IStatePersistence persistence = UIPConfiguration.Config[navGraph].GetNavigationGraphSettings(navGraph).CreateStatePersistence();
			state = persistence.Load(taskId);
			state.Persistence = persistence;
			StateCache.PutInCache(state);
			return state;
		}

		/// <summary>
		/// 新任务的状态, 位于导航图的开始节点.
		/// </summary>
		internal static State Create(string navGraph, Guid taskId)
		{
			NavigationGraphSettings settings = UIPConfiguration.Config[navGraph].GetNavigationGraphSettings(navGraph);
			State state = settings.CreateState(taskId, settings.CreateStatePersistence());
			StateCache.PutInCache(state);
			return state;
		}
	}
}
