/*
 * Reads and writes role and scope records by building SQL text and running it through a Context,
 * whose single shared Reader each query must close before the next one opens. RoleDataAccess maps
 * Role rows and keeps the LoginRole, LoginClassRole and RolePurview link tables; each Set method
 * deletes the role's links and reinserts the given list. Scope holds a condition whose $1..$n
 * placeholders are filled from the current logon when the clause is built, plus an etype
 * selection, and Save hands it to ScopeDataAccess. ScopeDataAccess stores up to four variables per
 * scope in fixed column triples and caches the next scope id and the scope list per connection
 * string.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Purview;
using Salary.Common.Field;
using Salary.Common.Etype;

namespace Salary.Purview
{
	public class RoleDataAccess
	{
		static RoleDataAccess()
		{}

		/// <summary>
		/// The next id is max(role_id)+1, or 1 when the table is empty; for example, a highest id
		/// of 7 gives 8.
		/// </summary>
		private static int MAXID(Context context)
		{
			int id;
			object maxID=context.ExecuteScalar("select max(role_id) from Role");
			if(maxID is System.DBNull) 
			{
				return 1;
			}
			id=(int)maxID;
			return id+1;
		}
		/// <summary>
		/// Fills the role's Logons, LoginClasses and Purviews, replacing any earlier lists. Each
		/// reader is closed before the next query because all of them share context.Reader. A null
		/// login name or real name becomes an empty string.
		/// </summary>
		public static void LoadDetail(Role role,Context context)
		{
			context.ExecuteReader("select Login.login_name,login_real_name from Login,LoginRole where Login.login_name=LoginRole.login_name and role_id="+role.ID);
			role.Logons=new ArrayList();
			while(context.Reader.Read())
			{
				string name;
				if(context.Reader.IsDBNull(0)) name=""; else name=context.Reader.GetString(0);
				string realname;
				if(context.Reader.IsDBNull(1)) realname=""; else realname=context.Reader.GetString(1);
				Salary.Login.Logon logon=new Salary.Login.Logon(name,realname);				
				role.Logons.Add(logon);
			}
			context.Reader.Close();
			context.ExecuteReader("select class_name from LoginClassRole where role_id="+role.ID);
			role.LoginClasses=new ArrayList();
			while(context.Reader.Read())
			{
				string className=context.Reader.GetString(0);
				// Class names are matched case-insensitively against the registered providers; a
				// stored name with no matching provider is skipped, and the first match wins.
				for(int i=0;i<Salary.Login.LoginManager.logins.Count;i++)
				{
					if(((Salary.Login.ILogin)Salary.Login.LoginManager.logins[i]).LoginClassName.ToLower()==className.ToLower())
					{
						role.LoginClasses.Add(Salary.Login.LoginManager.logins[i]);
						break;
					}
				}
			}
			context.Reader.Close();
			Purview[] purviews=PurviewDataAccess.SearchByRole(new Role[]{role},context);
			role.Purviews=new ArrayList();
			for(int i=0;i<purviews.Length;i++)
				role.Purviews.Add(purviews[i]);
		}
		/// <summary>
		/// Expects the columns role_id, role_name, role_desc in that order; a null name or
		/// description leaves the Role's current value in place.
		/// </summary>
		private static void LoadFromReader(Role role,IDataReader idr)
		{
			role.ID=idr.GetInt32(0);
			if(!idr.IsDBNull(1))role.Name=idr.GetString(1);
			if(!idr.IsDBNull(2))role.Desc=idr.GetString(2);
		}
		/// <summary>
		/// Returns null when no row matches; the reader is closed on both paths.
		/// </summary>
		public static Role SearchByID(int id,Context context)
		{
			context.ExecuteReader("select role_id,role_name,role_desc from role where role_id="+id);
			Role role =new Role();
			if(context.Reader.Read())
			{
				LoadFromReader(role,context.Reader);
				context.Reader.Close();
				return role;
			}			
			else
			{
				context.Reader.Close();
				return null;
			}
		}
		public static Role[] SearchByPurview(Purview purview,Context context)
		{
			ArrayList roleArray=new ArrayList();
			// Ordered by the first column, role_id; no linked rows give an empty array.
			context.ExecuteReader("select role.role_id,role_name,role_desc from Role,RolePurview where role.role_id=RolePurview.role_id and purview_id="+purview.ID+"  order by 1");
			while(context.Reader.Read())
			{
				Role role=new Role();
				LoadFromReader(role,context.Reader);
				roleArray.Add(role);
			}
			context.Reader.Close();
			// ToArray with the element type builds a real Role[], so the cast holds.
			return (Role[])roleArray.ToArray(Type.GetType("Salary.Purview.Role"));
		}

		public static Role[] SearchByLogon(LogonBase logon,Context context)
		{
			ArrayList roleArray=new ArrayList();
			context.ExecuteReader("select role.role_id,role_name,role_desc from Role,LoginRole where role.role_id=LoginRole.role_id and login_name="+context.db.DBString(logon.LoginName)+"  order by 1");
			while(context.Reader.Read())
			{
				Role role=new Role();
				LoadFromReader(role,context.Reader);
				roleArray.Add(role);
			}
			context.Reader.Close();
			return (Role[])roleArray.ToArray(Type.GetType("Salary.Purview.Role"));
		}

        public static Role[] SearchByLoginClass(Salary.Login.ILogin login, bool onlyBasic, Context context)
        {
            ArrayList roleArray = new ArrayList();
            // With onlyBasic set, the query also requires is_basic to equal true as formatted by
            // DBString.
            if (!onlyBasic)
            {
                context.ExecuteReader("select role.role_id,role_name,role_desc from Role,LoginClassRole where role.role_id=LoginClassRole.role_id and class_name=" + context.db.DBString(login.LoginClassName) + "  order by 1");
            }
            else
            {
                context.ExecuteReader("select role.role_id,role_name,role_desc from Role,LoginClassRole where role.role_id=LoginClassRole.role_id and class_name=" + context.db.DBString(login.LoginClassName) + " and is_basic = "+context.db.DBString(true)+"  order by 1");
            }
            while (context.Reader.Read())
            {
                Role role = new Role();
                LoadFromReader(role, context.Reader);
                roleArray.Add(role);
            }
            context.Reader.Close();
            return (Role[])roleArray.ToArray(Type.GetType("Salary.Purview.Role"));
        }


		public static Role[] List(Context context)
		{
			ArrayList roleArray=new ArrayList();
			context.ExecuteReader("select role_id,role_name,role_desc from role order by 1");
			while(context.Reader.Read())
			{
				Role role=new Role();
				LoadFromReader(role,context.Reader);
				roleArray.Add(role);
			}
			context.Reader.Close();
			return (Role[])roleArray.ToArray(Type.GetType("Salary.Purview.Role"));

		}

		public static bool Update(Role role,Context context)
		{
			// An ID of 0 marks a role that was never inserted, so nothing is written and false is
			// returned; otherwise the result is true whatever the row count.
			if(role.ID==0) return false;
			System.Text.StringBuilder sql=new StringBuilder("update Role set role_name=");
			sql.Append(context.db.DBString(role.Name));
			sql.Append(",role_desc=");
			sql.Append(context.db.DBString(role.Desc));
			sql.Append(" where role_id=");
			sql.Append(role.ID);
			context.ExecuteNonQuery(sql.ToString());
			return true;
		}
		public static bool Insert(Role role,Context context)
		{
			// The role's ID is overwritten with the new id before the SQL is built, so the
			// caller's object carries it afterwards.
			role.ID=MAXID(context);
			StringBuilder sql=new StringBuilder("insert into Role (role_id,role_name,role_desc) values(");
			sql.Append(role.ID);
			sql.Append(",");
			sql.Append(context.db.DBString(role.Name));
			sql.Append(",");			
			sql.Append(context.db.DBString(role.Desc));
			sql.Append(")");
			context.ExecuteNonQuery(sql.ToString());
			return true;
		}
		public static bool Delete(Role role,Context context)
		{		
			// Removes only the Role row; no link-table rows are deleted here.
			context.ExecuteNonQuery("Delete from Role where role_id="+role.ID);
			return true;
		}

		public static bool SetPurview(Role role,Purview[] purviews,Context context)
		{
			// Replace semantics: all existing links go first, so an empty array leaves the role
			// with no purviews.
			context.ExecuteNonQuery("delete from rolePurview where role_id="+role.ID);
			string sql="insert into RolePurview(role_id,purview_id) values ("+role.ID+",{0})";
			for(int i=0;i<purviews.Length;i ++)
			{
				context.ExecuteNonQuery(string.Format(sql,purviews[i].ID));
			}
			return true;
		}
		
		public static bool SetLogon(Role role,LogonBase[] logons,Context context)
		{
			// Same delete-then-insert pattern; each login name is formatted through DBString.
			context.ExecuteNonQuery("delete from loginrole where role_id="+role.ID);
			string sql="insert into loginrole(role_id,login_name) values ("+role.ID+",{0})";
			for(int i=0;i<logons.Length;i ++)
			{
				context.ExecuteNonQuery(string.Format(sql,context.db.DBString(logons[i].LoginName)));
			}			
			return true;
		}

		public static bool SetLoginClass(Role role,Salary.Login.ILogin[] loginClasses,Context context)
		{
			// Same delete-then-insert pattern, storing each provider's LoginClassName.
			context.ExecuteNonQuery("delete from loginClassRole where role_id="+role.ID);
			string sql="insert into loginClassrole(role_id,class_name) values ("+role.ID+",{0})";
			for(int i=0;i<loginClasses.Length;i ++)
			{
				context.ExecuteNonQuery(string.Format(sql,context.db.DBString(loginClasses[i].LoginClassName)));
			}			
			return true;
		}


	}



	/// <summary>
	/// An ID of 0 means the scope has not been saved yet, which Save uses to choose insert or
	/// update.
	/// </summary>
	[Serializable()]
	public class Scope:IEtypeObject
	{
		#region "属性"

		private int _ID;
		public int ID
		{
			get{return _ID;}
			set{_ID=value;}
		}

		private string _Name="";
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
       
		private string _Desc="";
		public string Desc
		{
			get { return _Desc; }
			set { _Desc = value; }
		}

		private UnSchemedFieldCollection _Variables = new UnSchemedFieldCollection();
		public UnSchemedFieldCollection Variables
		{
			get { return _Variables; }
			set { _Variables = value; }
		}
		private Expression _Expression = new Expression();
		public Expression Expression
		{
			get { return _Expression; }
			set { _Expression = value; }
		}
		#endregion
        
		public Scope()
		{}
		
		/// <summary>
		/// Builds the WHERE text for this scope. Placeholder $i takes the value of the i-th
		/// variable, looked up by name on the current logon and converted by its data type.
		/// </summary>
		public string Clause(Context context)
		{
			Fetch.Common.WhereBuilder wb=new Fetch.Common.WhereBuilder();			
			string clause=Expression.ToSql(context);
			for(int i=1;i<=Variables.Count;i++)
			{
				object logonValue=context.Logon[Variables[i-1].Name];
                
				// A logon without that attribute makes the clause "1=2", which matches no rows.
				if(logonValue==null) return "1=2";
				string text=logonValue.ToString();

				object value=  Variables[i-1].DataType.FromString(text);
                
				// When an Int or Decimal variable converts to something printing as "0" from text
				// that is not a number, such as "abc", the raw text is substituted as a quoted
				// string instead of the number.
				if(value.ToString()=="0")
				{
					if(Variables[i-1].DataType==SupportedType.Decimal||Variables[i-1].DataType==SupportedType.Int)
					{
						if(!Fetch.Common.PowerTools.IsDecimal(text))
						{
							value=null;
						}
					}
				}
				
				if(value!=null)
				{
					clause=clause.Replace("$"+i.ToString(),context.db.DBString(value));
				}
				else
				{
					clause=clause.Replace("$"+i.ToString(),context.db.DBString(text));
				}
			}
			wb.AddAnd(clause);
			
			EtypeSelection es=new EtypeSelection(this,context);

			// The etype condition is added only when this scope's selection differs, by its
			// AllEtypes text, from the default selection built from "*0".
			if(es.AllEtypes.ToString()!=new EtypeSelection("*0").AllEtypes.ToString())
			{
				wb.AddAnd(es.ToConditionString());
			}
            
			return wb.ToString();
		}

		#region "IEtypeObject 成员"
		private EtypeSelection _es;
		public Salary.Common.Etype.EtypeSelection ES
		{
			get
			{
				// Created on first read with the same "*0" value used as the default in Clause.
				if(_es==null)  _es=new EtypeSelection(this,"*0");
				return _es;
			}
			set
			{
				_es=value;
			}
		}

		/// <summary>
		/// These three members identify this scope's rows in ScopeEtype by scope_id.
		/// </summary>
		public object KeyValue
		{
			get{return this.ID;}
		}
        
		public string KeyFieldName
		{
			get{return "scope_id";}
		}
        
		public string TableName
		{
			get{return "ScopeEtype";}
		}
		#endregion
		public void Save(Context context)
		{
			// Insert assigns the new ID, so a second Save after the first becomes an update.
			if(ID==0)
			{
				ScopeDataAccess.Insert(this,context);
			}
			else
			{
				ScopeDataAccess.Update(this,context);
			}
		}

	}


	public class ScopeDataAccess
	{
		/// <summary>
		/// Matches the four login_var/login_disp/login_datatype column triples in Scope.
		/// </summary>
		private const int MaxVariableCount=4;

		/// <summary>
		/// Shared by all connections: the connection string maps to the cached scope list, and the
		/// connection string plus "Masx_Id" maps to the last issued id.
		/// </summary>
		static Hashtable _htScope=new Hashtable();
        static ScopeDataAccess()
        {}

		/// <summary>
		/// Synchronized so the cached counter is read and bumped by one caller at a time. Only the
		/// first call per connection queries the table; for example, a highest scope_id of 5
		/// returns 6 and caches it, and the next call returns 7 without a query.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private static int MAXID(Context context)
		{
            
			int id;
			if(_htScope.Contains(context.db.DbConnectString+"Masx_Id"))
			{
                
				id=(int)_htScope[context.db.DbConnectString+"Masx_Id"];
				_htScope[context.db.DbConnectString+"Masx_Id"]=++id;
				return id;
			}
			else
			{
				object maxID=context.ExecuteScalar("select max(scope_id) from Scope");
				if(maxID is System.DBNull) 
				{
					_htScope[context.db.DbConnectString+"Masx_Id"]=1;
					return 1;
				}
				id=(int)maxID;
                
				_htScope[context.db.DbConnectString+"Masx_Id"]=++id;
				return id;
			}
		}
		/// <summary>
		/// Column layout: 0 id, 1 name, 2 description, then variable i in columns 3+3i, 4+3i and
		/// 5+3i, and the condition in 15. Name and description are trimmed.
		/// </summary>
		private static void LoadFromReader(Scope scope,IDataReader idr)
		{
			scope.ID=idr.GetInt32(0);
			if(!idr.IsDBNull(1))scope.Name=idr.GetString(1).Trim();
			if(!idr.IsDBNull(2))scope.Desc=idr.GetString(2).Trim();
			scope.Variables=new UnSchemedFieldCollection();
			for(int i=0;i<MaxVariableCount;i++)
			{
				// Reading stops at the first null variable name; for example, with var1 and var2
				// set and var3 null, only two variables load even if var4 has a value.
				if(idr.IsDBNull(3+i+i+i))break;
				string varName=idr.GetString(3+i+i+i);
                
				string varDisp="";
				string varDataType="";
				if(!idr.IsDBNull(4+i+i+i))varDisp=idr.GetString(4+i+i+i);
				if(!idr.IsDBNull(5+i+i+i))varDataType=idr.GetString(5+i+i+i);
                
				SupportedType st=new SupportedType(varDataType);
				UnSchemedField usf=new UnSchemedField(varName,st,"",varDisp);
				scope.Variables.Add(usf);
			}
			if(!idr.IsDBNull(15))
			{
				scope.Expression=new Expression(idr.GetString(15).Trim());
			}
			else 
				scope.Expression=new Expression();
		}
		public static Scope SearchByID(int id,Context context)
		{
            
			context.ExecuteReader("select scope_id,scope_name,scope_desc,login_var1,login_disp1,login_datatype1,login_var2,login_disp2,login_datatype2,login_var3,login_disp3,login_datatype3,login_var4,login_disp4,login_datatype4,scope_condition from scope where scope_id="+id);
			IDataReader idr=context.Reader;
			Scope scope =new Scope();
			// Returns null when no row matches; the reader is closed on both paths.
			if(idr.Read())
			{
				LoadFromReader(scope,idr);
				idr.Close();				
				EtypeSelection es=new EtypeSelection(scope,context);
				return scope;
			}			
			else
			{
				idr.Close();
				return null;
			}
		}
		public static Scope[] List(Context context)
		{
            
			ArrayList scopeArray=new ArrayList();
			context.ExecuteReader("select scope_id,scope_name,scope_desc,login_var1,login_disp1,login_datatype1,login_var2,login_disp2,login_datatype2,login_var3,login_disp3,login_datatype3,login_var4,login_disp4,login_datatype4,scope_condition from scope order by 1");
            
			IDataReader idr=context.Reader;
			while(idr.Read())
			{
				Scope scope=new Scope();
				LoadFromReader(scope,idr);
				scopeArray.Add(scope);
			}
			idr.Close();
			Scope[] scopeReturn=(Scope[])scopeArray.ToArray(Type.GetType("Salary.Purview.Scope"));
			// Only the first result per connection string is stored; later calls still query and
			// return fresh arrays but leave the stored entry unchanged.
			if(!_htScope.Contains(context.db.DbConnectString))
			{
				_htScope.Add(context.db.DbConnectString,scopeReturn);
			}
			return scopeReturn;

		}
        
		public static bool Update(Scope scope,Context context)
		{
			// Returns false without writing when the scope was never inserted.
			if(scope.ID==0) return false;
			System.Text.StringBuilder sql=new StringBuilder("update Scope set scope_name=");
			sql.Append(context.db.DBString(scope.Name));
			sql.Append(",scope_desc=");
			sql.Append(context.db.DBString(scope.Desc));
			sql.Append(",");
			// Only the first four variables are written; slots beyond the current count are
			// cleared, so a removed variable is not read back.
			for(int i=0;i<scope.Variables.Count&&i<MaxVariableCount;i++)
			{
				sql.Append("login_var"+(i+1));
				sql.Append("=");
				sql.Append(context.db.DBString(scope.Variables[i].Name));
				sql.Append(",login_disp"+(i+1));
				sql.Append("=");
				sql.Append(context.db.DBString(scope.Variables[i].Desc));
				sql.Append(",login_datatype"+(i+1));
				sql.Append("=");
				sql.Append(context.db.DBString(scope.Variables[i].DataType.ShortName));
				sql.Append(",");
			}
			for(int i=scope.Variables.Count;i<MaxVariableCount;i++)
			{
				sql.Append("login_var"+(i+1)+"=null,login_disp"+(i+1)+"=null,login_datatype"+(i+1)+"=null,");
			}
			sql.Append("scope_condition=");
			sql.Append(context.db.DBString(scope.Expression.Exp));
			sql.Append(" where scope_id=");
			sql.Append(scope.ID);
			context.ExecuteNonQuery(sql.ToString());
			// The etype selection is saved after the row update, using the scope's existing ID.
			scope.ES.SaveToDB(scope,context);
			return true;
		}
		public static bool Insert(Scope scope,Context context)
		{
			// The ID must be assigned first, because both the inserted row and the etype save
			// below use it.
			scope.ID=MAXID(context);
			StringBuilder sql=new StringBuilder("insert into Scope (scope_id,scope_name,scope_desc,");
			// Columns are listed only for the variables present, up to four, and the values loop
			// below uses the same bound, so the column and value lists stay aligned; omitted slots
			// get no value from this statement.
			for(int i=0;i<scope.Variables.Count&&i<MaxVariableCount;i++)
			{
				sql.Append("login_var"+(i+1));
				sql.Append(",");
				sql.Append("login_disp"+(i+1));
				sql.Append(",");
				sql.Append("login_datatype"+(i+1));
				sql.Append(",");
			}
			sql.Append("scope_condition) values(");
			sql.Append(scope.ID);
			sql.Append(",");
			sql.Append(context.db.DBString(scope.Name));
			sql.Append(",");			
			sql.Append(context.db.DBString(scope.Desc));
			sql.Append(",");	
			for(int i=0;i<scope.Variables.Count&&i<MaxVariableCount;i++)
			{
				sql.Append(context.db.DBString(scope.Variables[i].Name));
				sql.Append(",");
				sql.Append(context.db.DBString(scope.Variables[i].Desc));
				sql.Append(",");
				sql.Append(context.db.DBString(scope.Variables[i].DataType.ShortName));
				sql.Append(",");
			}
			sql.Append(context.db.DBString(scope.Expression.Exp));
			sql.Append(")");			
			context.ExecuteNonQuery(sql.ToString());
			scope.ES.SaveToDB(scope,context);
			return true;
		}
		public static bool Delete(Scope scope,Context context)
		{		
			// Removes only the Scope row; its ScopeEtype rows are not touched here.
			context.ExecuteNonQuery("Delete from Scope where scope_id="+scope.ID);
			return true;
		}
	}
}
