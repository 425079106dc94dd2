/*
 * Holds the shared helpers for the purview tests and turns off parallel test runs for the whole
 * assembly. The tests use one database and LoginManager's static state. TestLoginClass stands in
 * for a login class where only its name matters. Fx builds LogonContexts from made-up logons with
 * chosen purview bits and ext properties, saves new Purview and Role rows so they get IDs, and
 * reads one integer from a query.
 */
using System;
using Salary.Common.Context;
using Salary.Login;
using Salary.Purview;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Salary.Tests
{
	/// <summary>
	/// Test double of a login class: only its name is used by the role code.
	/// </summary>
	class TestLoginClass : ILogin
	{
		public string LoginClassName { get { return "PurviewTests"; } }
		public string LoginClassDesc { get { return "测试登录类"; } }
		public void Init() { }
		/// <summary>
		/// Every operation except the name, description, Init and ManageAble throws. Any use of
		/// them by the code under test therefore fails the test.
		/// </summary>
		public Logon logOn(string userName, string password) { throw new NotSupportedException(); }
		public bool LogOff(Logon logon) { throw new NotSupportedException(); }
		public bool ChangePassword(Logon logon, string newPassword) { throw new NotSupportedException(); }
		public Logon[] FindLogon(string userName, bool like) { throw new NotSupportedException(); }
		public Logon[] ListLogon() { throw new NotSupportedException(); }
		public Logon GetLogon(string userName) { throw new NotSupportedException(); }
		public bool ManageAble { get { return false; } }
		public bool RemoveLogon(Logon logon) { throw new NotSupportedException(); }
		public bool SaveLogon(Logon logon) { throw new NotSupportedException(); }
	}

	static class Fx
	{
		/// <summary>
		/// A context whose logon holds the given purview bits and ext properties ("a=1;b=2").
		/// </summary>
		public static Context Ctx(string ext, params int[] purviews)
		{
			// Each purview number passed in sets that bit on the logon. For example, Ctx("", 2)
			// gives a logon that holds bit 2 only.
			Logon logon = new Logon("pvtest", "权限测试");
			logon.SetExtPropsFromString(ext);
			foreach (int p in purviews)
				logon.Purview[p] = true;
			return new LogonContext(logon, false);
		}

		public static Purview.Purview NewPurview(Context ctx, string name)
		{
			Purview.Purview p = new Purview.Purview();
			p.Name = name;
			// Saving gives the purview its ID, which later checks and cleanups use.
			p.Save(ctx);
			return p;
		}

		public static Role NewRole(Context ctx, string name)
		{
			Role r = new Role();
			r.Name = name;
			r.Save(ctx);
			return r;
		}

		/// <summary>
		/// Turns the single value of a query into an int. Besides counts, it is used to read
		/// max(role_id) and a purview_id.
		/// </summary>
		public static int Count(Context ctx, string sql)
		{
			return Convert.ToInt32(ctx.ExecuteScalar(sql));
		}
	}
}
