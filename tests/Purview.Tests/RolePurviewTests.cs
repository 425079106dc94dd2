/*
 * Tests storing roles, purviews and raw purviews and linking them to logons, login classes and
 * each other. It also tests PurviewManager's raw-purview checks and its BitArray helpers. Each
 * database test runs in one logon context closed in finally. It deletes any leftover fixture rows
 * before inserting them, and clears each link list before deleting the role or purview. The last
 * test works on BitArrays alone.
 */
using System;
using System.Collections;
using System.Linq;
using Salary.Common.Context;
using Salary.Login;
using Salary.Purview;
using Xunit;
using PurviewT = Salary.Purview.Purview;

namespace Salary.Tests
{
	public class RolePurviewTests
	{
		public RolePurviewTests()
		{
			TestEnv.Init();
			// LoginManager.Init loads the login classes that the login-class and GetRolesByLogin
			// checks rely on.
			LoginManager.Init();
		}

		[Fact]
		public void RoleIsSavedLinkedLoadedAndDeleted()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				// Deleting first lets the insert succeed even if an earlier run stopped before
				// cleaning up.
				ctx.ExecuteNonQuery("delete from Login where login_name='pv_user'");
				ctx.ExecuteNonQuery("insert into Login (login_name,login_real_name) values ('pv_user','权限用户')");
				int max = Fx.Count(ctx, "select max(role_id) from Role");
				Role role = Fx.NewRole(ctx, "测试角色");
				// A new role gets the highest existing ID plus one: with max 5 the role gets 6.
				Assert.Equal(max + 1, role.ID);
				role.Name = "改名角色";
				role.Save(ctx);
				Assert.Equal("改名角色", RoleDataAccess.SearchByID(role.ID, ctx).Name);
				Assert.Contains(RoleDataAccess.List(ctx), r => r.ID == role.ID);

				PurviewT query = PurviewDataAccess.SearchByID(2, ctx);
				RoleDataAccess.SetPurview(role, new[] { query }, ctx);
				// SetLogon links the role to a logon by login name. LoadDetail below reads the
				// real name 权限用户 from the Login row inserted above.
				RoleDataAccess.SetLogon(role, new LogonBase[] { new Logon("pv_user") }, ctx);
				RoleDataAccess.SetLoginClass(role, new ILogin[] { new LocalLogin() }, ctx);
				Assert.Contains(RoleDataAccess.SearchByPurview(query, ctx), r => r.ID == role.ID);
				Assert.Equal(new[] { role.ID }, RoleDataAccess.SearchByLogon(new Logon("pv_user"), ctx).Select(r => r.ID));
				Assert.Contains(RoleDataAccess.SearchByLoginClass(new LocalLogin(), false, ctx), r => r.ID == role.ID);

				RoleDataAccess.LoadDetail(role, ctx);
				Logon logon = (Logon)role.Logons.Cast<object>().Single();
				Assert.Equal("权限用户", logon.RealName);
				Assert.Equal("Local", ((ILogin)role.LoginClasses[0]).LoginClassName);
				Assert.Equal(2, ((PurviewT)role.Purviews[0]).ID);

				// All links are cleared before Delete. The test then expects no LoginRole rows
				// left for pv_user.
				RoleDataAccess.SetPurview(role, new PurviewT[0], ctx);
				RoleDataAccess.SetLogon(role, new LogonBase[0], ctx);
				RoleDataAccess.SetLoginClass(role, new ILogin[0], ctx);
				RoleDataAccess.Delete(role, ctx);
				Assert.Null(RoleDataAccess.SearchByID(role.ID, ctx));
				Assert.Equal(0, Fx.Count(ctx, "select count(*) from LoginRole where login_name='pv_user'"));
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void PurviewTakesFirstFreeIdAndLinksRolesAndRawPurviews()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				ctx.ExecuteNonQuery("delete from RawPurview where raw_purview_id in (9101,9102)");
				ctx.ExecuteNonQuery("insert into RawPurview values (9101,'测试操作甲',null),(9102,'测试操作乙',null)");
				ArrayList used = new ArrayList(PurviewDataAccess.List(ctx).Select(p => p.ID).ToArray());
				// A new purview takes the lowest unused ID from 1 to 247. For example, with 1, 2
				// and 4 in use it gets 3. The name holds a quote to check that it is stored and
				// read back unchanged.
				int free = Enumerable.Range(1, 247).First(i => !used.Contains(i));
				PurviewT p1 = Fx.NewPurview(ctx, "O'测试");
				Assert.Equal(free, p1.ID);
				p1.Desc = "说明";
				p1.Save(ctx);
				Assert.Equal("O'测试", PurviewDataAccess.SearchByID(p1.ID, ctx).Name);
				Assert.Equal("说明", PurviewDataAccess.SearchByID(p1.ID, ctx).Desc);

