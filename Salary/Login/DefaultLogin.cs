using System;
namespace Salary.Login
{
	/// <summary>
	/// 默认登录类.
	/// </summary>
	public class DefaultLogin:ILogin 
	{
		/// <summary>
		/// 构造函数.
		/// </summary>
		public DefaultLogin()
		{
		}

		#region ILogin 成员

		/// <summary>
		/// 登录类的类名.
		/// </summary>
		public string LoginClassName
		{
			get
			{
				return "Default";
			}
		}

		/// <summary>
		/// 登录类的描述.
		/// </summary>
		public string LoginClassDesc
		{
			get
			{
				return "主登录类";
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
			// Each call opens its own context and closes it before returning. The lookup methods
			// here pass true and the writing methods pass false.
			Salary.Common.Context.SystemContext context=new Salary.Common.Context.SystemContext(null,true);
			Logon logon=LogonDataAccess.SearchByLoginNameAndPassword(userName,password,context);
			// Null means no row has this login name. A wrong password still returns a Logon, with
			// Vertifyed false.
			if (logon!=null)
				logon.LoginClass=this;
			if (logon!=null && logon.Vertifyed)
				{
					// SearchByLoginNameAndPassword has already added roles. AddRoles skips IDs
					// that are already present, so this second add changes nothing for those IDs.
					logon.AddRoles(Purview.RoleDataAccess.SearchByLogon(logon,context));
				}
			// SetRoles returns at once for a null logon, so the no-match case passes through.
			// Otherwise it cuts the roles down to this class's roles plus the common ones.
			LoginManager.SetRoles(logon,this);
			context.Close();
			return logon;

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
		public bool ChangePassword(Logon logon,string newPassword)
		{
			Salary.Common.Context.SystemContext context=new Salary.Common.Context.SystemContext(null,false);
			bool changed=LogonDataAccess.ChangePassword(logon,newPassword,context);
			context.Close();
			return changed;
		}

		/// <summary>
		/// 根据登录名,获取登录账户.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <returns></returns>
		public Logon GetLogon(string userName)
		{
			Logon[] logons=FindLogon(userName,false);
			// Both zero matches and several matches give null. Only a single exact match is
			// returned.
			if (logons==null || logons.Length!=1)
				return null;
			
			LoginManager.SetRoles(logons[0],this);
			return logons[0];
		}

		/// <summary>
		/// 根据登录名,获取登录账户数组.
		/// </summary>
		/// <param name="userName">登录名.</param>
		/// <param name="like">模糊匹配.</param>
		/// <returns></returns>
		public Logon[] FindLogon(string userName,bool like)
		{
			Salary.Common.Context.SystemContext context=new Salary.Common.Context.SystemContext(null,true);
			
			Logon[] logons=LogonDataAccess.SearchByLoginName(userName,like,context);
			context.Close();
			if (logons!=null)
			{
				for (int i=0;i<logons.Length;i++)
				{
					logons[i].LoginClass=this;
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
			// An empty name with like=true becomes "like '%%'", which matches every row with a
			// non-null login_name.
			return FindLogon("",true);
		}

		/// <summary>
		/// 是否可以管理 Logon.
		/// </summary>
		public bool ManageAble
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 删除 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool RemoveLogon(Logon logon)
		{
			Salary.Common.Context.SystemContext context=new Salary.Common.Context.SystemContext(null,false);
			bool removed=LogonDataAccess.Delete(logon,context);
			context.Close();
			return removed;
		}

		/// <summary>
		/// 保存 Logon.
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public bool SaveLogon(Logon logon)
		{
			Salary.Common.Context.SystemContext context=new Salary.Common.Context.SystemContext(null,false);
			// LogonDataAccess.SetRole throws unless a transaction is open, so BeginTrans must come
			// before Save.
			context.BeginTrans();
			try
			{
				LogonDataAccess.Save(logon,context);
				context.Commit();
				context.Close();
			}
			catch(Exception e)
			{
				// The rollback undoes both the login row and the loginrole rows written by Save,
				// and the exception is then rethrown.
				context.Rollback();
				context.Close();
				throw e;
			}
			return true;
		}

		#endregion
	}
}
