/*
 * Reads and writes rows of the FieldPurview table. Each row is keyed by field name, etype id and
 * scope id, and carries nullable read and write permission ids. The search methods build SQL,
 * iterate the context's Reader, map each row through LoadFromReader and close the reader before
 * returning an array. Update is a delete followed by an insert. The two Settings methods build a
 * grid of candidate field, etype and scope entries from fixed field lists and fldConfig, then
 * overlay the stored permissions by matching scope, etype and field name.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Soap;
using System.Data;
using Salary.Common.Time ;
using System.Text;

using Salary.Common ;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.Etype;

namespace Salary.Purview
{
	/// <summary>
	/// FieldPurview 的数据访问类。
	/// </summary>
	public class FieldPurviewDataAccess
	{
		/// <summary>
		/// Column order must match every select list here: field name, etype id, scope id, read id,
		/// write id. Null permission columns leave ReadID and WriteID at their default of 0, which
		/// Insert writes back as null.
		/// </summary>
		private static void LoadFromReader(FieldPurview fp,IDataReader idr)
		{
			fp.Field.FieldName = idr.GetString(0) ;
			fp.Etype.ID = idr.GetInt32(1);
			fp.ScopeID = idr.GetInt32(2);
			if(!idr.IsDBNull(3))
				fp.ReadID = idr.GetInt32(3) ;
			if(!idr.IsDBNull(4))
				fp.WriteID = idr.GetInt32(4);
		}
		public static FieldPurview[] SearchByPurview(Purview purview , Context context)
		{
			// Matches rows where the purview grants either read or write, ordered by field name
			// then etype.
			context.ExecuteReader("select field_name,etype_id,scope_id,read_purview,write_purview from FieldPurview where read_purview=" + purview.ID.ToString() + " or write_purview="+ purview.ID.ToString() + " order by 1,2");
			IDataReader idr = context.Reader ;
			ArrayList ali = new ArrayList();
			while(idr.Read())
			{//加入RecordSet
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,idr);
				ali.Add( fp);
			}
			// The reader is closed once all rows are copied, since callers receive only the array.
			idr.Close();
			return (FieldPurview[])ali.ToArray(typeof(Salary.Purview.FieldPurview));		
		}
		public static FieldPurview[] SearchByReadPurview(Purview purview , Context context)
		{
			context.ExecuteReader("select field_name,etype_id,scope_id,read_purview,write_purview from FieldPurview where read_purview=" + purview.ID.ToString() + " order by 1,2");
			IDataReader idr = context.Reader ;
			ArrayList ali = new ArrayList();
			while(idr.Read())
			{//加入RecordSet
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,idr);
				ali.Add(fp );
			}
			idr.Close();
			return (FieldPurview[])ali.ToArray(typeof(Salary.Purview.FieldPurview));		
		}
		public static FieldPurview[] SearchByWritePurview(Purview purview , Context context)
		{
			context.ExecuteReader("select field_name,etype_id,scope_id,read_purview,write_purview from FieldPurview where write_purview=" + purview.ID.ToString() + " order by 1,2");
			IDataReader idr = context.Reader ;
			ArrayList ali = new ArrayList();
			while(idr.Read())
			{//加入RecordSet
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,idr);
				ali.Add(fp );
			}
			idr.Close();
			return (FieldPurview[])ali.ToArray(typeof(Salary.Purview.FieldPurview));		
		}
		public static FieldPurview[] SearchByScope(Scope scope , Context context)
		{
			// Unlike the purview searches, this query has no order by, so row order is left to the
			// database.
			context.ExecuteReader("select field_name,etype_id,scope_id,read_purview,write_purview from FieldPurview where scope_id=" + scope.ID.ToString());
			IDataReader idr = context.Reader ;
			ArrayList ali = new ArrayList();
			while(idr.Read())
			{//加入RecordSet
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,idr);
				ali.Add(fp );
			}
			idr.Close();
			return (FieldPurview[])ali.ToArray(typeof(Salary.Purview.FieldPurview));		
		}
		/// <summary>
		/// An entry with neither permission is stored as no row at all. Otherwise the row with the
		/// same field, etype and scope is removed and a fresh one is inserted; because Delete
		/// always returns true, the insert always runs.
		/// </summary>
		public static bool Update(FieldPurview fp , Context context)
		{
			if(fp.ReadID == 0  && fp.WriteID == 0)
			{
				return Delete(fp, context);
			}
			return Delete(fp, context) && FieldPurviewDataAccess.Insert(fp, context) ;
		}

		public static bool Insert(FieldPurview fp , Context context)
		{
			// A permission id of 0 is written as SQL null, mirroring how LoadFromReader maps null
			// back to 0.
			StringBuilder sb = new StringBuilder("insert into FieldPurview (field_name,etype_id,scope_id,read_purview,write_purview) values(") ;
			sb.Append(context.db.DBString(fp.Field.FieldName));
			sb.Append(",");
			sb.Append(fp.Etype.ID);
			sb.Append(",");
			sb.Append(fp.ScopeID);
			sb.Append(",");
			if(fp.ReadID == 0)
			{
				sb.Append("null");
			}
			else
			{
				sb.Append(fp.ReadID);
			}
			sb.Append(",");
			if(fp.WriteID == 0)
			{
				sb.Append("null");
			}
			else
			{
				sb.Append(fp.WriteID);
			}
			sb.Append(")");
			context.ExecuteNonQuery(sb.ToString());
			return true;
		}

		/// <summary>
		/// This deletes by the key triple alone, whatever read and write values the row held, and
		/// returns true whether or not a row existed.
		/// </summary>
		public static bool Delete(FieldPurview fp , Context context)
		{
			context.ExecuteNonQuery("Delete from FieldPurview where field_name=" 
				+ context.db.DBString(fp.Field.FieldName) + " and etype_id = " + fp.Etype.ID +" and scope_id=" 
				+ fp.ScopeID.ToString());
			return true ;
		}
		/// <summary>
		/// Etype is replaced only when EtypeHelper finds data. Scope, Write and Read take whatever
		/// SearchByID returns, and each setter copies the ID back only for a non-null result.
		/// </summary>
		public static void LoadDetail(FieldPurview fp , Context context)
		{
			EtypeData ed = EtypeHelper.GetEtypeData(fp.Etype.ID);
			if(ed != null)
			{
				fp.Etype = ed;
			}
			fp.Scope = ScopeDataAccess.SearchByID(fp.ScopeID ,context ) ;
			fp.Write = PurviewDataAccess.SearchByID(fp.WriteID , context) ; 
			fp.Read = PurviewDataAccess.SearchByID(fp.ReadID , context) ; 
		}
		public static void LoadDetail(FieldPurview[] fps , Context context)
		{
			for(int i = 0 ; i < fps.Length ; i ++)
			{
				LoadDetail(fps[i], context);
			}
		}
		/// <summary>
		/// A null fields, ec or scope argument drops that filter. For two fields, the loop opens
		/// the in-list at i = 0, adds a comma after the first field and closes it after the second;
		/// an empty collection adds nothing.
		/// </summary>
		public static FieldPurview[] SearchByFieldsScope(DataFieldCollection fields, EtypeCollection ec,Scope scope , Context context)
		{
			EtypeCollection ec2 = new EtypeCollection();
			EtypeSelection es  ;
			if(scope == null)
			{
				// A null scope is replaced by an empty Scope only to build the selection; the
				// scope_id filter below still needs a scope with ID above 0.
				es = new EtypeSelection(new Scope(),context);
			}
			else
			{
				es = new EtypeSelection(scope,context);
			}
			if(es.AllEtypes.Count > 0 && ec != null)
			{
				// The etypes from the scope narrow the given ones only when both are present.
				ec2 = ec.And( es.AllEtypes);				
			}
			else
			{
				// Otherwise the given collection is used as is, and when it is null or empty no
				// etype filter is added.
				ec2 = ec;
			}
			string etype_str = "" ;
			if(ec2 != null &&ec2.Count >0)
			{
				// Etype 0 is always kept in the list, so rows stored with etype 0, such as the
				// department and section entries, still match.
				etype_str =" and etype_id in (0," + ec2.ToString() + ")";
			}
			
			StringBuilder sb = new StringBuilder("select field_name,etype_id,scope_id,read_purview,write_purview from FieldPurview where 1=1 ");
			
			if(fields != null)
			{
				for(int i = 0 ; i < fields.Count ; i ++)
				{
					if(i == 0)
					{
						sb.Append(" and field_name in (");
					}
					sb.Append(context.db.DBString(fields[i].FieldName));
					if(i < fields.Count -1)
					{
						sb.Append(",");
					}
					else
					{
						sb.Append(")");
					}
				}
			}
			sb.Append(etype_str);
			if(scope != null && scope.ID > 0)
			{
				sb.AppendFormat(" and Scope_id={0}",scope.ID);
			}
			sb.Append(" order by 1,2 ,3");
			ArrayList ali = new ArrayList();
			context.ExecuteReader(sb.ToString());
			while(context.Reader.Read())
			{
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,context.Reader);
				ali.Add(fp);
			}
			context.Reader.Close();
			return (FieldPurview[])ali.ToArray(typeof(Salary.Purview.FieldPurview));
		}
		/// <summary>
		/// 取得属于某个范围的所有属性设置
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static FieldPurview[] FieldPurviewSettingsOfScope(Scope scope , Context context)
		{
			//得到本Scope中的所有Etype 
			EtypeSelection es = new EtypeSelection(scope , context);
			// The etype > 0 test and the name prefixes decide which configured fields appear. When
			// the scope has etypes, the list is narrowed further to those.
			string etype_str = " and (etype>0 or fld_name like 'df%'or fld_name like 'du%' or fld_name like 'sf%')";
			if(es.AllEtypes.Count > 0)
			{
				etype_str += " and etype in (" + es.AllEtypes.ToString()  + ")";
			}
			// Rows are selected as name, etype, scope id, 0, 0 so LoadFromReader can map them like
			// FieldPurview rows with both permission ids at 0. The current date must fall inside
			// all four date bounds, and distinct drops repeated name and etype pairs.
			string sql = "select distinct fld_name,etype,"+scope.ID +",0,0 from fldConfig where fld_inuse= 'y'  and bgn_date<=" + context.db.DBString(TimeController.CurrentDate(context)) + " and end_date>=" + context.db.DBString(TimeController.CurrentDate(context)) + " and implement_date<=" + context.db.DBString(TimeController.CurrentDate(context)) + " and disable_date>=" + context.db.DBString(TimeController.CurrentDate(context)) + etype_str + " order by 1,2";
			
			ArrayList ali = new ArrayList();
			EtypeSelection esx;
			// With no etypes in the scope, the selection built from "*0" supplies the etypes for
			// the employee fixed fields instead.
			if(es.AllEtypes.Count == 0)
			{
				esx = new EtypeSelection("*0");
			}
			else
			{
				esx = es;
			}
			for(int i = 0 ; i < esx.AllEtypes.Count ; i ++)
			{			
				// Only etypes with ID above 0 get employee fixed-field entries: one per field per
				// etype, starting at index 1. For example, 2 etypes and 5 fixed fields give 2 × 4
				// = 8 entries.
				if(esx.AllEtypes[i].ID > 0)
				{
					for(int j = 1 ; j < Salary.Common.Field.DataTable.EmployeeFix.FixFields.Count ; j ++)
					{
						FieldPurview fp = new FieldPurview();
						fp.Field = Salary.Common.Field.DataTable.EmployeeFix.FixFields[j];
						fp.ReadID = 0;
						fp.ScopeID = scope.ID;
						fp.WriteID = 0;
						fp.Etype.ID   = esx.AllEtypes[i].ID  ;
						ali.Add(fp);
					}
				}
			}
			// Department fixed fields are added once with etype 0, also starting at index 1.
			for(int j = 1 ; j < Salary.Common.Field.DataTable.DepartmentFix.FixFields.Count ; j ++)
			{
				FieldPurview fp = new FieldPurview();
				fp.Field = Salary.Common.Field.DataTable.DepartmentFix.FixFields[j];
				fp.ReadID = 0;
				fp.ScopeID = scope.ID;
				fp.WriteID = 0;
				fp.Etype.ID   = 0;
				ali.Add(fp);
			}
			// Section fixed fields start at index 2, so the first two are left out.
			for(int j = 2 ; j < Salary.Common.Field.DataTable.Section.FixFields.Count ; j ++)//id sc_unit empno不要
			{
				FieldPurview fp = new FieldPurview();
				fp.Field = Salary.Common.Field.DataTable.Section.FixFields[j];
				fp.ReadID = 0;
				fp.ScopeID = scope.ID;
				fp.WriteID = 0;
				fp.Etype.ID   = 0;
				ali.Add(fp);
			}
			context.ExecuteReader(sql);
			while(context.Reader.Read())
			{
				FieldPurview fp = new FieldPurview();
				LoadFromReader(fp,context.Reader);				
				ali.Add(fp);
			}
			context.Reader.Close();
			// Stored settings for this scope, with no field or etype filter, are overlaid onto the
			// grid. Entries with no stored row keep 0 for both permissions, and if several stored
			// rows match, the last one wins.
			FieldPurview[] fps = FieldPurviewDataAccess.SearchByFieldsScope(null,null,scope,context);
			for(int i = 0 ; i < ali.Count ; i ++)
			{
				FieldPurview fp = (FieldPurview)ali[i];
				for(int j = 0 ; j < fps.Length ; j ++)
				{
					if(fps[j].ScopeID == fp.ScopeID && fps[j].Etype.ID == fp.Etype.ID && fps[j].FieldName == fp.FieldName)
					{
						fp.ReadID = fps[j].ReadID;
						fp.WriteID = fps[j].WriteID;
					}
				}
			}
			return (FieldPurview[])ali.ToArray(typeof(FieldPurview));
		}
		/// <summary>
		/// 得到单个字段与所有集合相关的属性设置
		/// </summary>
		/// <param name="field"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static FieldPurview[] FieldPurviewSettingsOfField(DataField field , Context context)
		{
			EtypeCollection ec = new EtypeCollection();
			
			// A name containing "_id" after its first character, or a field from a fixed table, is
			// checked against every etype of the "*0" selection except 0; any other field is
			// checked only against etype 0.
			if(field.FieldName.IndexOf("_id") > 0 || field.Table.Category == DataTableCategoryEnum.Fix)
			{
				EtypeSelection es = new EtypeSelection("*0");
				ec.Add(es.AllEtypes);
				ec.Remove(new EtypeData(0));
			}
			else
			{
				ec.Add(new EtypeData(0));
			}

			string etype_str = " and etype in (" + ec.ToString()  + ")";
			
			ArrayList ali = new ArrayList();
			// Non-fixed fields take their etypes from active fldConfig rows for this name. A fixed
			// field instead gets one placeholder entry with etype 0 and scope 0.
			if(!field.IsFix)
			{
				string sql = "select distinct fld_name,etype,0,0,0 from fldConfig where fld_name = "+ context.db.DBString(field.FieldName) + " and fld_inuse= 'y'  and bgn_date<=" + context.db.DBString(TimeController.CurrentDate(context)) + " and end_date>=" + context.db.DBString(TimeController.CurrentDate(context)) + " and implement_date<=" + context.db.DBString(TimeController.CurrentDate(context)) + " and disable_date>=" + context.db.DBString(TimeController.CurrentDate(context)) + etype_str + " order by 1,2";
				
				
				context.ExecuteReader(sql);
				while(context.Reader.Read())
				{
					FieldPurview fp = new FieldPurview();
					LoadFromReader(fp,context.Reader);
					ali.Add(fp);
				}
				context.Reader.Close();
			}
			else
			{
				FieldPurview fp = new FieldPurview();
				fp.Field = field;
				fp.ReadID = 0;
				fp.WriteID = 0;
				fp.Etype.ID   = 0  ;
				fp.ScopeID = 0;
				ali.Add(fp);
			}

			ArrayList ali2 = new ArrayList();
			Scope[] scopes = ScopeDataAccess.List(context);
			for(int i = 0 ; i < scopes.Length ; i ++)
			{
				// For each scope, ec is combined through And with that scope's etypes, and a new
				// entry is added for every candidate whose etype the result contains.
				EtypeCollection ecx = ec.And(new EtypeSelection(scopes[i],context).AllEtypes);
				for(int j = 0 ; j < ali.Count ; j ++)
				{
					FieldPurview fpa = (FieldPurview)ali[j];
					if(ecx.ContainEtype(fpa.Etype))
					{
						FieldPurview fpb = new FieldPurview();
						fpb.Field  = field ;
						fpb.Etype = fpa.Etype;
						fpa.ReadID = 0;
						fpa.WriteID = 0;
						fpb.ScopeID = scopes[i].ID ;
						ali2.Add(fpb);
					}
				}
			}
			DataFieldCollection dfc = new DataFieldCollection();
			dfc.Add(field);
			// Stored rows for this field and the candidate etypes, across all scopes, are copied
			// onto entries with the same scope, etype and field name. Entries with no match keep 0
			// for both permissions.
			FieldPurview[] fps = FieldPurviewDataAccess.SearchByFieldsScope(dfc,ec,null,context);
			for(int i = 0 ; i < ali2.Count ; i ++)
			{
				FieldPurview fp = (FieldPurview)ali2[i];
				for(int j = 0 ; j < fps.Length ; j ++)
				{
					if(fps[j].ScopeID == fp.ScopeID && fps[j].Etype.ID == fp.Etype.ID && fps[j].FieldName == fp.FieldName)
					{
						fp.ReadID = fps[j].ReadID;
						fp.WriteID = fps[j].WriteID;
					}
				}
			}
			return (FieldPurview[])ali2.ToArray(typeof(FieldPurview));
		}
	}
}
