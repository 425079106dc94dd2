// Stand-in for the UIP application block (Microsoft.ApplicationBlocks.UIProcess), not the real library:
// the configuration section, written from the callers in Salary.UIP.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;

namespace Microsoft.ApplicationBlocks.UIProcess
{
	/// <summary>
	/// web.config 的 uipConfiguration 节:
	/// objectTypes(viewManager, state, controller, statePersistence 及其参数), views, navigationGraph(node, navigateTo).
	/// </summary>
	public class UIPConfigHandler : IConfigurationSectionHandler
	{
		public object Create(object parent, object configContext, XmlNode section)
		{
			return new UIPConfigSettings(section);
		}
	}

	public class UIPConfiguration
	{
		private static UIPConfigSettingsCollection _Config = null;

		private UIPConfiguration()
		{
		}

		public static UIPConfigSettingsCollection Config
		{
			get
			{
				if (_Config == null)
					_Config = new UIPConfigSettingsCollection((UIPConfigSettings)ConfigurationManager.GetSection("uipConfiguration"));
				return _Config;
			}
		}
	}

	/// <summary>
	/// 按导航图名取其配置.
	/// </summary>
	public class UIPConfigSettingsCollection
	{
		private UIPConfigSettings _Settings;

		internal UIPConfigSettingsCollection(UIPConfigSettings settings)
		{
			_Settings = settings;
		}

		public UIPConfigSettings this[string navGraphName]
		{
			get { return _Settings.GetNavigationGraphSettings(navGraphName) == null ? null : _Settings; }
		}
	}

	public class UIPConfigSettings
	{
		private Hashtable _Graphs = new Hashtable();
		private Hashtable _Views = new Hashtable();
		private Hashtable _Types = new Hashtable();

		internal UIPConfigSettings(XmlNode section)
		{
			foreach (XmlNode node in section.SelectNodes("objectTypes/*"))
			{
				_Types[node.Name + ":" + Attr(node, "name")] = node;
			}
			foreach (XmlNode node in section.SelectNodes("views/view"))
			{
				ViewSettings view = new ViewSettings(node);
				_Views[view.Name] = view;
			}
			foreach (XmlNode node in section.SelectNodes("navigationGraph"))
			{
				NavigationGraphSettings graph = new NavigationGraphSettings(node, this);
				_Graphs[graph.Name] = graph;
			}
		}

		public NavigationGraphSettings GetNavigationGraphSettings(string navGraphName)
		{
			return (NavigationGraphSettings)_Graphs[navGraphName];
		}

		public ViewSettings GetViewSettingsFromName(string viewName)
		{
			return (ViewSettings)_Views[viewName];
		}

