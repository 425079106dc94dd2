/*
 * Keeps the process-wide list of ILogin implementations and runs login, logoff and password
 * changes through them. Init runs once under a lock and registers DefaultLogin, LocalLogin and
 * DeptLogin, then ILogin types from DLLs named in the "LoginClass" config section, then those from
 * LoginPlugin.*.dll files. login asks the classes enabled in the "Login/Default" dataSource
 * setting, in list order, and for a verified result rebuilds the roles with SetRoles and the
 * permission bits with GeneratePurview. Logoff and ChangePassword dispatch to the Logon's own
 * LoginClass, so that property must be set first.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Reflection;
using System.Collections.Specialized;
using Salary.Purview;
using Salary.SystemFramework;
using Salary.Common;
using Salary.Common.Context;

namespace Salary.Login
{
	/// <summary>
	/// 系统登錄管理類.
	/// </summary>
	public class LoginManager
	{
		/// <summary>
		/// Becomes true only at the end of Init, so if loading a plugin throws, the next call
		/// rebuilds the list from scratch.
		/// </summary>
		private static bool inited=false;

		/// <summary>
		/// 已安装的登录类
		/// </summary>
		public static ArrayList logins;
		/// <summary>
		/// All members are static, so no instance is ever needed.
		/// </summary>
		private LoginManager()
		{
		}

		/// <summary>
		/// 初始化
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static void Init()
		{
			// The Synchronized attribute on a static method locks on the type, so concurrent first
			// callers wait and later ones return here.
			if (inited)
				return;

			// The order of adds is the order login tries the classes.
			logins=new ArrayList();

			DefaultLogin ddlogin=new DefaultLogin();
			ddlogin.Init();
			logins.Add(ddlogin);
			// 本地登录类.
			LocalLogin llogin=new LocalLogin();
			llogin.Init();
			logins.Add(llogin);
			// 单位登录类.
			Salary.Purview.Login.DeptLogin deptLogin = new Salary.Purview.Login.DeptLogin();
			deptLogin.Init();
			logins.Add(deptLogin);

			// Only the values are used, as DLL base names: a value "X" loads
			// AppRoot/LoginPlugin/X.dll. A missing file is skipped without error.
			object config=ConfigurationSettings.GetConfig("LoginClass");
			if (config!=null)
			{

				NameValueCollection configNode = (NameValueCollection)config;

				for (int i=0;i<configNode.Count;i++)
				{
				
					string strAssemblyName=ApplicationConfiguration.AppRoot+"/LoginPlugin/"+configNode[configNode.Keys[i]]+".dll";

					if (File.Exists(strAssemblyName))
					{
						Assembly assembly=Assembly.LoadFrom(strAssemblyName);

						Type[] types=assembly.GetTypes();
						foreach (Type type in types)
						{
							// Matching is by the interface's full name; each type must have a
							// public parameterless constructor for CreateInstance.
							if ( type.GetInterface("Salary.Login.ILogin")!=null)
							{
								ILogin l=(ILogin)assembly.CreateInstance(type.FullName);
								l.Init();
								logins.Add(l);
							}
						}

					}
				}

			}

			// A DLL named LoginPlugin.*.dll that is also listed in the config section has its
			// classes registered a second time here.
			if (Directory.Exists(ApplicationConfiguration.AppRoot+"/LoginPlugin"))
			{

				foreach (string LoginPlugFileName in Directory.GetFiles(ApplicationConfiguration.AppRoot+"/LoginPlugin/","LoginPlugin.*.dll"))
				{
					// 加载扩展的用户登录方式插件.
					Assembly assembly=Assembly.LoadFrom(LoginPlugFileName);

					Type[] types=assembly.GetTypes();
					foreach (Type type in types)
					{
						if ( type.GetInterface("Salary.Login.ILogin")!=null)
						{
							ILogin login=(ILogin)assembly.CreateInstance(type.FullName);
							login.Init();
							logins.Add(login);
						}
					}
				}


			}

			inited=true;

		}

		/// <summary>
		/// 系統登陸方法
		/// </summary>
		/// <param name="userName">用户名.</param>
		/// <param name="password">密码.</param>
		/// <returns></returns>
		public static Logon login(string userName,string password)
		{

			// Quote characters in either argument reject the attempt before Init or any lookup.
			if (password.IndexOf("'")>=0)
				return null;
			if (password.IndexOf("\"")>=0)
				return null;
			if (userName.IndexOf("'")>=0)
				return null;
			if (userName.IndexOf("\"")>=0)
				return null;
			if (!inited)
				Init();

			Logon logon=null;

			// dataSource is a comma-separated list of LoginClassName values; empty or missing
			// falls back to "Default". Empty entries are dropped, e.g. "Local,,Default" enables
			// Local and Default.
			IDictionary loginConfig=(IDictionary)System.Configuration.ConfigurationSettings.GetConfig("Login/Default");

			string dataSource;
			if (loginConfig!=null && loginConfig["dataSource"]!=null)
			{
				dataSource=(string)loginConfig["dataSource"];
				if (dataSource=="")
					dataSource="Default";
			}
			else
				dataSource="Default";

			ArrayList loginClass=new ArrayList();
			foreach (string className in dataSource.Split(','))
			{
				if (className!="")
					loginClass.Add(className);
			}

			#region 原来的登录验证方式
			// Classes are tried in registration order, not config order: with "Local,Default"
			// DefaultLogin is still asked first. A null result moves on; the first non-null result
			// ends the loop, and an unverified one is returned as is without asking later classes.
			for (int i=0;i<logins.Count;i++)
			{
				ILogin clsLogin=(ILogin)logins[i];
				if (loginClass.Contains(clsLogin.LoginClassName))
				{
					logon=clsLogin.logOn(userName,password);
					if (logon!=null)
					{
						if (!logon.Vertifyed)
							break;
						//下面程序可以把登录类取出的角色清除,重新设置角色.
						SetRoles(logon,clsLogin);

						SystemContext context = new SystemContext(null,true);
						GeneratePurview(logon,context);

						context.Close();

						logon.LoginClass=clsLogin;
						break;
					}
				}
			}
			#endregion
			// Null when no enabled class returned an account.
			return logon;
		}

		/// <summary>
		/// 系統退出登陸方法
		/// </summary>
		/// <param name="logon"></param>
		/// <returns></returns>
		public static bool Logoff(Logon logon)
		{
			// False, with an error logged, for a null Logon or one with no LoginClass.
			if (logon!=null)
			{
				if (logon.LoginClass!=null)
					return logon.LoginClass.LogOff(logon);
				else
					ApplicationLog.WriteError("错误的Logon对象,未设置登录类！");
			}
			else
				ApplicationLog.WriteError("空Logon对象！");
			return false;
		}

		/// <summary>
		/// 修改密码
		/// </summary>
		/// <param name="logon"></param>
		/// <param name="newPassword"></param>
		/// <returns></returns>
		public static bool ChangePassword(Logon logon,string newPassword)
		{
			if (newPassword.IndexOf("'")>=0)
				return false;
			if (newPassword.IndexOf("\"")>=0)
				return false;
			if (logon!=null)
			{
				if (logon.LoginClass!=null)
				{
					return logon.LoginClass.ChangePassword(logon,newPassword);

				}
				else
					ApplicationLog.WriteError("错误的Logon对象,未设置登录类！");
			}
			else
				ApplicationLog.WriteError("空Logon对象！");
			return false;
		}

		/// <summary>
		/// 计算当前 Logon 对象的权限.
		/// </summary>
		/// <param name="logon">Logon 对象.</param>
		/// <param name="context">数据库操作上下文.</param>
		public static void GeneratePurview(Logon logon,Context context)
		{
			// The new bit array keeps the current Purview length; each permission ID below it sets
			// its bit. For length 100 and IDs 3 and 150, bit 3 is set and 150 is ignored.
			Purview.Purview[] purviews=PurviewDataAccess.SearchByRole(logon.Roles,context);
			BitArray newPurview=new BitArray(logon.Purview.Length,false);
			for (int j=0;j<purviews.Length;j++)
			{

				if (purviews[j].ID<newPurview.Length)
					newPurview[purviews[j].ID]=true;
			}
			logon.Purview=newPurview;
		}

		/// <summary>
		/// 检查密码
		/// </summary>
		/// <param name="logon"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static bool CheckPasswordInLogon(Logon logon,string password)
		{
			if (password.IndexOf("'")>=0)
				return false;
			if (password.IndexOf("\"")>=0)
				return false;
			if (logon==null)
				return false;
			// Runs the full login again under the same name; the returned Logon is discarded and
			// only its Vertifyed flag is used.
			Logon checkedLogon=login(logon.LoginName,password);
			if (checkedLogon!=null && checkedLogon.Vertifyed)
				return true;
			return false;
		}

		/// <summary>
		/// 获取某一登录类支持的所有角色.
		/// </summary>
		/// <param name="iLogin"></param>
		/// <returns></returns>
		public static Salary.Purview.Role[] GetRolesByLogin(ILogin iLogin)
		{
			Salary.Purview.Role[] roles;
			SystemContext context=new SystemContext(null);
			// The "Default" class gets every role; any other gets the roles tied to it.
			if (iLogin.LoginClassName=="Default")
			{
				roles=Salary.Purview.RoleDataAccess.List(context);
			}
			else
			{
				roles=Salary.Purview.RoleDataAccess.SearchByLoginClass(iLogin,false,context);
			}
			context.Close();

			return roles;
		}

		/// <summary>
		/// 获取某一登录类支持的基本角色(角色分两部分,
		/// 一部分是该登录类支持的，另一部分是该登录类为所有登录类共有的).
		/// </summary>
		/// <param name="iLogin"></param>
		/// <returns></returns>
		public static Salary.Purview.Role[] GetBasicRolesByLogin(ILogin iLogin)
		{
			Salary.Purview.Role[] roles;
			SystemContext context=new SystemContext(null);
			roles=Salary.Purview.RoleDataAccess.SearchByLoginClass(iLogin,true,context);
			context.Close();

			return roles;
		}

		/// <summary>
		/// 设置用户的所有角色.
		/// </summary>
		/// <param name="logon">当前用户.</param>
		/// <param name="iLogin">登录类.</param>
		public static void SetRoles(Logon logon,ILogin iLogin)
		{

			if (logon==null || iLogin == null)
				return;
			// Keeps the user's roles that the login class allows, then appends the class's common
			// roles not already kept, and replaces the role list. For user roles 1, 2, 9, class
			// roles {1, 2} and common roles {2, 5}, the result is 1, 2, 5.
			SystemContext context=new SystemContext(null);
			ArrayList al=new ArrayList();
			Salary.Purview.Role[] roles;
			if (iLogin.LoginClassName=="Default")
			{
				roles=Salary.Purview.RoleDataAccess.List(context);
			}
			else
			{
				roles=Salary.Purview.RoleDataAccess.SearchByLoginClass(iLogin,false,context);
			}

			Salary.Purview.Role[] commRoles=Salary.Purview.RoleDataAccess.SearchByLoginClass(iLogin,true,context);
			context.Close();

			for (int i=0;i<logon.Roles.Length;i++)
			{
				for (int j=0;j<roles.Length;j++)
				{
					if (logon.Roles[i].ID==roles[j].ID)
					{
						al.Add(logon.Roles[i]);
						break;
					}
				}
			}

			for (int i=0;i<commRoles.Length;i++)
			{
				int j;
				for (j=0;j<al.Count;j++)
				{

					if (((Salary.Purview.Role)al[j]).ID==commRoles[i].ID)
					{
						break;
					}
				}
				if (j==al.Count)
					al.Add(commRoles[i]);
			}

			logon.ClearRole();

			logon.AddRoles((Salary.Purview.Role [])al.ToArray(typeof(Salary.Purview.Role)));

		}


		/// <summary>
		/// 根据登录类的类名,获取登录类对象.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static ILogin GetLoginClassByName(string name)
		{
			// Requires Init to have filled logins; null when no class has this name.
			for (int i=0;i<logins.Count;i++)
			{
				ILogin login=logins[i] as ILogin;

				if (login.LoginClassName==name)
					return login;

			}
			return null;
		}
	}
}
