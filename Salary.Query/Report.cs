/*
 * Holds one report definition (files, provider key, time style, schedule, parameter string) and
 * saves or deletes it through ReportDataAccess under two guards: only locally defined reports are
 * written, and a protected one only by its manager login. The ModiProtected and Manager setters
 * keep protection and manager in step.
 */
using System;
using Salary.Common;
using Salary.Common.Context;
using Salary.DataAccess;
using Salary.Common.Time;
using Salary.Query.DataAccess;

namespace Salary.Query
{
	[Serializable]
	public class Report
	{
		#region 成员变量

		/// <summary>
		/// New definitions count as local, so Save writes them unless this is changed.
		/// </summary>
		private bool localDefine=true;			//本地定义

		private Guid id;
		private string name;    //名称
		private string excelFile;	//报表
		private string formatFile; 	//格式文件
		private string dataProviderClass;//数据提供者类		
		private TimeScope.TimeUnit timeStyle; //时间类型
		/// <summary>
		/// Starts unprotected with no manager, so a new definition can be saved.
		/// </summary>
		private bool  modiProtected=false;//修改保护
		private bool stoped;	//	停止计算
		private string  manager="";
		private string scheduler;
		private string parameters;

		
		public Salary.Common.Time.TimeScope.TimeUnit TimeStyle
		{
			get
			{
				return this.timeStyle;
			}
			set
			{
				this.timeStyle=value;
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

		public string ExcelFile
		{
			get
			{
				return this.excelFile;
			}
			set
			{
				this.excelFile=value;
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

		public string TimeStyleName
		{
			get
			{
			// Matches the enum's name text, so any TimeUnit other than Year, HalfYear, Season and
			// Month shows as 没有类型.
			switch(Convert.ToString(TimeStyle))
			{
				case "Year":
					return "年报";
				case "HalfYear":
					return "半年报";
				case "Season":
					return "季报";
				case "Month":
					return "月报";
				default:
					return "没有类型";
		
			}

				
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
				this.scheduler=value;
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
				this.parameters=value;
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
			set
			{
				// Turning protection off also clears the manager, so Save and Delete are no longer
				// limited to one login.
				modiProtected=value;
				if(!value)
					this.manager="";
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
				this.localDefine=value;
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
			// off, so the two values always stay linked.
			set
			{
				this.manager=value;
				if(manager!="" && manager != null)
					modiProtected=true;
				else
					modiProtected=false;
			}
		}

		#endregion


		#region 对外接口

		/// <summary>
		/// Returns without writing or any signal when the definition is not local or is protected
		/// by a different login; an empty Id marks a new record to insert, any other Id is updated.
		/// </summary>
		public void Save(Context context)
		{
			//不是本局断日任务
			//修改保护;对于新的报表定义不进行相关的修改判断
			
			if(!LocalDefine)
				return;

			if(ModiProtected && Manager != context.Logon.LoginName)
				return;

			if(this.Id == System.Guid.Empty)
				ReportDataAccess.Insert(this,context);
			else
			{
				ReportDataAccess.Update(this,context);
			}

		}
		public void Delete(Context context)
		{


			// An unsaved definition has nothing to delete; the later checks mirror Save and
			// likewise return silently.
			if(Id == System.Guid.Empty)
				return;
			//非本地定义的报表定义
			if(!LocalDefine)
				return;
			//检查修改保护项
			if(ModiProtected && Manager != context.Logon.LoginName)
				return;


			ReportDataAccess.Delete(this,context);
		}
		#endregion
	
	

	
	}
}
