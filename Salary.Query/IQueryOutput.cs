/*
 * Declares a class whose only member is a private Show method with an empty body.
 */
using System.IO;
using System.Web;
using System.Windows.Forms;


using Salary.Common.Context;
using Salary.Query;
using Salary.DataAccess;
namespace Salary.Query{
	public class IQueryOutput{
		private void Show(TextWriter writer, QueryResult result){}
	}
}
