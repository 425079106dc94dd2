/*
 * Reads and writes the Login and LoginRole tables by building SQL text, with each string value
 * passed through EscapeSql. Lookups build Logon objects from the rows, close the reader, then
 * attach each account's roles with RoleDataAccess.SearchByLogon on the same context. Save inserts
 * or updates the account row and then rewrites its role rows through SetRole, which throws unless
 * the context has an open transaction, so callers must begin one as DefaultLogin.SaveLogon does.
 */
using System;
using System.Data;
using System.Collections;
using Salary.Common.Context;
using System.Text;
using Salary.Purview;
namespace Salary.Login
{
	/// <summary>
	/// 登录账户数据访问类.
	/// </summary>
	public class LogonDataAccess
	{
		public LogonDataAccess()
		{
		}

		/// <summary>
		/// 转义 SQL 字符串常量中的单引号.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		internal static string EscapeSql(string value)
		{
			// Null passes through; otherwise each single quote is doubled, e.g. a'b becomes a''b.
			if (value==null)
				return null;
			return value.Replace("'","''");
		}

		/// <summary>
		/// 通過登錄名和密碼查找登錄账户.
		/// </summary>
		/// <param name="loginName"></param>
		/// <param name="password"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static Logon SearchByLoginNameAndPassword(string loginName, string password, Context context)
		{
			Logon logon;
			IDbCommand command = context.GetCommand();
			// The password is not part of the query; it is compared in code after the row is read.
			command.CommandText = "select login_real_name,login_password,ext_property from Login where login_name='"+EscapeSql(loginName) + "'";
			IDataReader reader = command.ExecuteReader();
			if (reader.Read())
			{
				string realName;
				// A null real name falls back to the login name.
				if (reader.IsDBNull(0))
					realName=loginName;
				else
					realName=reader.GetString(0).Trim();
				string ext="";
				if (!reader.IsDBNull(2))
					ext=reader.GetString(2).Trim();

				logon = new Logon(loginName,realName);
				logon.SetExtPropsFromString(ext);

				// Verified only when the stored password is non-null and, after trimming, equals
				// the given one exactly; the account is still returned, unverified, on a mismatch.
				if (!reader.IsDBNull(1) && reader.GetString(1).Trim()==password)
				{
					logon.Vertifyed=true;
				}
							 
			}
			else
				logon = null;
			// The reader is closed before the role lookup because that lookup runs another command
			// on the same context.
			reader.Close();

			if (logon!=null)
			{
				logon.AddRoles(RoleDataAccess.SearchByLogon(logon,context));
			}

			return logon;
		}

		/// <summary>
		/// 通過登錄名查找登錄账户數組.
		/// </summary>
		/// <param name="loginName">登錄名</param>
		/// <param name="like">模糊查詢</param>
		/// <param name="context"></param>
		/// <returns>登錄账户數組</returns>
		public static Logon[] SearchByLoginName(string loginName,bool like,Context context)
		{
			ArrayList logons = new ArrayList();
			string strSql;
			// With like, the name is wrapped in %, so an empty name matches every row with a
			// non-null login_name.
			if (like)
				strSql="select login_name,login_real_name,ext_property,login_password from Login where login_name like '%"+EscapeSql(loginName) +"%'";
			else
				strSql="select login_name,login_real_name,ext_property,login_password from Login where login_name = '"+EscapeSql(loginName) +"'";
			context.ExecuteReader(strSql);
			IDataReader reader = context.Reader;
			while (reader.Read())
			{
				Logon logon;
				// Extended properties are loaded only for exact-name searches; like searches
				// return accounts without them.
				if (!like)
				{
				
				string ext="";
				if (!reader.IsDBNull(2))
					ext=reader.GetString(2).Trim();

				logon=new Logon(reader.GetString(0).Trim(),(reader.IsDBNull(1)?reader.GetString(0):reader.GetString(1)).Trim());
				logon.SetExtPropsFromString(ext);
				}
				else
					logon=new Logon(reader.GetString(0).Trim(),(reader.IsDBNull(1)?reader.GetString(0):reader.GetString(1)).Trim());

				logons.Add(logon);
			}
			reader.Close();
			for (int i=0;i<logons.Count;i++)
			{
				Logon logon=logons[i] as Logon;
				logon.AddRoles(RoleDataAccess.SearchByLogon(logon,context));
			}
			return (Logon[])logons.ToArray(typeof(Logon));
		}

		/// <summary>
		/// 通過登錄名查找登錄账户.
		/// </summary>
		/// <param name="loginName">登錄名</param>
		/// <param name="context"></param>
		/// <returns>登錄账户</returns>
		public static Logon SearchByLoginName(string loginName,Context context)
		{
			Logon[] logons=SearchByLoginName(loginName,false,context);
			// Null for no match and for more than one.
			if (logons.Length!=1)
				return null;
			else
				return logons[0];
		}

