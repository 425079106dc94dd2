/*
 * Tests the LocalLogin, DeptLogin and DefaultLogin classes, both directly and through
 * LoginManager's login, ChangePassword and plugin loading. Each login test creates or changes its
 * own accounts and undoes the change before it ends. The department test puts the original
 * password back and the others remove the logons they saved. The plugin test compiles stub ILogin
 * assemblies into the LoginPlugin folder. It then uses reflection to clear LoginManager's private
 * static inited flag so that Init runs again, and checks the order of the loaded login classes.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CSharp;
using Salary.Common.Context;
using Salary.Login;
using Salary.Purview.Login;
using Salary.SystemFramework;
using Xunit;

namespace Salary.Tests
{
	/// <summary>
	/// The LoginManager collection is shared with LoginPageTests, so xUnit runs these classes one
	/// after the other. They all use LoginManager's static state.
	/// </summary>
	[Collection("LoginManager")]
	public class LoginClassTests
	{
		public LoginClassTests()
		{
			TestEnv.Init();
		}

		[Fact]
		public void LocalLogonIsSavedLoggedInChangedFoundAndRemoved()
		{
			LocalLogin local = new LocalLogin();
			Logon logon = new Logon("localuser", "本地用户");
			Assert.True(local.SaveLogon(logon));
			// SaveLogon writes one file per user, named after the login name, under LoginUIDs in
			// the application file path.
			Assert.True(File.Exists(ApplicationConfiguration.ApplicationFilePath + "/LoginUIDs/localuser.uid"));
			// The saved file must not contain the text 888888, and the next line expects login
			// with that text to fail.
			Assert.DoesNotContain("888888", File.ReadAllText(ApplicationConfiguration.ApplicationFilePath + "/LoginUIDs/localuser.uid"));

			Assert.False(LoginManager.login("localuser", "888888").Vertifyed);
			// The password is changed through LoginManager on the logon read back from the file.
			// After that only newpass verifies and an empty password is refused.
			Assert.True(LoginManager.ChangePassword(local.GetLogon("localuser"), "newpass"));
			Logon loggedOn = LoginManager.login("localuser", "newpass");
			Assert.True(loggedOn.Vertifyed);
			Assert.Equal("Local", loggedOn.LoginClass.LoginClassName);
			Assert.False(LoginManager.login("localuser", "").Vertifyed);

			Assert.Equal("本地用户", local.GetLogon("localuser").RealName);
			// FindLogon with like set to true matches a part of the name: calus is inside
			// localuser.
			Assert.Contains(local.FindLogon("calus", true), l => l.LoginName == "localuser");
			Assert.Contains(local.ListLogon(), l => l.LoginName == "localuser");
			Assert.True(local.RemoveLogon(logon));
			Assert.Null(local.GetLogon("localuser"));
			Assert.False(local.RemoveLogon(logon));
		}

		[Fact]
		public void DepartmentLogsInWhileValidAndChangesPassword()
		{
			DeptLogin dept = new DeptLogin();
			// A department logs on with its name as the user name. The verified logon carries the
			// department ID 1 in ExtProps under LimitedDeptID.
			Logon logon = dept.logOn("示例单位", "dept");
			Assert.True(logon.Vertifyed);
			Assert.Equal(1, Convert.ToInt32(logon.ExtProps["LimitedDeptID"]));
			// DeptLogin.logOn returns null for a wrong password and for 过期单位. LoginManager.login,
			// by contrast, returns a logon whose Vertifyed is false.
			Assert.Null(dept.logOn("示例单位", "wrong"));
			Assert.Null(dept.logOn("过期单位", "old"));

			Logon viaManager = LoginManager.login("示例单位", "dept");
			Assert.Equal("DeptLogin", viaManager.LoginClass.LoginClassName);
			Assert.True(viaManager.Purview[2]);
			Assert.False(dept.ManageAble);
			Assert.True(dept.ChangePassword(logon, "dept2"));
			Assert.NotNull(dept.logOn("示例单位", "dept2"));
			// Puts back the password dept so the first assertions pass again on the next run.
			Assert.True(dept.ChangePassword(logon, "dept"));
		}

		[Fact]
		public void DefaultLogonSavedWithRolesFoundAndRemoved()
		{
			DefaultLogin def = new DefaultLogin();
			Logon logon = new Logon("clerk", "办事员");
			Salary.Purview.Role role = new Salary.Purview.Role();
			role.ID = 1;
			// Only the role ID is set, and it is enough for GetLogon to return the role again.
			logon.AddRoles(new[] { role });
			Assert.True(def.SaveLogon(logon));

			Logon found = def.GetLogon("clerk");
			Assert.Equal("办事员", found.RealName);
			Assert.Contains(found.Roles, r => r.ID == 1);
			Assert.Contains(def.FindLogon("ler", true), l => l.LoginName == "clerk");
			// The user was saved without any password step, and LoginManager refuses it with an
			// empty password.
			Assert.False(LoginManager.login("clerk", "").Vertifyed);

			Assert.True(def.RemoveLogon(logon));
			Assert.Null(def.GetLogon("clerk"));
		}

		/// <summary>
		/// Compiles a minimal ILogin named className into the given file. Its LoginClassName
		/// returns className, so LoginManager.logins can be checked by name. It references the
		/// assemblies that hold ILogin and LogonBase, and the test fails if compiling gives errors.
		/// </summary>
		private static void CompilePlugin(string file, string className)
		{
			CompilerParameters p = new CompilerParameters(new[] { typeof(ILogin).Assembly.Location, typeof(LogonBase).Assembly.Location }, file);
			string src = "public class " + className + " : Salary.Login.ILogin {"
				+ " public string LoginClassName { get { return \"" + className + "\"; } }"
				+ " public string LoginClassDesc { get { return \"\"; } }"
				+ " public void Init() {}"
				+ " public Salary.Login.Logon logOn(string u, string p) { return null; }"
				+ " public bool LogOff(Salary.Login.Logon l) { return true; }"
				+ " public bool ChangePassword(Salary.Login.Logon l, string p) { return false; }"
				+ " public Salary.Login.Logon[] FindLogon(string u, bool like) { return null; }"
				+ " public Salary.Login.Logon[] ListLogon() { return null; }"
				+ " public Salary.Login.Logon GetLogon(string u) { return null; }"
				+ " public bool ManageAble { get { return false; } }"
				+ " public bool RemoveLogon(Salary.Login.Logon l) { return false; }"
				+ " public bool SaveLogon(Salary.Login.Logon l) { return false; } }";
			CompilerResults r = new CSharpCodeProvider().CompileAssemblyFromSource(p, src);
			Assert.False(r.Errors.HasErrors);
		}

		[Fact]
		public void InitLoadsPluginsFromConfigAndFolder()
		{
			string dir = ApplicationConfiguration.AppRoot + "/LoginPlugin";
			Directory.CreateDirectory(dir);
			// The two files are named differently, LoginPlugin.PluginA.dll and TestPluginB.dll.
			// The expected order puts PluginB before PluginA, after the three built-in classes.
			CompilePlugin(dir + "/LoginPlugin.PluginA.dll", "PluginA");
			CompilePlugin(dir + "/TestPluginB.dll", "PluginB");
			// Without clearing inited, Init would see itself as already run and load nothing new.
			typeof(LoginManager).GetField("inited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			LoginManager.Init();
			string[] names = LoginManager.logins.Cast<ILogin>().Select(l => l.LoginClassName).ToArray();
			Assert.Equal(new[] { "Default", "Local", "DeptLogin", "PluginB", "PluginA" }, names);
		}
	}
}
