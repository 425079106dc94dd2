/*
 * Links one named operation to the purview that grants it, with ID, name and PurviewID matching a
 * RawPurview row.
 */
using System;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:业务对象
	/// </summary>
	[Serializable]
	public class RawPurview 	{
		#region 构造函数


		public RawPurview()
		{
		}
		#endregion
		#region 对象封闭字段 Public
		private int _ID;
		public int ID
		{
			get { return _ID; }
			set { _ID = value; }
		}
		private string _Name = "";
		public string Name
		{
			get{return _Name;}
			set{_Name = value;}
		}
		private int _PurviewID;
		public int PurviewID
		{
			get { return _PurviewID; }
			set { _PurviewID = value; }
		}
		/// <summary>
		/// Setting Purview also copies its ID into PurviewID, but setting null leaves PurviewID as
		/// it was.
		/// </summary>
		private Purview _Purview;
		public Purview Purview
		{
			get { return _Purview; }
			set 
			{ 
				_Purview = value;
				if(value!=null)_PurviewID = value.ID;
			}
		}

		#endregion
	}
}
