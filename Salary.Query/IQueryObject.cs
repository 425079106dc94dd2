/*
 * Contract for a runnable query: Execute takes a context plus from and count values and returns a
 * QueryResultCollection.
 */
using Salary.Common.Enum;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.DataConfig;
using Salary.DataAccess;
using Salary.Purview;
using Salary.Query.DataAccess;
namespace Salary.Query
{
	public interface IQueryObject
	{
		QueryResultCollection Execute(Context _Context,int from,int count);
		string[] PurviewLack{get;}
		RuntimeInfo _RuntimeInfo{get;}
	}
}
