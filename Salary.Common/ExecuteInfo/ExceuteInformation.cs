using System;
using System.Collections;

namespace Salary.Common.ExecuteInfo
{
	/// <summary>
	/// 一次执行(任务或页面)的执行信息, 按执行号保存.
	/// 不随 UIP 状态序列化, 而是按执行号(任务号)重新取得.
	/// </summary>
	public class ExceuteInformation
	{
		private static Hashtable _Saved = Hashtable.Synchronized(new Hashtable());
		private string _Id;

		private ExceuteInformation(string id)
		{
			_Id = id;
		}

		/// <summary>
		/// 取执行号已保存的执行信息, 没有则新建; logon 为登录账户或登录名, 不保存.
		/// </summary>
		public static ExceuteInformation GenerateExceuteInformation(string id, object logon)
		{
			ExceuteInformation info = (ExceuteInformation)_Saved[id];
			if (info == null)
				info = new ExceuteInformation(id);
			return info;
		}

		public void Save()
		{
			_Saved[_Id] = this;
		}
	}
}
