/*
 * Tests scopes, field purviews and object purviews, and PurviewManager's read, write and object
 * checks. A scope holds a condition whose $1 and $2 are filled from the logon's LimitedDeptID and
 * LimitedDeptName ext properties, plus an etype selection. Field purview settings tie a field and
 * an etype within a scope to read and write purview IDs, where 0 means none. Each test builds its
 * scopes and purviews, checks storage, search and the checks, and then deletes what it made inside
 * a context closed in finally.
 */
using System;
using System.Linq;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Expression;
using Salary.Common.Field;
using Salary.Purview;
using Xunit;
using PurviewT = Salary.Purview.Purview;

namespace Salary.Tests
{
	public class ScopeFieldTests
	{
		public ScopeFieldTests()
		{
			TestEnv.Init();
		}

		/// <summary>
		/// Declares LimitedDeptID (int) and LimitedDeptName (string) in that order, so they fill $1
		/// and $2. The etypes text becomes an EtypeSelection, as in "1", "2,1", "*0" or "".
		/// </summary>
		static Scope NewScope(Context ctx, string name, string condition, string etypes)
		{
			Scope s = new Scope();
			s.Name = name;
			s.Variables.Add(new UnSchemedField("LimitedDeptID", new SupportedType("int"), "", "单位"));
			s.Variables.Add(new UnSchemedField("LimitedDeptName", new SupportedType("string"), "", "单位名称"));
			s.Expression = new Expression(condition);
			s.ES = new EtypeSelection(etypes);
			s.Save(ctx);
			return s;
		}

		/// <summary>
		/// Builds an unsaved FieldPurview for one field, etype and scope. read and write are
		/// purview IDs, and 0 stands for no purview.
		/// </summary>
		static FieldPurview Setting(string field, int etype, Scope scope, int read, int write)
		{
			FieldPurview fp = new FieldPurview();
			fp.Field = new DataField(field, "");
			fp.Etype = new EtypeData(etype);
			fp.ScopeID = scope.ID;
			fp.ReadID = read;
			fp.WriteID = write;
			return fp;
		}

		[Fact]
		public void ScopeIsSavedWithVariablesAndEtypesListedAndDeleted()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				Scope s = NewScope(ctx, "测试范围", "dept_id=$1", "1");
				Assert.True(s.ID > 1);
				Scope read = ScopeDataAccess.SearchByID(s.ID, ctx);
				Assert.Equal("测试范围", read.Name);
				Assert.Equal(new[] { "LimitedDeptID", "LimitedDeptName" }, Enumerable.Range(0, 2).Select(i => read.Variables[i].Name));
				Assert.Equal("int", read.Variables[0].DataType.ShortName);
				Assert.Equal("单位名称", read.Variables[1].Desc);
				Assert.Equal("dept_id=$1", read.Expression.Exp);
				Assert.Equal("1", read.ES.ToString());

				read.Desc = "改过";
				UnSchemedFieldCollection kept = new UnSchemedFieldCollection();
				kept.Add(read.Variables[0]);
				read.Variables = kept;
				// *0 survives the save and reload as the same text, as does removing the second
				// variable.
				read.ES = new EtypeSelection("*0");
				read.Save(ctx);
				Scope again = ScopeDataAccess.SearchByID(s.ID, ctx);
				Assert.Equal("改过", again.Desc);
				Assert.Equal(1, again.Variables.Count);
				Assert.Equal("*0", again.ES.ToString());
				Assert.Contains(ScopeDataAccess.List(ctx), x => x.ID == s.ID && x.Name == "测试范围");

