/*
 * Stores Purview rows and their links to roles by building SQL text through Context. New IDs come
 * from a per-connection bitmap of the IDs in use, cached in a static Hashtable keyed by connection
 * string and seeded from the table on first use. Insert and Delete drop that cache entry when the
 * table may no longer match it. LoadDetail gathers the linked raw permissions and roles, and
 * SetRole rewrites the role links.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using Salary.Common.Context;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:数据层，处理所有与Purview表操作
	/// </summary>
	public class PurviewDataAccess
	{
		/// <summary>
		/// Maps a connection string to a BitArray of taken purview IDs and is shared by all callers
		/// in the process.
		/// </summary>
		static Hashtable _htNewIDs;
		static PurviewDataAccess()
		{
			_htNewIDs = new Hashtable();
 
		}
		/// <summary>
		/// Finds the lowest free ID from 1 to 247 and marks it taken in the cached bitmap before
		/// returning it, so two calls in a row on one connection give different IDs even before
		/// either row is written. ID 0 is never handed out, since 0 means unsaved. For example,
		/// with IDs 1, 2 and 4 stored, the first call returns 3 and the next returns 5. When all
		/// IDs are taken it throws.
		/// </summary>
		private static int NEWID(Context context)
		{
			BitArray ba = null;
			if(_htNewIDs.Contains(context.db.DbConnectString))
			{
				ba =(BitArray) _htNewIDs[context.db.DbConnectString];
			}
			else
			{
				ba = new BitArray(248,false);
				context.ExecuteReader("select purview_id from purview order by 1");
				IDataReader idr = context.Reader;
				while(idr.Read())
				{
					// Each stored ID indexes the bitmap directly, so stored IDs must be below 248.
					ba[idr.GetInt32(0)] = true;
				}
				idr.Close();
			}
			for(int i=1;i<ba.Length;i++)
			{
				if(ba[i]==false)
				{
					ba[i] = true;
					_htNewIDs[context.db.DbConnectString] = ba;
					return i;
				}
			}
			throw new Exception("权限的种类不可以超过248");
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes an
		/// empty string.
		/// </summary>
		private static string SqlString(string s)
		{
			if(s==null)return "";
			return s.Replace("'","''");
		}

		/// <summary>
		/// Expects the columns in the order ID, name, description. A NULL name or description keeps
		/// the default empty string, and both values are trimmed.
		/// </summary>
		private static void LoadFromReader(Purview purview,IDataReader idr)
		{                                                                
			purview.ID = idr.GetInt32(0); 
			if(!idr.IsDBNull(1))purview.Name = idr.GetString(1).Trim();                                  
			if(!idr.IsDBNull(2))purview.Desc = idr.GetString(2).Trim();
		}

		#region 数据层基本方法

		public static Purview SearchByID(int id,Context context)
		{
			context.ExecuteReader("select Purview_id,Purview_name,Purview_desc from Purview where Purview_id="+id.ToString() );
			IDataReader idr = context.Reader;
			Purview purview = new Purview();
			if(idr.Read())
			{
				LoadFromReader(purview,idr);
				idr.Close();
				return purview;
			}
			else
			{
				idr.Close();
				return null;
			}
		}

		public static Purview[] List(Context context)
		{
			ArrayList al = new ArrayList();
			context.ExecuteReader("select Purview_id,Purview_name,Purview_desc from Purview order by purview_id" );
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Purview purview = new Purview();
				LoadFromReader(purview,idr);
				
				al.Add(purview);
			}
			idr.Close();

			return (Purview[])al.ToArray(Type.GetType("Salary.Purview.Purview"));
		}

		public static Purview[] SearchByRole(Role role,Context context)
		{
			Role[] roles = new Role[1];
			roles[0]=role;
			return SearchByRole(roles,context);
		}

		/// <summary>
		/// Role IDs are joined into a comma list; for example, roles 3 and 7 give "in (3,7)". An
		/// empty array returns early without a query. A purview linked to more than one of the
		/// roles comes back once per link, because the query has no DISTINCT.
		/// </summary>
		public static Purview[] SearchByRole(Role[] roles,Context context)
		{
			if(roles.Length ==0)return new Purview[0];

			StringBuilder sb = new StringBuilder();
			for(int i=0;i<roles.Length;i++)
			{
				sb.Append(roles[i].ID);
				if(i<roles.Length-1)sb.Append(",");
			}
			ArrayList al = new ArrayList();
			context.ExecuteReader("select purview.Purview_id,Purview_name,Purview_desc from Purview,RolePurview where purview.purview_id=rolePurview.purview_id and role_id in (" + sb.ToString()  +  ")  order by 1" );
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				Purview purview = new Purview();
				LoadFromReader(purview,idr);
				
				al.Add(purview);
			}
			idr.Close();

			return (Purview[])al.ToArray(Type.GetType("Salary.Purview.Purview"));
		}

		public static bool Update(Purview purview,Context context)
		{

			// Returns false without touching the database when the purview has not been inserted
			// yet.
			if(purview.ID == 0)
				return false;
			else
			{
				StringBuilder SqlCmd = new StringBuilder("update Purview set Purview_name='");
				SqlCmd.Append(SqlString(purview.Name)+"',");
				SqlCmd.Append("purview_desc='");
				SqlCmd.Append(SqlString(purview.Desc)+"' ");
				SqlCmd.Append("where Purview_id="+purview.ID.ToString());
				context.ExecuteNonQuery(SqlCmd.ToString());
				return true;

			}
		}

		public static bool Insert(Purview purview,Context context)
		{
			// The ID is assigned before the statement runs. On failure the cached bitmap is
			// discarded, so the next NEWID rereads the table instead of treating the attempted ID
			// as taken.
			purview.ID = NEWID ( context);
			StringBuilder SqlCmd = new StringBuilder("insert into Purview (Purview_id,Purview_name,Purview_desc) values(");
			SqlCmd.Append(purview.ID +",'");
			SqlCmd.Append(SqlString(purview.Name) +"','");
			SqlCmd.Append(SqlString(purview.Desc) + "')" );
			try
			{
				context.ExecuteNonQuery(SqlCmd.ToString());
			}
			catch(Exception e)
			{
				_htNewIDs.Remove(context.db.DbConnectString);
				throw e;
			}
			return true;
		}

		public static bool Delete(Purview purview,Context context)
		{
			context.ExecuteNonQuery("Delete from Purview where Purview_id=" +purview.ID.ToString());
			// Dropping the cache lets the deleted ID be handed out again on the next insert.
			_htNewIDs.Remove(context.db.DbConnectString);
			return true;
		}
		#endregion

		#region LOAD DETAIL

		/// <summary>
		/// Both lists are replaced by new ArrayLists on each call, so any earlier contents are
		/// discarded.
		/// </summary>
		public static void LoadDetail(Purview purview,Context context)
		{
			RawPurview[] raws = RawPurviewDataAccess.SearchByPurview(purview,context);
			purview.RawPurviews = new ArrayList();
			for(int i=0;i<raws.Length;i++)
			{
                purview.RawPurviews.Add(raws[i]);
			}

			purview.Roles = new ArrayList();
			Role[] roles = RoleDataAccess.SearchByPurview(purview,context);
			for(int i=0;i<roles.Length;i++)
			{
				purview.Roles.Add(roles[i]);
			}


		}

		#endregion

		#region SET

		public static bool SetRole(Purview purview,Role[] roles,Context context)
		{
			// Replaces all role links: the purview's existing rows are deleted first, then one row
			// is inserted per role. An empty array leaves the purview with no roles.
			context.ExecuteNonQuery("delete from RolePurview where purview_id=" + purview.ID.ToString());
			string cmd = "insert into RolePurview(purview_id,role_id) values (" + purview.ID + ",{0})";
			for(int i=0;i<roles.Length;i++)
			{
				context.ExecuteNonQuery(string.Format(cmd,roles[i].ID));
			} 
			return true;
		}
		#endregion
	}
}
