/*
 * Holds one role: its ID, name and description, plus lists of its purviews, login classes and
 * logons, which stay null until set. Save inserts through RoleDataAccess when the ID is 0 and
 * updates otherwise.
 */
using System;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:业务对象
	/// </summary>
	[Serializable]
	public class Role 	{
		#region 构造函数


		public Role()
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
		private System.Collections.ArrayList _purviews;
		public System.Collections.ArrayList Purviews
		{
			get { return _purviews; }
			set { _purviews = value; }
		}
		private System.Collections.ArrayList _loginClasses;
		public System.Collections.ArrayList LoginClasses
		{
			get { return _loginClasses; }
			set { _loginClasses = value; }
		}
		private System.Collections.ArrayList _logons=null;
		public System.Collections.ArrayList Logons
		{
			get { return _logons; }
			set { _logons = value; }
		}
		#endregion

		public void Save(Salary.Common.Context.Context context)
		{
			// ID 0 marks a role that has not been saved yet.
			if(_ID==0)RoleDataAccess.Insert(this,context);
			else RoleDataAccess.Update(this,context);
		}
	}
}
