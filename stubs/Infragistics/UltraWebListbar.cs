// Stand-in for Infragistics.WebUI.UltraWebListbar (not the real library): only the members its callers use.
using System;
using System.Collections;

namespace Infragistics.WebUI.UltraWebListbar
{
	/// <summary>
	/// 列表栏的一组.
	/// </summary>
	public class Group
	{
		private string _Text;
		private Items _Items = new Items();

		public Group(string text, string key)
		{
			_Text = text;
		}

		public string Text
		{
			get { return _Text; }
		}

		public Items Items
		{
			get { return _Items; }
		}
	}

	/// <summary>
	/// 一组中的项.
	/// </summary>
	public class Items : IEnumerable
	{
		private ArrayList _List = new ArrayList();

		public void Add(string text, string key)
		{
			_List.Add(new Item(text, key));
		}

		public IEnumerator GetEnumerator()
		{
			return _List.GetEnumerator();
		}
	}

	/// <summary>
	/// 列表栏的一项.
	/// </summary>
	public class Item
	{
		private string _Text;
		private string _Key;

		public Item(string text, string key)
		{
			_Text = text;
			_Key = key;
		}

		public string Text
		{
			get { return _Text; }
		}

		public string Key
		{
			get { return _Key; }
		}
	}

	/// <summary>
	/// 点击一项的事件参数.
	/// </summary>
	public class WebListbarItemEvent : EventArgs
	{
		private Item _Item;

		public WebListbarItemEvent(Item item)
		{
			_Item = item;
		}

		public Item Item
		{
			get { return _Item; }
		}
	}

	public delegate void ItemClickedEventHandler(object sender, WebListbarItemEvent e);
}
