using System;
using Salary.Common;
using Salary.Common.Context;
using Salary.DataAccess;
using Salary.Common.Time;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// Text export definition with the same local-definition and edit-protection rules as Report.
	/// </summary>
	[Serializable]
	public class TextOutput
	{
		#region 成员变量



		private Guid id;
		private string name;    //名称
		private string formatFile; 	//格式文件
		private string dataProviderClass;//数据提供者类		
		private bool  localDefine=true;			//本地定义
		/// <summary>
		/// Starts unprotected with no manager, so a new definition can be saved.
		/// </summary>
		private bool  modiProtected=false;//修改保护
		private bool stoped;	//	停止计算
		private string  manager="";
		private string scheduler;
		private string parameters;
		public System.Guid Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id=value;
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name=value;
			}
		}



		public string FormatFile
		{
			get
			{
				return this.formatFile;
			}
			set
			{
				this.formatFile=value;
			}
		}
	
		public string DataProviderClass
		{
			get
			{
				return this.dataProviderClass;
			}
			set
			{
				this.dataProviderClass=value;
			}
		}

		#endregion

		#region  其它辅助属性
		/// <summary>
		/// 返回停用状态的显示名称
		/// </summary>
		public string StopedName
		{
			get
			{
				if(this.Stoped)
					return "是";
				else
					return "否";
			}
		}	 
		/// <summary>
		/// 定义人的显示名称
		/// </summary>
		public string LocalDefineName
		{
			get
			{
				if(this.LocalDefine)
					return "本地定义";
				else
					return "下发";
			}
		}	  


		/// <summary>
		/// 停止计算
		/// </summary>
		public bool Stoped
		{
			get
			{
				return this.stoped;
			}
			set
			{
				this.stoped=value;
			}
		}

		/// <summary>
		/// 任务计划
		/// </summary>
		public string Scheduler
		{
			get
			{
				return this.scheduler;
			}
			set
			{
				this.scheduler = value;
			}
		}


		/// <summary>
		/// 报表的参数
		/// </summary>
		public string Parameters
		{
			get
			{
				return this.parameters;
			}
			set
			{
				this.parameters = value;
			}
		}


		/// <summary>
		/// 是否需要修改保护
		/// </summary>
		public bool ModiProtected
		{
			get
			{
				return this.modiProtected;
			}
			// Clearing protection also clears Manager.
			set
			{
				modiProtected = value;
				if(!value)
					this.manager = "";
			}
		}


		/// <summary>
		/// 是否本地定义
		/// </summary>
		public bool LocalDefine
		{
			get
			{
				return this.localDefine;
			}
			set
			{
				this.localDefine = value;
			}
		}
		/// <summary>
		/// 管理员的登入名
		/// </summary>
		public string Manager
		{
			get
			{
				return this.manager;
			}
			// Setting a non-empty Manager turns protection on, and an empty or null one turns it
			// off, so the two values stay linked.
			set
			{
				this.manager = value;
				if(manager!="" && manager != null)
					modiProtected=true;
				else
					modiProtected=false;
			}
		}

		#endregion


		#region 对外接口

		/// <summary>
		/// Non-local definitions and protected ones not owned by the caller are skipped without
		/// error.
		/// </summary>
		public void Save(Context context)
		{
			//不是本局断日任务
			//修改保护;对于新的报表定义不进行相关的修改判断

			if(!LocalDefine)
				return;

			if(ModiProtected && Manager != context.Logon.LoginName)
				return;
 
			// An empty Id means insert; any other Id means update.
			if(this.Id == Guid.Empty)
				TextOutputDataAccess.Insert(this,context);
			else
			{
				TextOutputDataAccess.Update(this,context);
			}

		}

		/// <summary>
		/// 删除操作
		/// </summary>
		/// <param name="context"></param>
		public void Delete(Context context)
		{ 
			// Unsaved, non-local or protected definitions not owned by the caller are left
			// untouched.
			if(Id == Guid.Empty)
				return;
			//非本地定义的报表定义
			if(!LocalDefine)
				return;
			//检查修改保护项
			if(ModiProtected && Manager != context.Logon.LoginName)
				return;


			TextOutputDataAccess.Delete(this,context);
			
		}
		#endregion
	
	

	
	}
}
