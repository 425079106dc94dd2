/*
 * Turns an XML compare definition into a DataCompareDefine. It loads the node into the
 * CompareXmlDefine data set and copies the first Compare row: etype selection, name, target
 * category, expression, the three compare flags, and the projected fields of every instance row.
 * The caller supplies the DataCompareDefine; its ES is replaced, but Projects is only appended to.
 */
using System;
using System.Xml;
using Salary.Common;
using Salary.Query;
using Salary.Common.Context;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// XmlCompareDataAccess 的摘要说明。
	/// </summary>
	public class XmlCompareDataAccess
	{
		public XmlCompareDataAccess()
		{}
        public static void GetCompareDefine(DataCompareDefine dcd,XmlNode xmlcomparedefine,Context context)
        {
            CompareXmlDefine mycompare=new CompareXmlDefine();
            XmlNodeReader reader=new XmlNodeReader(xmlcomparedefine);
            mycompare.ReadXml(reader);
            // Only the first Compare row is read; a node without one fails here.
            CompareXmlDefine.CompareRow myrow=mycompare.Compare[0];
            CompareXmlDefine.CompareInstanceRow[] myins=myrow.GetCompareInstanceRows();
            CompareXmlDefine.CompareEtypeRow[] myetyperow=myrow.GetCompareEtypeRows();
            // A new selection replaces any existing ES and is cleared before the XML etypes are
            // added, so only those remain.
            dcd.ES=new Salary.Common.Etype.EtypeSelection("0");
            dcd.ES.Clear();
            foreach(CompareXmlDefine.CompareEtypeRow etyperow in myetyperow)
            {
                Salary.Common.Etype.EtypeSelectItem item=new Salary.Common.Etype.EtypeSelectItem();
                item.Etype=new Salary.Common.Etype.EtypeData(etyperow.EtypeID);
                item.Style=etyperow.Style;
                dcd.ES.AddEtype(item);
            }
            
            // new Guid() is Guid.Empty, so the result carries no id.
            dcd.ID=new Guid();
            dcd.Name=myrow.Name;
            dcd.comapreTarget=(Salary.Common.Field.DataTableCategoryEnum)myrow.TargetID;
            dcd.Exp=new Salary.Common.Expression.Expression(myrow.Expression);
            // Each flag is true only for the value 1; any other number gives false.
            if(myrow.CompareDel==1)
                dcd.CompareDel=true;
            else
                dcd.CompareDel=false;
            if(myrow.CompareDiff==1)
                dcd.CompareDiff=true;
            else
                dcd.CompareDiff=false;
            if(myrow.CompareNew==1)
                dcd.CompareNew=true;
            else
                dcd.CompareNew=false;
            // Projects from every instance row are appended, in document order, to the one
            // existing collection.
            foreach(CompareXmlDefine.CompareInstanceRow myinsrow in myins)
            {
                CompareXmlDefine.ProjectRow[] projectrowarray=myinsrow.GetProjectRows();
                foreach(CompareXmlDefine.ProjectRow projectrow in projectrowarray)
                {
                    string exp=projectrow.Expression;
                    string title=projectrow.Title;
                    Salary.Common.Field.DataField item=new Salary.Common.Field.DataField(exp,title);
                    dcd.Projects.Add(item);
                }
            }
        }
	}
}
