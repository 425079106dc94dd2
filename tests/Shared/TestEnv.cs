using System.Globalization;
using System.Threading;

namespace Salary.Tests
{
	/// <summary>
	/// The program runs under zh-CN; every test class calls Init in its constructor.
	/// The database is the one scripts/db.sh loads from db/*.sql.
	/// </summary>
	public static class TestEnv
	{
		static TestEnv()
		{
			// Mono's test host has no entry assembly: the configuration system takes the file of the assembly
			// that reads it first, so the test assembly reads it before the program's assemblies do.
			System.Configuration.ConfigurationManager.GetSection("appSettings");
		}

		public static void Init()
		{
			CultureInfo zh = new CultureInfo("zh-CN");
			CultureInfo.DefaultThreadCurrentCulture = zh;
			Thread.CurrentThread.CurrentCulture = zh;
		}
	}
}