		/// <summary>
		/// 根据某一角色查找登录账户.
		/// </summary>
		/// <param name="role"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static Logon[] SearchByRole(Role role,Context context)
		{
			ArrayList logons = new ArrayList();
			string strSql;
			// Joins LoginRole on login_name; "order by 1" sorts by login name.
			strSql="select login.login_name,login_real_name,ext_property from Login,LoginRole where login.login_name=LoginRole.login_name and LoginRole.role_id=" + role.ID.ToString() +" order by 1";
			context.ExecuteReader(strSql);
			IDataReader reader = context.Reader;
			while (reader.Read())
			{
				Logon logon=new Logon(reader.GetString(0).Trim(),(reader.IsDBNull(1)?reader.GetString(0):reader.GetString(1)).Trim());
				logons.Add(logon);
			}
			reader.Close();
			for (int i=0;i<logons.Count;i++)
			{
				Logon logon=logons[i] as Logon;
				logon.AddRoles(RoleDataAccess.SearchByLogon(logon,context));
			}
			return (Logon[])logons.ToArray(Type.GetType("Salary.Login.Logon"));
		}

		/// <summary>
		/// 保存登錄账户
		/// </summary>
		/// <param name="logon"></param>
		/// <param name="context"></param>
		public static string Save(Logon logon, Context context)
		{
			if (logon==null)
				return "";
			// The existing row decides between insert and update.
			Logon oldLogon=SearchByLoginName(logon.LoginName,context);
			string strSql;
			string retRandValue="";
			if (oldLogon==null)
			{
				Random random=new Random();
				int randValue=random.Next();
				// The random number is returned only for a new account; this method does not write
				// it anywhere.
				retRandValue=randValue.ToString();
				strSql="insert into login(login_name,login_real_name,ext_property)values('" + EscapeSql(logon.LoginName) +"','" + EscapeSql(logon.RealName) +"','" + EscapeSql(logon.ExtPropString())+"')";
			}
			else
				strSql="update login set  login_real_name='" + EscapeSql(logon.RealName) +"', ext_property='" + EscapeSql(logon.ExtPropString())+"' where login_name='" + EscapeSql(logon.LoginName)+"'";
			
			context.ExecuteNonQuery(strSql);
			// Role rows are rewritten from the Logon's current roles, so SetRole's transaction
			// rule applies to every Save.
			SetRole(logon,logon.Roles,context);
			return retRandValue;
		}

		/// <summary>
		/// 刪除登錄账戶
		/// </summary>
		/// <param name="logon"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool Delete(Logon logon, Context context)
		{
			// Only the Login row is deleted here; LoginRole rows are not touched.
			context.ExecuteNonQuery("Delete from login where login_name='" + EscapeSql(logon.LoginName.ToString())+"'");
			return true;
		}

		/// <summary>
		/// 修改登錄密碼
		/// </summary>
		/// <param name="logon"></param>
		/// <param name="newPassword"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool ChangePassword(Logon logon,string newPassword,Context context)
		{
			string strSql;
			strSql="update Login set login_password='"+EscapeSql(newPassword)+"' where (login_name='" + EscapeSql(logon.LoginName) +"') ";
			try
			{
				// Any exception from the update is reported as false.
				context.ExecuteNonQuery(strSql);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 根據登錄名查找登錄账戶的角色
		/// </summary>
		/// <param name="loginName">登錄名</param>
		/// <param name="context"></param>
		/// <returns>角色數組</returns>
		public static Role[] SearchRoleByLoginName(string loginName,Context context)
		{
			ArrayList roles=new ArrayList();
			IDbCommand command = context.GetCommand();
			command.CommandText = "select role_id from LoginRole where login_name='"+EscapeSql(loginName)+"'";
			IDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				string roleId="";
				if (!reader.IsDBNull(0))
					roleId=reader.GetString(0).Trim();
				// Each role_id is read as text, trimmed, parsed to int and loaded one by one with
				// SearchByID while the reader stays open.
				Role role=RoleDataAccess.SearchByID(int.Parse(roleId),context);
				roles.Add(role);
			}
			reader.Close();
			return (Role[])roles.ToArray(Type.GetType("Salary.Purview.Role"));
		}

		/// <summary>
		/// 设置某一登录帐户的角色.
		/// </summary>
		/// <param name="logon">登录帐户</param>
		/// <param name="roles">角色数组</param>
		/// <param name="context"></param>
		/// <returns></returns>
		private static bool SetRole(Logon logon, Role[] roles, Context context)
		{
			// Throws unless a transaction is open, so the delete and inserts below commit or roll
			// back together.
			if (context.Transaction == null)
			{
				throw new Exception("必须创建事务！");
			}

			// All role rows are deleted and re-inserted; an empty array leaves the account with
			// none.
			context.ExecuteNonQuery("delete from loginrole where login_name='" + EscapeSql(logon.LoginName)+"'");
			for (int i=0;i<roles.Length;i++)
			{
				string strSql ="insert into loginrole(role_id,login_name) values ('" + roles[i].ID + "','" + EscapeSql(logon.LoginName) + "')";
				context.ExecuteNonQuery(strSql);
			}
			return true;
		}
	}
}