		/// <summary>
		/// 按页面路径(不计大小写与查询串)找视图.
		/// </summary>
		public ViewSettings GetViewSettingsFromType(string viewType)
		{
			foreach (ViewSettings view in _Views.Values)
			{
				string type = view.Type.Split('?')[0].TrimStart('~', '/');
				if (string.Compare(type, viewType.TrimStart('~', '/'), true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					return view;
			}
			return null;
		}

		/// <summary>
		/// objectTypes 中 kind 类、名为 name 的项.
		/// </summary>
		internal XmlNode GetObjectType(string kind, string name)
		{
			return (XmlNode)_Types[kind + ":" + name];
		}

		internal static string Attr(XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes[name];
			return attr == null ? null : attr.Value;
		}
	}

	public class NavigationGraphSettings
	{
		private UIPConfigSettings _Owner;
		private string _Name;
		private string _Description;
		private string _StartNode;
		private string _EndView;
		private XmlNode _Node;
		private Hashtable _Nodes = new Hashtable();

		internal NavigationGraphSettings(XmlNode node, UIPConfigSettings owner)
		{
			_Owner = owner;
			_Node = node;
			_Name = UIPConfigSettings.Attr(node, "name");
			_Description = UIPConfigSettings.Attr(node, "description");
			_StartNode = UIPConfigSettings.Attr(node, "startNode");
			_EndView = UIPConfigSettings.Attr(node, "endView");
			foreach (XmlNode child in node.SelectNodes("node"))
			{
				NodeSettings ns = new NodeSettings(child);
				_Nodes[ns.Name] = ns;
			}
		}

		internal string Name
		{
			get { return _Name; }
		}

		internal string Description
		{
			get { return _Description; }
		}

		internal string StartNode
		{
			get { return _StartNode; }
		}

		public string EndView
		{
			get { return _EndView; }
		}

		public NodeSettings this[string nodeName]
		{
			get { return (NodeSettings)_Nodes[nodeName]; }
		}

		private Type GetType(string kind)
		{
			XmlNode node = _Owner.GetObjectType(kind, UIPConfigSettings.Attr(_Node, kind));
			return Type.GetType(UIPConfigSettings.Attr(node, "type"), true);
		}

		internal IViewManager CreateViewManager()
		{
			return (IViewManager)Activator.CreateInstance(GetType("viewManager"));
		}

		internal ControllerBase CreateController(Navigator navigator)
		{
			return (ControllerBase)Activator.CreateInstance(GetType("controller"), new object[] { navigator });
		}

		/// <summary>
		/// 新建状态保存器, 并以 statePersistence 项的其余属性(如 path)初始化.
		/// </summary>
		internal IStatePersistence CreateStatePersistence()
		{
			XmlNode node = _Owner.GetObjectType("statePersistence", UIPConfigSettings.Attr(_Node, "statePersistence"));
			IStatePersistence persistence = (IStatePersistence)Activator.CreateInstance(Type.GetType(UIPConfigSettings.Attr(node, "type"), true));
			NameValueCollection parameters = new NameValueCollection();
			foreach (XmlAttribute attr in node.Attributes)
			{
				if (attr.Name != "name" && attr.Name != "type")
					parameters[attr.Name] = attr.Value;
			}
			persistence.Init(parameters);
			return persistence;
		}

		internal State CreateState(Guid taskId, IStatePersistence persistence)
		{
			return (State)Activator.CreateInstance(GetType("state"), new object[] { taskId, _Name, _StartNode, "", persistence });
		}
	}

	public class NodeSettings
	{
		private string _Name;
		private string _View;
		private string _QueryString;
		private Hashtable _NavigateTo = new Hashtable();

		internal NodeSettings(XmlNode node)
		{
			_Name = UIPConfigSettings.Attr(node, "name");
			_View = UIPConfigSettings.Attr(node, "view");
			_QueryString = UIPConfigSettings.Attr(node, "queryString");
			if (_QueryString == null)
				_QueryString = string.Empty;
			foreach (XmlNode child in node.SelectNodes("navigateTo"))
			{
				_NavigateTo[UIPConfigSettings.Attr(child, "navigateValue")] = new NavigateToSettings(UIPConfigSettings.Attr(child, "node"));
			}
		}

		internal string Name
		{
			get { return _Name; }
		}

		public string View
		{
			get { return _View; }
		}

		public string QueryString
		{
			get { return _QueryString; }
		}

		public NavigateToSettings this[string navigateValue]
		{
			get { return (NavigateToSettings)_NavigateTo[navigateValue]; }
		}
	}

	public class NavigateToSettings
	{
		private string _Node;

		internal NavigateToSettings(string node)
		{
			_Node = node;
		}

		public string Node
		{
			get { return _Node; }
		}
	}

	public class ViewSettings
	{
		private string _Name;
		private string _Type;
		private bool _Silence;

		internal ViewSettings(XmlNode node)
		{
			_Name = UIPConfigSettings.Attr(node, "name");
			_Type = UIPConfigSettings.Attr(node, "type");
			_Silence = UIPConfigSettings.Attr(node, "silence") == "true";
		}

		public string Name
		{
			get { return _Name; }
		}

		/// <summary>
		/// 视图页面, 相对于应用程序根.
		/// </summary>
		public string Type
		{
			get { return _Type; }
		}

		/// <summary>
		/// 静默视图用 Server.Transfer 打开.
		/// </summary>
		public bool Silence
		{
			get { return _Silence; }
		}
	}
}
