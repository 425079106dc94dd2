/*
 * Holds a logged-on account's login and real names, a 248-bit permission set indexed by permission
 * ID, and string extension properties. The class is marked Serializable.
 */
using System;
using System.Collections;
using System.Text;

namespace Salary.Common.Context
{
	/// <summary>
	/// 登录账户的基类: 登录名, 姓名, 扩展属性和权限位.
	/// </summary>
	[Serializable]
	public class LogonBase
	{
		protected string m_strLoginName;
		protected string m_strRealName;
		protected string m_strLoginClassName;
		protected Hashtable m_hsExtProp;
		private BitArray _Purview = new BitArray(248);

		public string LoginName
		{
			get { return m_strLoginName; }
		}

		public string RealName
		{
			get { return m_strRealName; }
		}

		/// <summary>
		/// 权限位, 以权限 ID 为下标.
		/// </summary>
		public BitArray Purview
		{
			get { return _Purview; }
			set { _Purview = value; }
		}

		/// <summary>
		/// 扩展属性, 没有时为 null.
		/// </summary>
		public object this[string name]
		{
			get { return m_hsExtProp == null ? null : m_hsExtProp[name]; }
		}

		/// <summary>
		/// 从 "名=值;名=值" 读入扩展属性.
		/// </summary>
		public void SetExtPropsFromString(string ext)
		{
			// The table is replaced, not merged. After any call, even with null, the indexer
			// returns null for unknown names instead of failing.
			m_hsExtProp = new Hashtable();
			if (ext == null)
				return;
			foreach (string pair in ext.Split(';'))
			{
				// Only the first '=' splits a pair, and a pair with no name is skipped:
				// "a=1=2;=x;b" yields only a mapped to "1=2".
				int i = pair.IndexOf('=');
				if (i > 0)
					m_hsExtProp[pair.Substring(0, i)] = pair.Substring(i + 1);
			}
		}

		/// <summary>
		/// 扩展属性写成 "名=值;名=值".
		/// </summary>
		public string ExtPropString()
		{
			StringBuilder sb = new StringBuilder();
			if (m_hsExtProp != null)
				foreach (DictionaryEntry e in m_hsExtProp)
				{
					if (sb.Length > 0)
						sb.Append(';');
					// Pairs are written in Hashtable order, which need not match the order they
					// were read in.
					sb.Append(e.Key).Append('=').Append(e.Value);
				}
			return sb.ToString();
		}
	}
}
