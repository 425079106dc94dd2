/*
 * Holds one permission: its numeric ID, name and description, plus the raw permissions and roles
 * linked to it. Save chooses between insert and update through PurviewDataAccess.
 */
using System;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:业务对象
	/// </summary>
	[Serializable]
	public class Purview 	{
		#region 构造函数


		public Purview()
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
		private string _Desc = "";
		public string Desc
		{
			get{return _Desc;}
			set{_Desc = value;}
		}
		/// <summary>
		/// Stays null until PurviewDataAccess.LoadDetail fills it with RawPurview items; Roles
		/// behaves the same way.
		/// </summary>
		private System.Collections.ArrayList _RawPurviews;
		public System.Collections.ArrayList RawPurviews
		{
			get{return _RawPurviews;}
			set{_RawPurviews= value;}
		}
		private System.Collections.ArrayList _Roles;
		public System.Collections.ArrayList Roles
		{
			get{return _Roles;}
			set{_Roles= value;}
		}

		#endregion

		public void Save(Salary.Common.Context.Context context)
		{
			// ID 0 marks an unsaved permission, and Insert assigns it the next free ID.
			if(_ID==0)PurviewDataAccess.Insert(this,context);
			else PurviewDataAccess.Update(this,context);
		}
	}
}
