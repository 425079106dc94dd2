/*
 * Declares a private enum of output kinds numbered 1 to 7 from CommonTable, an IQueryOutput array
 * field, an empty static constructor and an empty Show method.
 */
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Web.UI.DataVisualization.Charting;

using Salary.Common.Context;
using Salary.Query;

namespace Salary.Query{
	public class OutPutClassManager{
		private enum Classes{CommonTable=1, Bar, Excel, Xml, Progess, FreeSingle, FreeMulti};

		IQueryOutput[] OutputClasses;

		static OutPutClassManager()
		{
		}

		private static void Show(TextWriter writer, QueryResult result, NameValueCollection options){}
	}
}
