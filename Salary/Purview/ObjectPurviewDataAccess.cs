/*
 * Reads and writes rows of a per-object permission table whose table name, key column, attribute
 * columns and scope switch all come from the IPurviewObject held in each ObjectPurview (op.IPO).
 * Every statement is built as SQL text in the same column order: the key column, then scope_id
 * when scoping is enabled, then one column per PurviewAttribute entry, whose Value is the column
 * name. Rows read back go through LoadFromReader, which stores only Purview IDs, and LoadDetail
 * later swaps those ID-only stubs for full Purview records. ObjectPurviewSettingsOfScope merges
 * the stored rows of a scope onto every object, so objects without a row still appear.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using Salary.Common.Context;
using Salary.Common.Field;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:数据层，处理所有与objectPurview表操作
	/// </summary>
	public class ObjectPurviewDataAccess
	{
		/// <summary>
		/// Columns are read by name, so the reader must contain scope_id (when scoping is enabled)
		/// and every attribute column. A NULL column leaves that attribute unset rather than
		/// storing a Purview with ID 0. The key column is not read here because op already belongs
		/// to its object.
		/// </summary>
		private static void LoadFromReader(ObjectPurview op,IDataReader idr)
		{                                                                
			if(op.IPO.PurviewScopeEnabled )
			{
				op.ScopeID = (int)idr["scope_id"];
			}
			for(int i=0;i<op.IPO.PurviewAttribute.Count;i++)
			{
				Purview p = new Purview();
				object value = idr[op.IPO.PurviewAttribute[i].Value];
				if(value!=null && !(value is DBNull))
				{
					p.ID = (int)value; 
				    op.SetPurviewByName(op.IPO.PurviewAttribute[i].Value,p);
				}

			}
		}

		#region 数据层基本方法


		public static bool Update(ObjectPurview op,Context context)
		{
			// Attribute columns are written in PurviewAttribute order, and a missing Purview or ID
			// 0 becomes SQL null, so 0 and null both mean no permission is set. For example, with
			// attributes a and b where only b holds ID 5, the set clause is "a=null,b=5".
			StringBuilder SqlCmd = new StringBuilder("update ");
			SqlCmd.Append(op.IPO.PurviewTableName);
			SqlCmd.Append(" set ");
			for(int i=0;i<op.IPO.PurviewAttribute.Count;i++)
			{
				if(i>0)SqlCmd.Append(",");
				SqlCmd.Append(op.IPO.PurviewAttribute[i].Value);
				SqlCmd.Append("=");
				Purview p = op.GetPurviewByName( op.IPO.PurviewAttribute[i].Value);
				if(p==null || p.ID==0)
					SqlCmd.Append("null");
                else SqlCmd.Append(p.ID);
			}

			SqlCmd.Append(" where ");
			SqlCmd.Append(op.IPO.PurviewObjectIDFiled);
			// The object key goes through db.DBString, while Purview IDs and scope_id are appended
			// as bare numbers.
			SqlCmd.Append("="+ context.db.DBString(op.IPO.PurviewObjectID));
			
			// With scoping enabled an object may have one row per scope, so the update is narrowed
			// to op.ScopeID. Without scoping, every row of the object is updated.
			if(op.IPO.PurviewScopeEnabled)
			{
				SqlCmd.Append(" and scope_id="+op.ScopeID );
			}

			context.ExecuteNonQuery(SqlCmd.ToString());
			return true;
		}

		public static bool Insert(ObjectPurview op,Context context)
		{
			// The column list and the values list are built in the same order (key, optional
			// scope_id, attributes) so each value lines up with its column. Changing one of these
			// loops means changing the other.
			StringBuilder SqlCmd = new StringBuilder("insert into ");
			SqlCmd.Append(op.IPO.PurviewTableName);
			SqlCmd.Append("(");
			SqlCmd.Append(op.IPO.PurviewObjectIDFiled);
			if(op.IPO.PurviewScopeEnabled)SqlCmd.Append(",scope_id");
			for(int i=0;i<op.IPO.PurviewAttribute.Count;i++)
			{
				SqlCmd.Append(",");
				SqlCmd.Append(op.IPO.PurviewAttribute[i].Value);
			}
			SqlCmd.Append(") values(");
			SqlCmd.Append(context.db.DBString( op.IPO.PurviewObjectID));

			if(op.IPO.PurviewScopeEnabled)
			{
				SqlCmd.Append(",");
				SqlCmd.Append(op.ScopeID );
			}

			for(int i=0;i<op.IPO.PurviewAttribute.Count;i++)
			{
				SqlCmd.Append(",");
				Purview p = op.GetPurviewByName( op.IPO.PurviewAttribute[i].Value);
				// This applies the same null-or-zero rule as Update.
				if(p==null )
					SqlCmd.Append("null");
				else if( p.ID==0)
					SqlCmd.Append("null");
				else SqlCmd.Append(p.ID);
			}
			SqlCmd.Append(")");
			context.ExecuteNonQuery(SqlCmd.ToString());
			return true;
		}

		public static bool Delete(ObjectPurview op,Context context)
		{
			StringBuilder SqlCmd = new StringBuilder("Delete from ");
			SqlCmd.Append(op.IPO.PurviewTableName);
			SqlCmd.Append(" Where ");
			SqlCmd.Append(op.IPO.PurviewObjectIDFiled);
			SqlCmd.Append("="+context.db.DBString( op.IPO.PurviewObjectID));
			
			
			// As in Update, scoping limits the delete to the row for op.ScopeID; otherwise every
			// row of the object is removed.
			if(op.IPO.PurviewScopeEnabled)
			{
				SqlCmd.Append(" and scope_id="+op.ScopeID );
			}
			
			context.ExecuteNonQuery(SqlCmd.ToString());
			return true;
		}


		#endregion

		#region LOAD DETAIL


		public static void LoadDetail(ObjectPurview op,Context context)
		{
			// Loads the object's own details and the Scope for op.ScopeID before the attribute
			// stubs are replaced.
			op.IPO.GetPurviewObjectDetail(context);
			op.Scope = ScopeDataAccess.SearchByID(op.ScopeID,context);
			for(int i=0;i<op.IPO.PurviewAttribute.Count;i++)
			{
				Purview p = op.GetPurviewByName(op.IPO.PurviewAttribute[i].Value);
				// Attributes with no Purview or ID 0 are left as they are. If SearchByID finds no
				// row, the attribute is set to null.
				if(p!=null && p.ID>0)
				{
					p = PurviewDataAccess.SearchByID(p.ID,context);
					op.SetPurviewByName(op.IPO.PurviewAttribute[i].Value,p);
				}
			}
		}

		public static void LoadDetail(ObjectPurview[] ops,Context context)
		{
			for(int i=0;i<ops.Length;i++)
			{
				LoadDetail(ops[i],context);
			}
		}

		#endregion

		#region SEARCH

		/// <summary>
		/// 指定对象，指定域的对象权限
		/// </summary>
		/// <param name="scope">为null时，不限定域</param>
		public static ObjectPurview[] SearchByObjectScope(IPurviewObject ipo,Scope scope,Context context)
		{
			StringBuilder SqlCmd = new StringBuilder("select ");
			SqlCmd.Append(ipo.PurviewObjectIDFiled);
			if(ipo.PurviewScopeEnabled)SqlCmd.Append(",scope_id");
			for(int i=0;i<ipo.PurviewAttribute.Count;i++)
			{
				SqlCmd.Append(",");
				SqlCmd.Append(ipo.PurviewAttribute[i].Value);
			}
			SqlCmd.Append(" From ");
			SqlCmd.Append(ipo.PurviewTableName);
			SqlCmd.Append(" WHERE ");
			SqlCmd.Append(ipo.PurviewObjectIDFiled);
			SqlCmd.Append("="+context.db.DBString(ipo.PurviewObjectID));
			// A null scope, or an object type without scoping, returns the object's rows for every
			// scope.
			if(ipo.PurviewScopeEnabled && scope!=null)
			{
				SqlCmd.Append(" AND scope_id="+scope.ID);
			}
			 
			ArrayList al = new ArrayList();
			context.ExecuteReader(SqlCmd.ToString());
			while(context.Reader.Read())
			{
				// Each result is created from ipo itself, so all returned entries share the same
				// purview object.
				ObjectPurview op = ipo.CreateObjectPurview();
				LoadFromReader(op,context.Reader);
				al.Add(op);
			}
			context.Reader.Close();

			return(ObjectPurview[])al.ToArray(Type.GetType("Salary.Purview.ObjectPurview"));
		}

		/// <summary>
		/// 指定对象，指定权限要素的对象权限
		/// </summary>
		public static ObjectPurview[] SearchByPurview(IPurviewObject ipo,Purview purview,Context context)
		{
			StringBuilder SqlCmd = new StringBuilder("select ");
			SqlCmd.Append(ipo.PurviewObjectIDFiled);
			if(ipo.PurviewScopeEnabled)SqlCmd.Append(",scope_id");
			for(int i=0;i<ipo.PurviewAttribute.Count;i++)
			{
				SqlCmd.Append(",");
				SqlCmd.Append(ipo.PurviewAttribute[i].Value);
			}
			SqlCmd.Append(" From ");
			SqlCmd.Append(ipo.PurviewTableName);
			SqlCmd.Append(" WHERE ");
			// Matches rows where any attribute column holds purview.ID. For example, with
			// attributes r and w and ID 4 the filter is "r=4 or w=4".
			for(int i=0;i<ipo.PurviewAttribute.Count;i++)
			{
				if(i>0)SqlCmd.Append(" or ");
				SqlCmd.Append(ipo.PurviewAttribute[i].Value);
				SqlCmd.Append("=");
				SqlCmd.Append(purview.ID );
			}
			ArrayList al = new ArrayList();
			context.ExecuteReader(SqlCmd.ToString());
			while(context.Reader.Read())
			{
				// Column 0 is the key column, read as an int, so a separate purview object is
				// created for each row, unlike SearchByObjectScope.
				IPurviewObject purviewObject = ipo.CreatePurviewObject(context.Reader.GetInt32(0));
				ObjectPurview op = purviewObject.CreateObjectPurview();
				LoadFromReader(op,context.Reader);
				al.Add(op);
			}
			context.Reader.Close();

			return(ObjectPurview[])al.ToArray(Type.GetType("Salary.Purview.ObjectPurview"));
		}


		
		/// <summary>
		/// 指定域，指定类型的全部对象权限
		/// </summary>
		public static ObjectPurview[] SearchByScope(IPurviewObject ipo,Scope scope,Context context)
		{
			StringBuilder SqlCmd = new StringBuilder("select ");
			SqlCmd.Append(ipo.PurviewObjectIDFiled);
			if(ipo.PurviewScopeEnabled)SqlCmd.Append(",scope_id");
			for(int i=0;i<ipo.PurviewAttribute.Count;i++)
			{
				SqlCmd.Append(",");
				SqlCmd.Append(ipo.PurviewAttribute[i].Value);
			}
			SqlCmd.Append(" From ");
			SqlCmd.Append(ipo.PurviewTableName);
			// When scoping is enabled, scope must be non-null because its ID is read here. Without
			// scoping the scope argument is ignored and every row of the table is returned.
			if(ipo.PurviewScopeEnabled)
			{
				SqlCmd.Append(" where scope_id=");
				SqlCmd.Append(scope.ID);
			}
			ArrayList al = new ArrayList();
			context.ExecuteReader(SqlCmd.ToString());
			while(context.Reader.Read())
			{
				IPurviewObject purviewObject = ipo.CreatePurviewObject(context.Reader.GetInt32(0));
				ObjectPurview op = purviewObject.CreateObjectPurview();
				LoadFromReader(op,context.Reader);
				al.Add(op);
			}
			context.Reader.Close();

			return(ObjectPurview[])al.ToArray(Type.GetType("Salary.Purview.ObjectPurview"));
		}

		#endregion



		/// <summary>
		/// 指定域内全部对象的对象权限设置
		/// </summary>
		public static ObjectPurview[] ObjectPurviewSettingsOfScope(IPurviewObject ipo,Scope scope,Context context)
		{
			IPurviewObject[] allObjects = ipo.AllObject(context);
			ObjectPurview[] scopePurviews = SearchByScope( ipo, scope,context);

			// The result has one entry per object, in AllObject order, so objects with no stored
			// row in the scope appear with empty attributes.
			ObjectPurview[] ops = new ObjectPurview[allObjects.Length];
			for(int i=0;i<allObjects.Length;i++)
			{
				ObjectPurview op = allObjects[i].CreateObjectPurview();
				 
				for(int j=0;j<scopePurviews.Length;j++)
				{
					// Rows are matched on object ID with Equals. Attribute k of the stored row is
					// copied to attribute k of the new entry, which assumes both IPO instances
					// list their attributes in the same order. If several rows match, the last one
					// wins.
					if(op.IPO.PurviewObjectID.Equals(scopePurviews[j].IPO.PurviewObjectID))
					{
						for(int k=0;k<ipo.PurviewAttribute.Count;k++)
						{
							op.SetPurviewByName(op.IPO.PurviewAttribute[k].Value,scopePurviews[j].GetPurviewByName(scopePurviews[j].IPO.PurviewAttribute[k].Value));
						}
					}
				}
				ops[i] = op;
			}

			return ops;
		}
		 


		public ObjectPurviewDataAccess()
		{ 
		}
	}
}
