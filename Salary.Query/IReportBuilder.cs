/*
 * Holds a report name, an Excel file path and a private XSL path as plain properties;
 * AddQueryResult has an empty body and GenerateReport returns null.
 */
using System.Web;
using System.Windows.Forms;


using Salary.Common.Context;
using Salary.Query;
using Salary.DataAccess;


namespace Salary.Query{
	public class IReportBuilder{
		private string _reportname;
		public string ReportName{
			get{return _reportname;}
			set{_reportname=value;}
		}

		private string _execelfile;
		public string ExcelFile{
			get{return _execelfile;}
			set{_execelfile=value;}
		}


		private string  _xslfile;
		private string XslFile{
			get{return _xslfile;}
			set{_xslfile=value;}
		}

		public void AddQueryResult( QueryResult result){}

		public Report GenerateReport(){
            return null;
		}
	}
}