				Role role = Fx.NewRole(ctx, "权限角色");
				PurviewDataAccess.SetRole(p1, new[] { role }, ctx);
				Assert.Equal(new[] { p1.ID }, PurviewDataAccess.SearchByRole(role, ctx).Select(p => p.ID));

				// If 9101 is not found, a bare RawPurview with only its ID is linked instead.
				RawPurview raw1 = RawPurviewDataAccess.SearchByID(9101, ctx) ?? new RawPurview { ID = 9101 };
				RawPurviewDataAccess.SetRawPurview(p1, new[] { raw1 }, ctx);
				Assert.Equal(p1.ID, RawPurviewDataAccess.SearchByName("测试操作甲", ctx).PurviewID);
				RawPurview raw2 = RawPurviewDataAccess.SearchByID(9102, ctx);
				// 9102 is inserted with a null purview, which reads back as PurviewID 0.
				Assert.Equal(0, raw2.PurviewID);
				RawPurviewDataAccess.Update(new RawPurview { ID = 9102, PurviewID = p1.ID }, ctx);
				Assert.Equal(p1.ID, Fx.Count(ctx, "select purview_id from RawPurview where raw_purview_id=9102"));
				// SearchByID returns the same instance as before, and Update has already changed
				// its PurviewID in place.
				Assert.Same(raw2, RawPurviewDataAccess.SearchByID(9102, ctx));
				Assert.Equal(p1.ID, raw2.PurviewID);
				RawPurviewDataAccess.LoadDetail(raw2, ctx);
				Assert.Equal("O'测试", raw2.Purview.Name);

				PurviewDataAccess.LoadDetail(p1, ctx);
				// Both raw purviews now point to p1, one linked by SetRawPurview and one by
				// Update, and LoadDetail lists them in ID order.
				Assert.Equal(new[] { 9101, 9102 }, p1.RawPurviews.Cast<RawPurview>().Select(r => r.ID));
				Assert.Equal(role.ID, ((Role)p1.Roles[0]).ID);

