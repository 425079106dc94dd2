using System;
using System.Collections;
using System.Data;

namespace Salary.Common.Enum
{
	/// <summary>
	/// 枚举: 把保存的代码解码为显示的名称.
	/// </summary>
	[Serializable]
	public class Enum
	{
		protected internal Hashtable m_Items = new Hashtable();

		public Enum()
		{
		}

		/// <summary>
		/// 代码对应的名称; 没有时为 "".
		/// </summary>
		public string GetByKey(string key)
		{
			if (key == null || !m_Items.ContainsKey(key))
				return "";
			return (string)m_Items[key];
		}

		/// <summary>
		/// 读入 sql (参数 @0, @1, ... 依次为 values) 的结果: 第 0 列为代码, 第 1 列为名称.
		/// </summary>
		protected internal static Hashtable Load(string sql, Salary.Common.Context.Context context, params object[] values)
		{
			Hashtable items = new Hashtable();
			context.ExecuteReader(sql, values);
			IDataReader idr = context.Reader;
			while (idr.Read())
				items[Convert.ToString(idr.GetValue(0)).Trim()] = idr.IsDBNull(1) ? "" : idr.GetString(1);
			idr.Close();
			return items;
		}
	}

	/// <summary>
	/// 代理枚举: 代码的名称随另一列 (代理键) 而不同, 须先以 SetProxyKey 选定代理键才能解码.
	/// </summary>
	[Serializable]
	public class ProxyEnum : Enum
	{
		private int _EnumID;
		//已读入的各代理键的项目
		private Hashtable _Proxies = new Hashtable();

		protected ProxyEnum()
		{
		}

		internal ProxyEnum(int enumId)
		{
			_EnumID = enumId;
		}

		/// <summary>
		/// 选定代理键; 该键下没有项目时返回 false.
		/// </summary>
		public bool SetProxyKey(string proxyKey, Salary.Common.Context.Context context)
		{
			if (proxyKey == null)
				return false;
			proxyKey = proxyKey.Trim();
			Hashtable items = (Hashtable)_Proxies[proxyKey];
			if (items == null)
			{
				items = LoadProxy(proxyKey, context);
				_Proxies[proxyKey] = items;
			}
			m_Items = items;
			return items.Count > 0;
		}

		/// <summary>
		/// 读入一个代理键下的项目.
		/// </summary>
		protected virtual Hashtable LoadProxy(string proxyKey, Salary.Common.Context.Context context)
		{
			return Load("select item_key,item_name from enumitem where enum_id=@0 and proxy_key=@1", context, _EnumID, proxyKey);
		}
	}

	/// <summary>
	/// 枚举的读取: 表 enumitem (enum_id, proxy_key, item_key, item_name); proxy_key 非空的是代理枚举.
	/// </summary>
	public class EnumDataAccess
	{
		/// <summary>
		/// 读入枚举; 没有这个枚举时为 null. -1, -2 (单位, 部门) 不在此读取.
		/// </summary>
		public static Enum GetEnumByID(int enumId, Salary.Common.Context.Context context)
		{
			object proxies = context.ExecuteScalar("select count(*) from enumitem where enum_id=@0 and proxy_key<>''", enumId);
			if (Convert.ToInt32(proxies) > 0)
				return new ProxyEnum(enumId);
			Enum e = new Enum();
			e.m_Items = Enum.Load("select item_key,item_name from enumitem where enum_id=@0 and proxy_key=''", context, enumId);
			if (e.m_Items.Count == 0)
				return null;
			return e;
		}
	}
}
