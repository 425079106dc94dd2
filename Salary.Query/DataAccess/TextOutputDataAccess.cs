/*
 * Handles text output module definitions in two ways: a file lookup by name in a resource
 * directory, and TextOutput table access backed by a static cache with one entry per connection.
 * TextOutputList fills the cache on a miss by reading all rows ordered by name through
 * LoadFromReader. SearchById reads one row straight from the table. Insert, Update and Delete
 * write through the context and then call ReloadTextOutputs, which clears every cached connection
 * and reloads only the current one.
 */
using System;
using System.IO;
using System.Data;
using Salary.SystemFramework;
using Salary.Common;
using Salary.Common.Context;
using System.Collections;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 文本输出模块数据访问
	/// </summary>
	public class TextOutputDataAccess
	{
		public TextOutputDataAccess()
		{}


        /// <summary>
        /// Set once in the static constructor from the resource configuration; SearchByName
        /// concatenates file names onto it without adding a separator.
        /// </summary>
        public static string TextConfigDir;
    
        //文本输出模块数量少,读取一次,常驻内存,如果需要重新加载请清空
        static Hashtable hashtable_textoutput; 

        static TextOutputDataAccess()
        {
            TextConfigDir = ApplicationConfiguration.GetResourceFileName("基本配置\\");
            hashtable_textoutput = new Hashtable();
        }

        

        #region 数据库访问

        /// <summary>
        /// Looks only at the file system, never the table. If "&lt;name&gt;.xml" exists in
        /// TextConfigDir, it returns a TextOutput carrying Name and that bare file name; otherwise
        /// it returns null. Id and the other fields are left unset. Example: "Bank" checks
        /// TextConfigDir + "Bank.xml".
        /// </summary>
        public static TextOutput SearchByName( string name )
        {
            TextOutput textoutput=null;

            string FormatFile = name + ".xml";

            System.IO.FileInfo finfo = new FileInfo( TextConfigDir + FormatFile  );

            if (finfo.Exists)
            {
                textoutput = new TextOutput();

                textoutput.Name = name;
                textoutput.FormatFile = FormatFile;
            }
            return textoutput;
        }


		/// <summary>
		/// 从数据库中填充TextOutput实体
		/// </summary>
		/// <param name="text">文本输出实体</param>
		/// <param name="idr">从数据库返回的SqlDataReader</param>
		private static void LoadFromReader(TextOutput text,IDataReader idr)
		{
            // Ordinals match the SELECT lists in SearchById and TextOutputList: id, name,
            // format_file, parameter, data_provider, local_define, stoped. A NULL or non-GUID id
            // throws.
            text.Id   =  new Guid( idr.GetString(0) );
            if (!idr.IsDBNull(1))   text.Name  =  idr.GetString(1).Trim(); else text.Name = "";
            if (!idr.IsDBNull(2))   text.FormatFile    =  idr.GetString(2).Trim();
            // On NULL, Name and Parameters become empty strings, while FormatFile, LocalDefine and
            // Stoped keep their prior values.
            if (!idr.IsDBNull(3))   text.Parameters    =  idr.GetString(3).Trim(); else text.Parameters = "";
            if (!idr.IsDBNull(4)) text.DataProviderClass       =  idr.GetString(4).Trim();
            // A missing or empty provider defaults to "default".
            if ( text.DataProviderClass == ""  || text.DataProviderClass == null)
                text.DataProviderClass = "default";

            if (!idr.IsDBNull(5)) text.LocalDefine    =  idr.GetBoolean(5); 
            if (!idr.IsDBNull(6)) text.Stoped =  idr.GetBoolean(6);
        }
		/// <summary>
		/// 根据TextOutput的id搜索
		/// </summary>
		/// <param name="id">TextOutput的id</param>
		/// <param name="context">上下文</param>
		/// <returns>TextOutput实体</returns>
		public static TextOutput SearchById(Guid id,Context context)
		{
            // Skips the cache and returns null when no row has this id.
            context.ExecuteReader("select textoutput_id,textoutput_name,format_file,textoutput_parameter," + 
                "data_provider,local_define,textoutput_stoped from TextOutput "+
                "where textoutput_id="+context.db.DBString(id.ToString()) );

            IDataReader odr = context.Reader;
            TextOutput textoutput=null;
            if (odr.Read())
            {
                textoutput = new TextOutput();
                LoadFromReader(textoutput,odr);
            }
            odr.Close();
            return textoutput;
        }

        /// <summary>
		/// 当增加，更新，删除一条记录后执行，此时需要重读TextOutput
		/// </summary>
		/// <param name="context">上下文</param>
        private static void ReloadTextOutputs( Context context )
        {
            // Drops the cached lists for all connection strings; other connections reload from
            // their own database on their next TextOutputList call.
            hashtable_textoutput.Clear();
            TextOutputList( context );
        }

		/// <summary>
		/// 获得所有的的TextOutput
		/// </summary>
		/// <param name="context">连接实体</param>
		/// <returns>TextOutput数组</returns>
        public static TextOutput[] TextOutputList(Context context)
        {
            // A cache hit returns the stored array itself, shared by every caller on this
            // connection.
            if (hashtable_textoutput.Contains(context.db.DbConnectString))
                return (TextOutput[])hashtable_textoutput[context.db.DbConnectString];
            else
            {
                //从数据库加载TextOutput
                context.ExecuteReader("select textoutput_id,textoutput_name,format_file,textoutput_parameter," +
                    "data_provider,local_define,textoutput_stoped from TextOutput "+
                    "order by TextOutput_name" );
                ArrayList _list_textoutput = new ArrayList();
            
                while(context.Reader.Read())
                {
                    TextOutput textoutput =new TextOutput();
                    LoadFromReader(textoutput,context.Reader);
                    _list_textoutput.Add(textoutput);
                }
                context.Reader.Close();

                TextOutput[] textoutputs = (TextOutput[])_list_textoutput.ToArray(Type.GetType("Salary.Query.TextOutput"));
                // Stored under the same connection string that the lookup above tests.
                hashtable_textoutput[context.db.DbConnectString ] = textoutputs;
                return textoutputs;
            }
        }
        #endregion

		#region 增加,更新,删除Report
		/// <summary>
		/// 向数据库中增加一个文本输出模块
		/// </summary>
		/// <param name="textoutput">TextOutput实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Insert(TextOutput textoutput,Context context)
		{
            // The caller's object receives the new id before the row is written.
            textoutput.Id = System.Guid.NewGuid();

            // Unlike the report insert, this one writes textoutput_stoped.
            context.ExecuteNonQuery( string.Format( "insert into TextOutput(textoutput_id,textoutput_name,format_file,"+ 
                "textoutput_parameter,data_provider,local_define,textoutput_stoped) values({0},{1},{2},"+
                "{3},{4},{5},{6})",
                context.db.DBString(textoutput.Id.ToString()),
                context.db.DBString(textoutput.Name),
                context.db.DBString(textoutput.FormatFile),
                context.db.DBString(textoutput.Parameters),
                context.db.DBString(textoutput.DataProviderClass),
                context.db.DBString(textoutput.LocalDefine ) ,
                context.db.DBString(textoutput.Stoped) ) );

            // 重读文本输出模块
            ReloadTextOutputs( context );
            return true;
		}

		/// <summary>
		/// 更新数据库中的文本输出模块
		/// </summary>
		/// <param name="textoutput">TextOutput实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Update(TextOutput textoutput,Context context)
		{
            // Guid.Empty means the module was never inserted, so this returns false with no
            // database call.
            if (textoutput.Id == Guid.Empty )return false;

            context.ExecuteNonQuery( string.Format( "update TextOutput set textoutput_name={0},format_file={1},"+
                "textoutput_parameter={2},data_provider={3},local_define={4},textoutput_stoped={5} "+
                "where textoutput_id={6}",
                context.db.DBString(textoutput.Name),
                context.db.DBString(textoutput.FormatFile),
                context.db.DBString(textoutput.Parameters),
                context.db.DBString(textoutput.DataProviderClass ),
                context.db.DBString(textoutput.LocalDefine ),
                context.db.DBString(textoutput.Stoped ),
                context.db.DBString(textoutput.Id.ToString()) ) );

            // 重读TextOutput
            ReloadTextOutputs( context );
            return true;
		}

		/// <summary>
		/// 删除数据库中的文本输出模块
		/// </summary>
		/// <param name="textoutput">TextOutput实体</param>
		/// <param name="context">上下文</param>
		/// <returns>成功返回true</returns>
		public static bool Delete(TextOutput textoutput,Context context)
		{
            // Same Guid.Empty guard; the cache is reloaded even when no row matched.
            if (textoutput.Id == Guid.Empty )return false;

            context.ExecuteNonQuery( "delete from TextOutput where textoutput_id="+context.db.DBString(textoutput.Id.ToString()) );

            // 重读TextOutput
            ReloadTextOutputs( context );

            return true;
		}
        #endregion
    }
}