				RawPurviewDataAccess.SetRawPurview(p1, new RawPurview[0], ctx);
				PurviewDataAccess.SetRole(p1, new Role[0], ctx);
				PurviewDataAccess.Delete(p1, ctx);
				RoleDataAccess.Delete(role, ctx);
				Assert.Null(PurviewDataAccess.SearchByID(p1.ID, ctx));
				// the freed id is handed out again
				PurviewT p2 = Fx.NewPurview(ctx, "再用");
				// Once p1 is deleted its ID is the lowest free one again, so the next new purview
				// gets it.
				Assert.Equal(free, p2.ID);
				PurviewDataAccess.Delete(p2, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void RawPurviewCheckAllowsUnknownRefusesUnmappedAndFollowsTheLogonBit()
		{
			Context admin = Fx.Ctx("");
			Context with = Fx.Ctx("", 2);
			Context without = Fx.Ctx("", 1);
			try
			{
				admin.ExecuteNonQuery("delete from RawPurview where raw_purview_id=9103");
				admin.ExecuteNonQuery("insert into RawPurview values (9103,'测试未授权',null)");
				RawPurviewDataAccess.SetRawPurview(new PurviewT { ID = 246 }, new RawPurview[0], admin); // reloads the cache

				// A raw name that is not registered at all is allowed.
				Assert.True(PurviewManager.HasRawPurview("没有登记的操作", without));
				// A registered raw name with no purview mapped is refused even for a logon with
				// bits. CheckRawPurview throws with the name in the message.
				Assert.False(PurviewManager.HasRawPurview("测试未授权", with));
				Exception e = Assert.Throws<Exception>(() => PurviewManager.CheckRawPurview("测试未授权", with));
				Assert.Equal("缺少测试未授权（系统权限）所需的权限", e.Message);
				// 查询 passes for the logon holding bit 2 but not for the one holding bit 1. A
				// SystemContext with no logon is refused as well.
				Assert.True(PurviewManager.HasRawPurview("查询", with));
				Assert.False(PurviewManager.HasRawPurview("查询", without));
				PurviewManager.CheckRawPurview("查询", with);
				Assert.False(PurviewManager.HasRawPurview("查询", new SystemContext(null)));
			}
			finally
			{
				admin.Close(); with.Close(); without.Close();
			}
		}

		[Fact]
		public void LoginClassRolesAndTheRolesALogonKeeps()
		{
			Context ctx = Fx.Ctx("");
			TestLoginClass cls = new TestLoginClass();
			try
			{
				// Clear removes any class links left from an earlier run before the two roles are
				// added.
				LoginClassDataAccess.Clear(cls, ctx);
				Role a = Fx.NewRole(ctx, "类角色");
				Role b = Fx.NewRole(ctx, "基本角色");
				LoginClassDataAccess.Add(cls, a, ctx);
				LoginClassDataAccess.Add(cls, b, ctx);
				LoginClassDataAccess.SetBasic(cls, b, true, ctx);
				Assert.Equal(new[] { a.ID, b.ID }, LoginClassDataAccess.Roles(cls, ctx).Select(r => r.ID));
				Assert.Equal(new[] { b.ID }, LoginClassDataAccess.BasicRoles(cls, ctx).Select(r => r.ID));
				Assert.Equal(new[] { a.ID, b.ID }, LoginManager.GetRolesByLogin(cls).Select(r => r.ID));
				Assert.Equal(new[] { b.ID }, LoginManager.GetBasicRolesByLogin(cls).Select(r => r.ID));
				// DefaultLogin is given every role in the table.
				Assert.Equal(RoleDataAccess.List(ctx).Length, LoginManager.GetRolesByLogin(new DefaultLogin()).Length);

				// roles outside the class are dropped, basic roles are always added
				Logon logon = new Logon("pv_user2");
				// Role 1 is not linked to the class, so SetRoles drops it. Basic role b is added
				// even though the logon did not have it.
				logon.AddRoles(new[] { a, new Role { ID = 1 } });
				LoginManager.SetRoles(logon, cls);
				Assert.Equal(new[] { a.ID, b.ID }, logon.Roles.Select(r => r.ID));

				LoginClassDataAccess.SetBasic(cls, b, false, ctx);
				Assert.Empty(LoginClassDataAccess.BasicRoles(cls, ctx));
				LoginClassDataAccess.Del(cls, a, ctx);
				Assert.Equal(new[] { b.ID }, LoginClassDataAccess.Roles(cls, ctx).Select(r => r.ID));
				LoginClassDataAccess.Clear(cls, ctx);
				Assert.Empty(LoginClassDataAccess.Roles(cls, ctx));
				RoleDataAccess.Delete(a, ctx);
				RoleDataAccess.Delete(b, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void CompareKeepsBitsMissingFromTheSecondAndToBitArrayTakesEveryForm()
		{
			BitArray need = new BitArray(248);
			need[1] = need[2] = need[3] = true;
			BitArray have = new BitArray(248);
			have[2] = have[5] = true;
			// Compare keeps the bits set in the first array and clear in the second. Here {1,2,3}
			// against {2,5} gives {1,3}, and need itself is left unchanged.
			BitArray lack = PurviewManager.Compare(need, have);
			Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, 248).Where(i => lack[i]));
			Assert.True(need[2]);

			// Each purview in the array sets the bit of its ID in a BitArray of length 248.
			BitArray fromArray = PurviewManager.ToBitArray(new[] { new PurviewT { ID = 4 }, new PurviewT { ID = 247 } });
			Assert.Equal(248, fromArray.Length);
			Assert.Equal(new[] { 4, 247 }, Enumerable.Range(0, 248).Where(i => fromArray[i]));
			Assert.True(PurviewManager.ToBitArray(new PurviewT { ID = 9 })[9]);
			// A byte array is read as bits, lowest bit first, so the byte 2 sets bit 1.
			Assert.True(PurviewManager.ToBitArray(new byte[] { 2 })[1]);
			Assert.Same(have, PurviewManager.ToBitArray(have));
			// An unsupported input, here a string, gives an array of 248 clear bits.
			Assert.Equal(248, PurviewManager.ToBitArray("x").Cast<bool>().Count(x => !x));
			// ID 248 is past the last bit of the 248-bit array and throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => PurviewManager.ToBitArray(new PurviewT { ID = 248 }));
		}
	}
}
