/*
 * Holds the permission settings for one target object. The target is reached through
 * IPurviewObject, an optional scope is kept as both an object and an ID, and any number of Purview
 * entries are stored by name in a Hashtable. Setting Scope copies its ID only when the value is
 * non-null. The display helpers return an empty string when the target or scope is missing.
 */
using System;
using System.Collections;

namespace Salary.Purview
{
	[Serializable()]
	public class ObjectPurview
	{
		/// <summary>
		/// Protected so a subclass can point it at itself after passing null to the constructor.
		/// </summary>
		protected IPurviewObject _IPO;

		private Hashtable _Purviews = new Hashtable();

		public IPurviewObject IPO
		{
			get{return _IPO;}
		}

		private int _ScopeID;
		public int ScopeID
		{
			get{return _ScopeID;}
			set{_ScopeID = value;}
		}

		private Scope _Scope;
		public Scope Scope
		{
			get{return _Scope;}
			set
			{
				_Scope = value;
				if(value != null)
				{
					_ScopeID = value.ID;
				}
			}
		}
		public Purview GetPurviewByName(string name)
		{
			// An unknown name gives null from the Hashtable indexer, so the lookup returns null
			// rather than throwing; a name stored with null reads back the same way.
			object value = _Purviews[name];
			if(value != null)
			{
				return (Purview)value;
			}
			return null;
		}
		public void SetPurviewByName(string name,Purview purview)
		{
			_Purviews[name] = purview;
		}
		public ObjectPurview(IPurviewObject ipo)
		{
			_IPO = ipo;
		}

		public string ObjectDisp
		{
			get
			{
				if(IPO == null)
				{
					return "";
				}
				return IPO.PurviewObjectDisp;
			}
		}
		public string ScopeName
		{
			get
			{
				if(this.Scope == null)
				{
					return "";
				}
				return Scope.Name;
			}
		}
	}
}
