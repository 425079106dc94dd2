/*
 * Serves RawPurview records from an in-memory list loaded once per connection string and kept in a
 * static Hashtable, so lookups by name, ID or purview scan that list instead of querying. The
 * cached objects are handed out directly, so changing a returned record changes the cache too.
 * Update writes one link and keeps the cache, while SetRawPurview rewrites links in bulk and drops
 * the cache so the next call reloads it.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using Salary.Common.Context;

namespace Salary.Purview
{
	/// <summary>
	/// 作用:数据层，处理所有与RawPurview表操作
	/// </summary>
	public class RawPurviewDataAccess
	{
		static Hashtable _htRaws;
		static RawPurviewDataAccess()
		{
            _htRaws = new Hashtable();
		}
        /// <summary>
        /// The first call for a connection string loads the whole table, and later calls return
        /// that same array.
        /// </summary>
        public static RawPurview[] RawPurviews(Context context)
		{
			RawPurview[] raws;
            if(_htRaws.Contains(context.db.DbConnectString))
			{
				raws  =(RawPurview[]) _htRaws[context.db.DbConnectString];
			}
			else
			{
                raws  =RawPurviewDataAccess.List (context);
                _htRaws [context.db.DbConnectString] = raws;
			}
			return raws;
		}

		/// <summary>
		/// Expects the columns in the order ID, name, purview ID; a NULL purview ID leaves
		/// PurviewID at 0.
		/// </summary>
		private static void LoadFromReader(RawPurview rawPurview,IDataReader idr)
		{                                                                
			rawPurview.ID = idr.GetInt32(0); 
			if(!idr.IsDBNull(1))
				rawPurview.Name = idr.GetString(1);                                  
			if(!idr.IsDBNull(2))
				rawPurview.PurviewID = idr.GetInt32(2); 
		}

		#region 数据层基本方法

        /// <summary>
        /// Uses an exact, case-sensitive match and returns the first record with that name, or
        /// null.
        /// </summary>
        public static RawPurview SearchByName(string name,Context context)
		{
			RawPurview[] raws = RawPurviews(context);
			for(int i=0;i<raws.Length;i++)
			{
				if(raws[i].Name== name)return raws[i];
			}
			return null;
		}

        public static RawPurview SearchByID(int id,Context context)
        {
            RawPurview[] raws  = RawPurviews(context);
            for(int i=0;i<raws.Length;i++)
            {
                if(raws[i].ID  == id)
                    return raws[i];
            }
            return null;
        } 

		private static RawPurview[] List(Context context)
		{
			ArrayList al = new ArrayList();
			context.ExecuteReader("select raw_purview_id,raw_purview_name,purview_id from RawPurview order by 1" );
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
                RawPurview rawPurview = new RawPurview();
                LoadFromReader(rawPurview,idr);
				
				al.Add(rawPurview);
			}
			idr.Close();

            return (RawPurview[])al.ToArray(Type.GetType("Salary.Purview.RawPurview"));
		}

		public static RawPurview[] SearchByPurview(Purview purview,Context context)
		{
            RawPurview[] raws = RawPurviews(context);
			ArrayList al = new ArrayList();
			for(int i=0;i<raws.Length;i++)
			{
				if(raws[i].PurviewID == purview.ID)
				{
					al.Add(raws[i]);
				}
			}
			return (RawPurview[])al.ToArray(Type.GetType("Salary.Purview.RawPurview"));
		}

		/// <summary>
		/// Works against the cached record with the same ID. An unchanged PurviewID returns true
		/// without writing, and an ID not found in the cache also returns true with nothing
		/// written. The cached record is changed before the SQL runs.
		/// </summary>
		public static bool Update(RawPurview rawPurview,Context context)
		{
            RawPurview[] raws  = RawPurviews(context);

			for(int i=0;i<raws.Length;i++)
			{
				if(raws[i].ID == rawPurview.ID)
				{
					if(raws[i].PurviewID == rawPurview.PurviewID )return true;
					raws[i].PurviewID = rawPurview.PurviewID ;
					if(rawPurview.ID == 0)
					    return false;
					else
					{
						StringBuilder sqlCmd = new StringBuilder("update RawPurview set purview_id='");
						sqlCmd.Append(rawPurview.PurviewID +"'");
                        sqlCmd.Append(" where raw_purview_id="+rawPurview.ID.ToString());
						context.ExecuteNonQuery(sqlCmd.ToString());

						_htRaws[context.db.DbConnectString] = raws;
						return true;

					}
				}
			}
		    return true;
		}
		#endregion

		#region LOAD DETAIL

		public static void LoadDetail(RawPurview rp,Context context)
		{
			// If no purview has that ID, Purview becomes null and PurviewID keeps its old value.
			rp.Purview  = PurviewDataAccess .SearchByID (rp.PurviewID,context);
		}

		public static void LoadDetail(RawPurview[] rps,Context context)
		{
			for(int i=0;i<rps.Length ;i++)
			{
				LoadDetail(rps[i],context);
			}
		}

		public static bool SetRawPurview(Purview purview,RawPurview[] rawPurviews,Context context)
		{
			// Unlinks every operation from this purview first and then links each given one, so
			// the purview ends with exactly the passed set. An empty array unlinks all of them.
			context.ExecuteNonQuery("update RawPurview set purview_id=null where purview_id=" + purview.ID.ToString());
			string cmd = "update RawPurview set purview_id=" + purview.ID + " where raw_purview_id={0}";
			for(int i=0;i<rawPurviews.Length ;i++)
			{
				context.ExecuteNonQuery(string.Format (cmd,rawPurviews[i].ID));
			}
			_htRaws.Remove(context.db.DbConnectString);
			return true;
		}
		#endregion

	}
}
