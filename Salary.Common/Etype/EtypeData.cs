/*
 * Holds person-type IDs in a list kept sorted by ID with no duplicates, and supports intersection,
 * union and a comma-joined text form. EtypeHelper caches the full set, read once from the etypes
 * table. EtypeData equality is by ID alone, so Contains, Remove and the lookup in GetEtypeData
 * match a freshly built instance against stored ones. The cache is built on the first read of All
 * and is not reset afterwards; it holds ID 0 as well as every table row.
 */
using System;
using System.Collections;

namespace Salary.Common.Etype
{
	/// <summary>
	/// 人员类型; 以 ID 区分, 0 为无子类的公共类型.
	/// </summary>
	[Serializable]
	public class EtypeData
	{
		private int _ID;

		public EtypeData()
		{
		}

		public EtypeData(int id)
		{
			_ID = id;
		}

		public int ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public override bool Equals(object obj)
		{
			// Only IDs are compared, so new EtypeData(3) equals any other instance with ID 3;
			// GetHashCode returns the same ID so hashing agrees with this.
			return obj is EtypeData && ((EtypeData)obj)._ID == _ID;
		}

		public override int GetHashCode()
		{
			return _ID;
		}
	}

	/// <summary>
	/// 人员类型的集合, 按 ID 排列, 不重复. And/Or 为交集/并集.
	/// </summary>
	[Serializable]
	public class EtypeCollection
	{
		private ArrayList _List = new ArrayList();

		public EtypeCollection()
		{
		}

		public int Count
		{
			get { return _List.Count; }
		}

		public EtypeData this[int index]
		{
			get { return (EtypeData)_List[index]; }
		}

		public void Add(EtypeData etype)
		{
			int i = 0;
			// A linear scan stops at the first entry whose ID is not smaller, which keeps
			// ascending order. With 1,3,5 stored, Add(4) stops at i=2 and inserts before 5, while
			// Add(3) stops at i=1 and returns without inserting.
			while (i < _List.Count && ((EtypeData)_List[i]).ID < etype.ID)
				i++;
			if (i < _List.Count && ((EtypeData)_List[i]).ID == etype.ID)
				return;
			_List.Insert(i, etype);
		}

		public void Add(EtypeCollection etypes)
		{
			for (int i = 0; i < etypes.Count; i++)
				Add(etypes[i]);
		}

		public void Remove(EtypeData etype)
		{
			_List.Remove(etype);
		}

		public bool ContainEtype(EtypeData etype)
		{
			return _List.Contains(etype);
		}

		/// <summary>
		/// 交集
		/// </summary>
		public EtypeCollection And(EtypeCollection other)
		{
			// Walks this collection in order and keeps the items that other also holds; the result
			// is filled through Add, so it stays sorted. For example, {1,3,5} And {3,4,5} gives
			// {3,5}.
			EtypeCollection ec = new EtypeCollection();
			for (int i = 0; i < Count; i++)
				if (other.ContainEtype(this[i]))
					ec.Add(this[i]);
			return ec;
		}

		/// <summary>
		/// 并集
		/// </summary>
		public EtypeCollection Or(EtypeCollection other)
		{
			EtypeCollection ec = new EtypeCollection();
			ec.Add(this);
			ec.Add(other);
			return ec;
		}

		/// <summary>
		/// 逗号分隔的 ID, 可用于 SQL 的 in (...).
		/// </summary>
		public override string ToString()
		{
			string[] ids = new string[Count];
			for (int i = 0; i < Count; i++)
				ids[i] = this[i].ID.ToString();
			return string.Join(",", ids);
		}
	}

	/// <summary>
	/// 人员类型表 etypes 的缓存.
	/// </summary>
	public class EtypeHelper
	{
		private static EtypeCollection _All;

		/// <summary>
		/// 全部人员类型 (含公共类型 0), 首次使用时从 etypes 表读入.
		/// </summary>
		internal static EtypeCollection All
		{
			get
			{
				if (_All == null)
				{
					EtypeCollection ec = new EtypeCollection();
					// ID 0 is added before the table rows; if etypes also holds 0, Add skips the
					// duplicate.
					ec.Add(new EtypeData(0));
					Salary.Common.Context.Context context = new Salary.Common.Context.SystemContext(null);
					try
					{
						context.ExecuteReader("select etype_id from etypes");
						while (context.Reader.Read())
							ec.Add(new EtypeData(context.Reader.GetInt32(0)));
						context.Reader.Close();
					}
					finally
					{
						context.Close();
					}
					// _All is assigned only after the reader finishes, so if the query throws, the
					// cache stays null and the next read runs the query again.
					_All = ec;
				}
				return _All;
			}
		}

		/// <summary>
		/// 指定 ID 的人员类型, 没有时为 null.
		/// </summary>
		public static EtypeData GetEtypeData(int id)
		{
			EtypeData ed = new EtypeData(id);
			return All.ContainEtype(ed) ? ed : null;
		}
	}
}