				ScopeDataAccess.Delete(s, ctx);
				Assert.Null(ScopeDataAccess.SearchByID(s.ID, ctx));
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void ClauseFillsLogonAttributesAndAddsTheEtypeCondition()
		{
			// The name holds a quote so the clause has to escape it.
			Context ctx = Fx.Ctx("LimitedDeptID=1;LimitedDeptName=O'示例");
			try
			{
				Scope all = NewScope(ctx, "全部类型", "dept_id=$1 and dept_name<>$2", "*0");
				string clause = all.Clause(ctx);
				// The int $1 goes in as 1, and the string $2 is quoted with its quote doubled,
				// giving 'O''示例'. The condition is wrapped in brackets. *0 adds no etype test, and
				// the clause matches one departmentfix row.
				Assert.Equal("(dept_id=1 and dept_name<>'O''示例')", clause);
				Assert.Equal(1, Fx.Count(ctx, "select count(*) from departmentfix where " + clause));

				Scope some = NewScope(ctx, "在职", "dept_id=$1", "2,1");
				// The selection 2,1 becomes an etype_id in list in ascending order, joined to the
				// condition with and. The same clause comes from the scope as loaded from the
				// database.
				Assert.Equal("(dept_id=1) and (etype_id in (1,2))", some.Clause(ctx));
				Assert.Equal("(dept_id=1) and (etype_id in (1,2))", ScopeDataAccess.SearchByID(some.ID, ctx).Clause(ctx));

				// text that is not a number is quoted rather than read as 0; a real 0 stays a number
				Assert.Equal("(dept_id='abc' and dept_name<>'x')", all.Clause(Fx.Ctx("LimitedDeptID=abc;LimitedDeptName=x")));
				Assert.Equal("(dept_id=0 and dept_name<>'x')", all.Clause(Fx.Ctx("LimitedDeptID=0;LimitedDeptName=x")));
				// a logon without the attribute sees nothing
				Assert.Equal("1=2", all.Clause(Fx.Ctx("LimitedDeptID=1")));
				// an empty etype selection matches no rows
				Scope none = NewScope(ctx, "无类型", "dept_id=$1", "");
				Assert.Equal("(dept_id=1) and (1=2)", none.Clause(ctx));

				ScopeDataAccess.Delete(all, ctx);
				ScopeDataAccess.Delete(some, ctx);
				ScopeDataAccess.Delete(none, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void FieldSettingsAreStoredSearchedAndSpreadOverScopes()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				Scope s = NewScope(ctx, "字段范围", "dept_id=$1", "1");
				PurviewT r = Fx.NewPurview(ctx, "读测试");
				PurviewT w = Fx.NewPurview(ctx, "写测试");
				FieldPurview fp = Setting("eua00", 1, s, r.ID, 0);
				FieldPurviewDataAccess.Insert(fp, ctx);
				// SearchByPurview finds the setting through its read purview.
				Assert.Single(FieldPurviewDataAccess.SearchByPurview(r, ctx));
				Assert.Single(FieldPurviewDataAccess.SearchByReadPurview(r, ctx));
				Assert.Empty(FieldPurviewDataAccess.SearchByWritePurview(w, ctx));
				fp.WriteID = w.ID;
				FieldPurviewDataAccess.Update(fp, ctx);
				FieldPurview found = FieldPurviewDataAccess.SearchByWritePurview(w, ctx).Single();
				// After Update, the setting found by its write purview has the stored field,
				// etype, scope, read and write values.
				Assert.Equal(new object[] { "eua00", 1, s.ID, r.ID, w.ID }, new object[] { found.FieldName, found.Etype.ID, found.ScopeID, found.ReadID, found.WriteID });
				Assert.Single(FieldPurviewDataAccess.SearchByScope(s, ctx));
				FieldPurviewDataAccess.LoadDetail(found, ctx);
				Assert.Equal("字段范围", found.Scope.Name);
				Assert.Equal("写测试", found.Write.Name);

				// the scope narrows the requested etypes; etype 0 always matches
				FieldPurviewDataAccess.Insert(Setting("eua00", 0, s, r.ID, 0), ctx);
				FieldPurviewDataAccess.Insert(Setting("eua00", 2, s, r.ID, 0), ctx);
				EtypeCollection ec = new EtypeSelection("1,2").AllEtypes;
				DataFieldCollection fields = new DataFieldCollection();
				fields.Add(new DataField("eua00", ""));
				// The scope allows etype 1 only. Out of the stored 0, 1 and 2 and the requested 1
				// and 2, it keeps 0 and 1. With a null scope all three stored settings come back.
				Assert.Equal(new[] { 0, 1 }, FieldPurviewDataAccess.SearchByFieldsScope(fields, ec, s, ctx).Select(x => x.Etype.ID));
				Assert.Equal(new[] { 0, 1, 2 }, FieldPurviewDataAccess.SearchByFieldsScope(fields, ec, null, ctx).Where(x => x.ScopeID == s.ID).Select(x => x.Etype.ID));

				// the scope's settings: fixed fields per etype, department and section fields, fldConfig fields
				FieldPurview[] ofScope = FieldPurviewDataAccess.FieldPurviewSettingsOfScope(s, ctx);
				Assert.DoesNotContain(ofScope, x => x.FieldName == "emp_id");
				Assert.Contains(ofScope, x => x.FieldName == "emp_name" && x.Etype.ID == 1);
				Assert.Contains(ofScope, x => x.FieldName == "dept_name" && x.Etype.ID == 0);
				Assert.Contains(ofScope, x => x.FieldName == "eua00" && x.Etype.ID == 1 && x.ReadID == r.ID && x.WriteID == w.ID);
				Assert.DoesNotContain(ofScope, x => x.Etype.ID == 2);

				// a field of etype 0 gets one setting per scope that allows etype 0
				FieldPurviewDataAccess.Insert(Setting("dfa01", 0, s, 0, w.ID), ctx);
				Scope wide = NewScope(ctx, "宽范围", "", "*0");
				// dfa01 is stored for etype 0 on s, but s does not allow etype 0 and is left out.
				// The wide *0 scope gets a setting with the default write 0.
				FieldPurview[] ofField = FieldPurviewDataAccess.FieldPurviewSettingsOfField(new DataField("dfa01", ""), ctx);
				Assert.Contains(ofField, x => x.ScopeID == wide.ID && x.WriteID == 0);
				Assert.DoesNotContain(ofField, x => x.ScopeID == s.ID);

				foreach (FieldPurview x in FieldPurviewDataAccess.SearchByScope(s, ctx))
				{
					// The test expects that with both IDs set to 0, SearchByScope finds none of
					// the scope's settings any more.
					x.ReadID = 0;
					x.WriteID = 0;
					FieldPurviewDataAccess.Update(x, ctx);
				}
				Assert.Empty(FieldPurviewDataAccess.SearchByScope(s, ctx));
				ScopeDataAccess.Delete(s, ctx);
				ScopeDataAccess.Delete(wide, ctx);
				PurviewDataAccess.Delete(r, ctx);
				PurviewDataAccess.Delete(w, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void CanReadAndWriteFollowTheStoredPurviewsAndTheLogonBits()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				Scope s = NewScope(ctx, "读写范围", "dept_id=$1", "*0");
				PurviewT r = Fx.NewPurview(ctx, "读字段");
				FieldPurviewDataAccess.Insert(Setting("eub01", 0, s, r.ID, 0), ctx);
				FieldPurviewDataAccess.Insert(Setting("pv_id", 1, s, r.ID, 0), ctx);
				EtypeCollection ec = new EtypeSelection("0,1,2").AllEtypes;
				// reader holds the bit of the read purview r, and other holds only bit 1.
				Context reader = Fx.Ctx("", r.ID);
				Context other = Fx.Ctx("", 1);

				Assert.True(PurviewManager.CanRead(s, new DataField("eub01", ""), ec, reader));
				Assert.False(PurviewManager.CanRead(s, new DataField("eub01", ""), ec, other));
				// a stored 0 (no purview) refuses writing
				Assert.False(PurviewManager.CanWrite(s, new DataField("eub01", ""), ec, reader));
				// a field with no stored setting is refused
				Assert.False(PurviewManager.CanRead(s, new DataField("eub02", ""), ec, reader));
				// fixed fields may always be read
				Assert.True(PurviewManager.CanRead(s, new DataField("emp_name", ""), ec, other));

				// an "_id" field needs a setting for every real etype: etype 2 is missing
				DataFieldCollection fields = new DataFieldCollection();
				fields.Add(new DataField("eub01", ""));
				fields.Add(new DataField("pv_id", ""));
				// Etype 0 is not counted for the _id field. pv_id is stored only for etype 1, so
				// the reader lacks pv_id for etype 2.
				FieldPurview[] lack = PurviewManager.CanRead(s, fields, ec, reader);
				Assert.Equal(new[] { "pv_id:2" }, lack.Select(x => x.FieldName + ":" + x.Etype.ID));
				Assert.Equal("读写范围", lack[0].Scope.Name);
				FieldPurview[] lackOther = PurviewManager.CanRead(s, fields, ec, other);
				// other lacks eub01 at etype 0, where r's bit is needed, and pv_id at both 1 and
				// 2. The missing entries carry their Scope and Read details.
				Assert.Equal(new[] { "eub01:0", "pv_id:1", "pv_id:2" }, lackOther.Select(x => x.FieldName + ":" + x.Etype.ID).OrderBy(x => x));
				Assert.Equal("读字段", lackOther.First(x => x.FieldName == "eub01").Read.Name);
				// All three fail for writing: eub01 and pv_id:1 are stored with write 0, and
				// pv_id:2 has no setting.
				Assert.Equal(3, PurviewManager.CanWrite(s, fields, ec, reader).Length);

				foreach (FieldPurview x in FieldPurviewDataAccess.SearchByScope(s, ctx))
					FieldPurviewDataAccess.Delete(x, ctx);
				ScopeDataAccess.Delete(s, ctx);
				PurviewDataAccess.Delete(r, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}

		[Fact]
		public void ObjectPurviewsAreStoredSearchedAndChecked()
		{
			Context ctx = Fx.Ctx("");
			try
			{
				// Removes a row for object 9201 left over from an earlier run.
				ctx.ExecuteNonQuery("delete from CommonPurview where id=9201");
				Scope s = NewScope(ctx, "对象范围", "", "*0");
				PurviewT p = Fx.NewPurview(ctx, "对象权限");
				PurviewT q = Fx.NewPurview(ctx, "对象权限二");
				CommonPurviewObject o = new CommonPurviewObject("9201", "测试对象");
				o.ScopeID = s.ID;
				// The purview is stored on the object under the attribute name p1.
				o.SetPurviewByName("p1", p);
				ObjectPurviewDataAccess.Insert(o, ctx);

				ObjectPurview found = ObjectPurviewDataAccess.SearchByObjectScope(o, s, ctx).Single();
				Assert.Equal(p.ID, found.GetPurviewByName("p1").ID);
				Assert.Single(ObjectPurviewDataAccess.SearchByObjectScope(o, null, ctx));
				Assert.Single(ObjectPurviewDataAccess.SearchByPurview(o, p, ctx));
				Assert.Single(ObjectPurviewDataAccess.SearchByScope(o, s, ctx));
				ObjectPurviewDataAccess.LoadDetail(found, ctx);
				Assert.Equal("对象范围", found.ScopeName);
				Assert.Equal("对象权限", found.GetPurviewByName("p1").Name);
				ObjectPurview[] settings = ObjectPurviewDataAccess.ObjectPurviewSettingsOfScope(o, s, ctx);
				Assert.Equal(p.ID, settings.Single().GetPurviewByName("p1").ID);
				// a row keeps its own object, whichever object searches
				CommonPurviewObject other = new CommonPurviewObject("9299", "测试对象");
				// Searching the scope as object 9299 returns the 9201 row with its own object ID.
				// Its settings for 9299 have no p1 purview.
				Assert.Equal("9201", ObjectPurviewDataAccess.SearchByScope(other, s, ctx).Single().IPO.PurviewObjectID);
				Assert.Null(ObjectPurviewDataAccess.ObjectPurviewSettingsOfScope(other, s, ctx).Single().GetPurviewByName("p1"));

				// the attribute is named by its text; a logon lacking the bit gets the missing purview
				Assert.Equal(new[] { p.ID }, PurviewManager.HasPurview(o, s, "测试对象", Fx.Ctx("", q.ID)).Select(x => x.ID));
				Assert.Empty(PurviewManager.HasPurview(o, s, "测试对象", Fx.Ctx("", p.ID)));
				Assert.Null(PurviewManager.HasPurview(new CommonPurviewObject("9299", "x"), s, "x", ctx));

				o.SetPurviewByName("p1", q);
				ObjectPurviewDataAccess.Update(o, ctx);
				Assert.Empty(ObjectPurviewDataAccess.SearchByPurview(o, p, ctx));
				Assert.Single(ObjectPurviewDataAccess.SearchByPurview(o, q, ctx));
				// Setting p1 to null and updating leaves the row with no purview for p1.
				o.SetPurviewByName("p1", null);
				ObjectPurviewDataAccess.Update(o, ctx);
				Assert.Null(ObjectPurviewDataAccess.SearchByObjectScope(o, s, ctx).Single().GetPurviewByName("p1"));

				ObjectPurviewDataAccess.Delete(o, ctx);
				Assert.Empty(ObjectPurviewDataAccess.SearchByScope(o, s, ctx));
				ScopeDataAccess.Delete(s, ctx);
				PurviewDataAccess.Delete(p, ctx);
				PurviewDataAccess.Delete(q, ctx);
			}
			finally
			{
				ctx.Close();
			}
		}
	}
}
