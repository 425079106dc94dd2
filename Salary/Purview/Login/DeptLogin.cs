/*
 * Authenticates department accounts against departmentfix rows that are valid on the date returned
 * by TimeController.CurrentDate. A match yields a verified Logon carrying two fixed role IDs and
 * the department's id and name in ExtProps. ChangePassword updates dept_password; FindLogon and
 * ListLogon query the Login table through LogonDataAccess; GetLogon, RemoveLogon and SaveLogon
 * throw NotSupportedException, matching ManageAble false.
 */
using System;
using System.Data.SqlClient;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Login;
using Salary.Purview;
namespace Salary.Purview.Login
{
	/// <summary>
	/// 单位登录类.
	/// </summary>
	public class DeptLogin:ILogin
	{
		#region ILogin 成员

		public DeptLogin()
		{
		}

		/// <summary>
		/// 登录类的类名.
		/// </summary>
		public string LoginClassName
		{
			get
			{
				return "DeptLogin";
			}
		}

		/// <summary>
		/// 登录类的描述.
		/// </summary>
		public string LoginClassDesc
		{
			get
			{
				return "单位登录类";
			}
		}
    
   

		/// <summary>
		/// 初始化
		/// </summary>
		public void Init()
		{
		}

		/// <summary>
		/// 登录.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <param name="password">密码.</param>
		/// <returns></returns>
		public Logon logOn(string userName, string password)
		{

			SystemContext context=new SystemContext(null,true);
      DateTime date=TimeController.CurrentDate(context);
			// A row counts only when bgn_date <= date < end_date and implement_date <= date <
			// disable_date.
			string strSql="select dept_name as userName,dept_password as password ,dept_id as DeptID from departmentfix where dept_name='"+LogonDataAccess.EscapeSql(userName)+"' and bgn_date <= '"+date+"' and end_date> '"+ date +"' and implement_date <= '"+ date +" 'and disable_date > '"+date+"'";
			context.ExecuteReader(strSql);
			object[] row = new object[3] {"","",""};
			bool found=false;
			// When several rows match, the values of the last row read are the ones checked.
			while(context.Reader.Read())
			{
				context.Reader.GetValues(row);
				found=true;
			}
			context.Close();
			// Both comparisons are exact C# string equality on the returned values, so a name that
			// matched in SQL but differs in case or padding still fails.
			if (found && userName!=null && password!=null && userName==row[0].ToString() && password==row[1].ToString())
				{
				#region 单位登录的登录方法
								Logon login=new Logon(userName,userName);				
								#region 登录人关联的角色
								// Both roles carry only an ID and the user name as Name; AddRoles
								// skips any duplicate ID.
								int[] deptRolesIds=new int[2]{15,18};
								Role[] deptRoles=new Role[2]{new Role(),new Role()};
								deptRoles[0].ID=deptRolesIds[0];
								deptRoles[0].Name=userName;
								deptRoles[1].ID=deptRolesIds[1];
								deptRoles[1].Name=userName;
								login.AddRoles(deptRoles);
								#endregion
								#region 登录人记录其管辖的部门id、名称
								// LimitedDeptID holds dept_id and LimitedDeptName holds dept_name
								// from the matched row.
								login.ExtProps["LimitedDeptID"]=row[2];
								login.ExtProps["LimitedDeptName"]=row[0];
								login.Vertifyed=true;
								#endregion
    
    
								return login;
				#endregion
				}
			else
				return null;
		}
	
		

		/// <summary>
		/// 退出登录.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool LogOff(Logon logon)
		{
			logon=null;
			return true;
		

		}

		/// <summary>
		/// 修改密码.
		/// </summary>
		/// <param name="logon">被修改密码户口.</param>
		/// <param name="newPassword">新密码.</param>
		/// <returns></returns>
		public bool ChangePassword(Logon logon, string newPassword)
		{
			SystemContext context=new SystemContext(null,false);
			string strSql;
			// The row is matched by dept_name equal to the Logon's login name; any exception from
			// the update returns false.
			strSql="update DepartmentFix set dept_password='"+LogonDataAccess.EscapeSql(newPassword)+"' where (dept_name='" + LogonDataAccess.EscapeSql(logon.LoginName)+"') ";
			try
			{
			context.ExecuteNonQuery(strSql);
				return true;
			}
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// 根据登录名,获取登录账户数组.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <param name="like">模糊匹配.</param>
		/// <returns></returns>
		public Logon[] FindLogon(string userName, bool like)
		{
			SystemContext context=new SystemContext(null,true);
			// Accounts come from the Login table, not departmentfix, and get roles normalized for
			// this class but no LoginClass.
			Logon[] logons=LogonDataAccess.SearchByLoginName(userName,like,context);
			context.Close();
			if (logons!=null)
			{
				for (int i=0;i<logons.Length;i++)
				{
					LoginManager.SetRoles(logons[i],this);
				}
			}
			return logons;
		}

		/// <summary>
		/// 列出所有的 Logon.
		/// </summary>
		/// <returns></returns>
		public Logon[] ListLogon()
		{
			// Lists only accounts whose login name contains this text.
			return FindLogon("单位登录类",true);
		}


		/// <summary>
		/// 根据登录名,获取登录账户.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <returns></returns>
		public Logon GetLogon(string userName)
		{
			// Not supported; callers get NotSupportedException.
			throw new NotSupportedException("未实现这个方法.");
		}

		/// <summary>
		/// 是否可以管理 Logon.
		/// </summary>
		public bool ManageAble
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 删除 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool RemoveLogon(Logon logon)
		{
			throw new NotSupportedException("未实现这个方法.");
		}

		/// <summary>
		/// 保存 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool SaveLogon(Logon logon)
		{
			throw new NotSupportedException("未实现这个方法.");
		}

		#endregion
	}
}
