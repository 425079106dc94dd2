/*
 * Report data contract: Init binds a Report and context, GetData builds a DataSet from runtime
 * info, and runtime parameters are exposed by name.
 */
using System.Collections.Specialized;
using System.Data;
using Salary.Common.Field;
using Salary.DataConfig;
using Salary.DataAccess;
using Salary.Common.Context;
namespace Salary.Query
{
	public interface IReportDataProvider
	{
		void Init(Report report,Context context);//设置报表
		DataSet GetData(RuntimeInfo info);		//从后台取数
		void GetRuntimeParameters(RuntimeInfo info);	//报表打印运行时参数
		NameValueCollection RuntimeParameters{get;}
		Report ReportDefine{get;}
	}
}
