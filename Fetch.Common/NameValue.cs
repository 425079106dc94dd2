/*
 * Holds display text and value pairs that cannot change after construction, plus an append-only
 * list of them read by index. Both types are marked Serializable.
 */
using System;

namespace Fetch.Common
{
	/// <summary>
	/// 一个显示名与取值的对.
	/// </summary>
	[Serializable]
	public class NameValue
	{
		private string _Text;
		private string _Value;

		public NameValue(string text, string value)
		{
			_Text = text;
			_Value = value;
		}

		public string Text
		{
			get { return _Text; }
		}

		public string Value
		{
			get { return _Value; }
		}
	}

	/// <summary>
	/// NameValue 的集合.
	/// </summary>
	[Serializable]
	public class NameValueCollection
	{
		private System.Collections.ArrayList _Items = new System.Collections.ArrayList();

		public NameValueCollection()
		{
		}

		public int Count
		{
			get { return _Items.Count; }
		}

		public NameValue this[int index]
		{
			// The cast assumes every item came through Add, and an index outside 0..Count-1 throws
			// from ArrayList.
			get { return (NameValue)_Items[index]; }
		}

		public void Add(NameValue nv)
		{
			_Items.Add(nv);
		}
	}
}
