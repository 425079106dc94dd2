using System;
using System.Configuration;
using System.IO;

namespace Salary.SystemFramework
{
	/// <summary>
	/// 应用程序的路径设置 (web.config 或测试的 App.config 的 appSettings).
	/// </summary>
	public class ApplicationConfiguration
	{
		private ApplicationConfiguration()
		{
		}

		/// <summary>
		/// 应用程序根目录 (插件目录 LoginPlugin 所在处).
		/// </summary>
		public static string AppRoot
		{
			get
			{
				// In a web application the domain's base is the application folder (bin is its private path).
				return AppDomain.CurrentDomain.SetupInformation.ApplicationBase.TrimEnd('/', '\\');
			}
		}

		/// <summary>
		/// 应用程序数据文件目录: appSettings "ApplicationFilePath", 相对路径相对于 AppRoot.
		/// </summary>
		public static string ApplicationFilePath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["ApplicationFilePath"];
				return Path.Combine(AppRoot, path).TrimEnd('/', '\\');
			}
		}

		/// <summary>
		/// 资源文件的完整路径.
		/// </summary>
		public static string GetResourceFileName(string relativeName)
		{
			return ApplicationFilePath + "/Resource/" + relativeName;
		}

		/// <summary>
		/// 某登录账户自己的资源文件的完整路径.
		/// </summary>
		public static string GetResourceFileName(string loginName, string relativeName)
		{
			return ApplicationFilePath + "/Resource/" + loginName + "/" + relativeName;
		}
	}

	/// <summary>
	/// 给用户看的业务错误.
	/// </summary>
	public class ApplicationException : Exception
	{
		public ApplicationException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// 错误日志.
	/// </summary>
	public class ApplicationLog
	{
		private ApplicationLog()
		{
		}

		public static void WriteError(string message)
		{
			System.Diagnostics.Trace.TraceError(message);
		}

		public static string FormatException(Exception ex, string catchInfo)
		{
			return catchInfo + Environment.NewLine + ex.ToString();
		}
	}
}
