/*
 * Maintains the loginClassRole link table, which pairs a login class (by its LoginClassName) with
 * role ids. Role lists come from RoleDataAccess, with a flag choosing all roles or only basic
 * ones. Add, Del, SetBasic and Clear each run one statement and return true without checking
 * affected rows. Add writes no is_basic value, so marking a role basic takes a separate SetBasic
 * call.
 */
using Salary.Common.Context ;
using Salary.Login; 

namespace Salary.Purview
{
	public class LoginClassDataAccess
	{
		public static Role[] Roles(ILogin login , Context  context)
		{
			return RoleDataAccess.SearchByLoginClass(login , false , context);
		}

			
		public static Role[] BasicRoles(ILogin login , Context context)
		{
			return RoleDataAccess.SearchByLoginClass(login , true , context);			
		}

		public static bool Add(ILogin loginClass , Role role , Context context)//增加一个LoginClass和Role
		{
			context.ExecuteNonQuery("insert into loginClassRole (class_name,role_id)values(" + 
				context.db.DBString(loginClass.LoginClassName) + "," + role.ID+")" );
			return true ;
		}
		public static bool Del(ILogin loginClass , Role role , Context context)
		{
			context.ExecuteNonQuery("delete from loginClassRole where class_name=" +
				context.db.DBString(loginClass.LoginClassName) +" and role_id =" + role.ID);
			return true ;
		}
		public static bool SetBasic(ILogin loginClass , Role role , bool on , Context context)
		{
			context.ExecuteNonQuery("update loginClassRole set is_basic = " + context.db.DBString(on) + " where class_name="+context.db.DBString(loginClass.LoginClassName) + " and role_id =" +context.db.DBString(role.ID) );
			return true ;
		}
		/// <summary>
		/// Removes all of the class's role links, basic or not.
		/// </summary>
		public static bool Clear(ILogin loginClass, Context context)
		{
			context.ExecuteNonQuery("delete from LoginClassRole where class_name=" 
				+ context.db.DBString(loginClass.LoginClassName)) ;
			return true ;
		}
	}
}
