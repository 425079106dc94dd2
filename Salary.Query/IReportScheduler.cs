/*
 * Report scheduling contract: Init takes a report, context and runtime parameters, and GetTask
 * returns tasks that pair a report id with their own parameters.
 */
using System;
using System.Collections.Specialized;
using Salary.DataConfig;
using Salary.Common.Context;
namespace Salary.Query
{
	public interface IReportScheduler //报表调度
	{
		void Init(Report report,Context context, NameValueCollection runtimeParams); //设置报表
		ReportTask[] GetTask();
	}
   
	//报表任务
	public struct ReportTask
	{
		public Guid ReportId;
		public NameValueCollection RuntimeParameters;
    }
}
