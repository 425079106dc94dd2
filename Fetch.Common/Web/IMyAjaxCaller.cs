using System;
using System.Web.Caching;

namespace Fetch.Common
{
	/// <summary>
	/// 使用MyAjajHelper的页面
	/// </summary>
	public interface IMyAjaxCaller
	{
		/// <summary>
		/// 输出返回给客户端的XML
		/// </summary>
		void Write(string xml);

		/// <summary>
		/// 存放Ajax数据的缓冲
		/// </summary>
		Cache GetCache();

		/// <summary>
		/// 客户端传来的参数
		/// </summary>
		System.Collections.Specialized.NameValueCollection GetCommandParam();

		/// <summary>
		/// 告诉页面客户端传来的命令
		/// </summary>
		void SetCommand(string cmd);
	}

	/// <summary>
	/// 开始Ajax调用的页面（前台），由它给出Ajax数据的关键值
	/// </summary>
	public interface IMyAjaxBeginCaller
	{
		Guid AjaxKey
		{
			get;
		}
	}
}
