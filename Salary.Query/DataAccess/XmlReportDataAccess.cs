/*
 * Finds reports defined as file pairs in the ReportConfig resource directory; a report exists only
 * when both <name>.xls and <name>.xml are present. ReportList scans for .xml files and keeps each
 * one whose matching workbook exists. The Reports it returns carry names only, with no database
 * id.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Salary.SystemFramework;
using Salary.Common;
using System.Collections;

namespace Salary.Query.DataAccess
{
    public class XmlReportDataAccess
    {
        public XmlReportDataAccess(){}

        public static string ReportConfigDir= ApplicationConfiguration.GetResourceFileName("ReportConfig\\");
        public static Report SearchByName(string name)
        {
            Report report=null;

            string ExcelFile = name + ".xls";
            string FormatFile = name + ".xml";

            System.IO.FileInfo excelInfo = new FileInfo( ReportConfigDir + ExcelFile  );
            System.IO.FileInfo formatInfo = new FileInfo( ReportConfigDir + FormatFile );

            if (excelInfo.Exists && formatInfo.Exists)
            {
                report=new Report();
                report.Name=name;
                report.ExcelFile=ExcelFile;
                report.FormatFile=FormatFile;
            }
            return report;
        }

        public static Report[] ReportList()
        {
            Report[] reports;
            ArrayList AL=new ArrayList();
            System.IO.DirectoryInfo di = new DirectoryInfo(ReportConfigDir);
            foreach(System.IO.FileInfo fi in di.GetFiles())
            {
                if(fi.Extension==".xml")
                {
                    // Strips the extension: "Payroll.xml" gives "Payroll", which then also needs
                    // "Payroll.xls". The extension test above is case-sensitive, so ".XML" files
                    // are skipped.
                    string name=fi.Name.Remove( fi.Name.LastIndexOf(fi.Extension),fi.Extension.Length );
                    Report re= SearchByName(name);
                    if(re!=null)
                        AL.Add(re);
                }
            }
            reports=new Report[AL.Count];      
            for(int i=0;i<AL.Count;i++)
                reports[i]=(Report)AL[i];
        
            return reports;

        }
    }
}
