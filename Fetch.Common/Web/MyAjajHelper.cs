/*
 * Serves one request of a small XML-based Ajax exchange. The constructor reads the caller's
 * parameters and settles a key id, taken from the starting page, from the client's myAjaxKey or
 * from a new Guid. It then passes on the Command and loads the per-key Hashtable from the cache or
 * from a binary file under tempPath. Handlers read and write entries by name, queue scripts and
 * set a result. Save must be called to keep the store, and Write sends the MyAjax XML back through
 * the caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web.Caching;
using System.Web.UI;
using System.Xml;

namespace Fetch.Common
{
	/// <summary>
	/// Ajax的服务端帮手．
	/// 前台页面(IMyAjaxBeginCaller)建立帮手，得到keyId，客户端脚本MyAjax(/aspnet_client/fetch/myajax.js)
	/// 带着Command、Param、myAjaxKey请求后台页面；后台页面用帮手取命令和参数，放要执行的脚本，
	/// 设置结果，最后Write()输出XML：
	/// &lt;MyAjax result="success|failure|error"&gt;&lt;message/&gt;&lt;detail/&gt;&lt;script/&gt;...&lt;/MyAjax&gt;
	/// 同一keyId的数据存于Cache，并存于tempPath下的文件.
	/// </summary>
	public class MyAjajHelper
	{
		private const string ScriptFile = "/aspnet_client/fetch/myajax.js";

		private IMyAjaxCaller caller;
		private string tempPath;
		private System.Collections.Specialized.NameValueCollection param;
		private Hashtable store;
		private ArrayList scripts = new ArrayList();
		private string result = "";
		private string message = "";
		private string detail = "";
		private string _keyId;

		public MyAjajHelper(IMyAjaxCaller caller, string tempPath)
		{
			this.caller = caller;
			this.tempPath = tempPath;
			param = caller.GetCommandParam();

			IMyAjaxBeginCaller begin = caller as IMyAjaxBeginCaller;
			if (begin != null)
			{
				// A starting page supplies its own key, and when it is a Page it also gets the
				// client script linked once.
				_keyId = begin.AjaxKey.ToString();
				if (caller is Page)
					WebPowerTools.RegistScriptFile((Page)caller, ScriptFile);
			}
			else if (PowerTools.IsGuidString(param["myAjaxKey"]))
				_keyId = new Guid(param["myAjaxKey"]).ToString();
			else
				_keyId = Guid.NewGuid().ToString();

			// The indexer returns null when Command is absent, and that null is passed on
			// unchanged.
			caller.SetCommand(param["Command"]);
			Load();
		}

		/// <summary>
		/// 客户端数据的关键值
		/// </summary>
		public string keyId
		{
			get { return _keyId; }
		}

		/// <summary>
		/// 同一keyId的数据
		/// </summary>
		public object this[string key]
		{
			get { return store[key]; }
			// Changes stay in memory until Save. When the store came from the cache it is the
			// cached object itself, so it is changed in place.
			set { store[key] = value; }
		}

		/// <summary>
		/// 客户端Command的参数
		/// </summary>
		public string GetCommandParam()
		{
			return param["Param"];
		}

		/// <summary>
		/// 成功返回后客户端执行的脚本
		/// </summary>
		public void PutScript(string script)
		{
			scripts.Add(script);
		}

		public void SetSuccess()
		{
			result = "success";
		}

		public void SetFailur(string message)
		{
			result = "failure";
			this.message = message;
		}

		public void SetError(string message, string detail)
		{
			result = "error";
			this.message = message;
			this.detail = detail;
		}

		private string CacheKey
		{
			get { return "MyAjax:" + _keyId; }
		}

		private string FileName
		{
			get { return Path.Combine(tempPath, _keyId + ".myajax"); }
		}

		private void Load()
		{
			// The cache is checked first. The file is read only when the cache entry is missing,
			// for example after the 20-minute sliding expiry, and a missing file gives an empty
			// store.
			store = caller.GetCache()[CacheKey] as Hashtable;
			if (store != null)
				return;
			store = new Hashtable();
			if (File.Exists(FileName))
			{
				using (FileStream fs = File.OpenRead(FileName))
					store = (Hashtable)new BinaryFormatter().Deserialize(fs);
			}
		}

		/// <summary>
		/// 保存数据
		/// </summary>
		public void Save()
		{
			// The cache entry expires after 20 idle minutes, but nothing here deletes the file, so
			// a later Load can still restore the data from disk.
			caller.GetCache().Insert(CacheKey, store, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));
			Directory.CreateDirectory(tempPath);
			using (FileStream fs = File.Create(FileName))
				new BinaryFormatter().Serialize(fs, store);
		}

		/// <summary>
		/// 向客户端输出结果
		/// </summary>
		public void Write()
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			// XmlWriter escapes message, detail and scripts as element text. When no Set method
			// was called, result stays empty and the attribute is written as an empty string.
			using (XmlWriter w = XmlWriter.Create(sb, settings))
			{
				w.WriteStartElement("MyAjax");
				w.WriteAttributeString("result", result);
				w.WriteElementString("message", message);
				w.WriteElementString("detail", detail);
				foreach (string s in scripts)
					w.WriteElementString("script", s);
				w.WriteEndElement();
			}
			caller.Write(sb.ToString());
		}
	}
}
