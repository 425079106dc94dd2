/*
 * Text output contract: Init binds a TextOutput and context, and GetRuntimeParameters and GetData
 * each take a NameValueCollection.
 */
using System.Data;
using System.Collections.Specialized;
using Salary.Common.Context;
using Salary.DataConfig;
namespace Salary.Query
{
	public interface ITextDataProvider
	{
		string RuntimeParameters{get;}
		void Init(TextOutput text, Context context);//设置报表
		void GetRuntimeParameters(NameValueCollection nvc);
		DataSet GetData(NameValueCollection nvc);		//从后台取数
	}
}
