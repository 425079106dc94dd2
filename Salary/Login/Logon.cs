using System;
using Salary.Purview;
using System.Collections;
using System.Web;
using Salary.Common.Context;
namespace Salary.Login
{
    /// <summary>
    /// 登录账户类
    /// </summary>
	[Serializable()]
   public  class Logon:LogonBase
    {
		/// <summary>
		/// Not serialized, so a deserialized Logon has a null LoginClass until it is set again.
		/// </summary>
		[NonSerialized()]
		private Salary.Login.ILogin m_clsLoginClass;
		ArrayList _Roles=new ArrayList();

		/// <summary>
		/// A public serialized field. Loaders reset it before verifying.
		/// </summary>
		public bool Vertifyed=false;
		
		/// <summary>
		/// 构造函数
		/// </summary>
        public Logon()
        {
            m_strLoginName = "";
            m_strRealName = "";
            m_hsExtProp = new Hashtable();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="usr"></param>
        public Logon(string usr)
        {
            m_hsExtProp = new Hashtable();
            this.m_strLoginName = usr;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="usr"></param>
        /// <param name="realName"></param>
        public Logon(string usr, string realName)
        {
            m_hsExtProp = new Hashtable();
            this.m_strLoginName = usr;
            this.m_strRealName = realName;
        }

		/// <summary>
		/// 登录类对象.
		/// </summary>
		public ILogin LoginClass
		{
			get {return m_clsLoginClass;}
			set 
			{
				m_clsLoginClass=value;
				// Reads value.LoginClassName, so assigning null throws.
				m_strLoginClassName=value.LoginClassName;//登录类类名标志.
			}	
		}


		/// <summary>
		/// 清空所有角色.
		/// </summary>
	    public void ClearRole()
	    {
			_Roles.Clear();
	    }

		/// <summary>
		/// 添加一個角色.
		/// </summary>
		/// <param name="role"></param>
		public void AddRole(Role role)
	    {
			// Unlike AddRoles, this does not check for duplicate IDs.
			_Roles.Add(role);
		}

		/// <summary>
		/// 放入或添加角色.
		/// </summary>
		/// <param name="roles"></param>
	    public void AddRoles(Role[] roles)
	    {
			// Skips IDs already in the list, including ones added earlier from the same array, so
			// the first role seen with a given ID wins.
			for (int i=0;i<roles.Length;i++)
			{
				int j;
				for (j=0;j<_Roles.Count;j++)
				{
					if (((Role)_Roles[j]).ID==roles[i].ID)
						break;
				}
				if (j==_Roles.Count)
					_Roles.Add(roles[i]);
			}
		}



		/// <summary>
		/// 获取当前登陆戶口的所有角色.
		/// </summary>
		public Salary.Purview.Role[] Roles
		{
			get 
			{
				// Returns a new array on each call. Changing it does not change the logon.
				return (Role[])_Roles.ToArray(Type.GetType("Salary.Purview.Role"));
			}
		}

		/// <summary>
		/// 获取当前用户的扩展属性集合.
		/// </summary>
		public Hashtable ExtProps
		{
			get {return m_hsExtProp;}
		}

		/// <summary>
		/// 清除扩展属性.
		/// </summary>
		public void ClearExtProps()
		{
			ExtProps.Clear();
		}

	    /// <summary>
	    /// 初始化.
	    /// </summary>
	    public void SetAsNew()
	    {
	        // Roles and extension properties are kept.
	        this.m_strLoginName = "";
	        this.m_strRealName = "";
	    }

	    /// <summary>
	    /// 初始化.
	    /// </summary>
	    /// <param name="loginName"></param>
	    /// <param name="realName"></param>
	    public void SetAsNew(string loginName, string realName)
	    {
	        this.m_strLoginName = loginName;
	        this.m_strRealName = realName;
	    }
    }
}
