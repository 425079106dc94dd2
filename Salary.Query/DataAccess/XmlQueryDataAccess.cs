/*
 * Builds a Query from an XML definition given either as a file path or as a loaded node. The file
 * overload parses the document and passes it to the node overload. That overload loads the
 * QueryXmlDefine data set and copies the first Query row's header and etype selection. It then
 * builds one QueryInstance, with its items, per instance row. For each item it attaches enum
 * information, looked up either in FieldDictionary for the first selected etype or in the
 * instance's extension table. The finished instance list replaces query.QueryInstances.
 */
using System;
using System.Xml;
using System.Data;
using Salary.Common;
using Salary.Common.Context;
using Salary.DataConfig.Field;
using Salary.Common.Enum;
using Salary.DataAccess;
using Salary.Query;
using Fetch.Common;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// XmlQueryDataAccess 的摘要说明。
	/// </summary>
	public class XmlQueryDataAccess
	{
		public XmlQueryDataAccess()
		{}
        public static void GetQuery(Query query,string file,Context context)
        {
            XmlTextReader reader=new XmlTextReader(file);
            // With no resolver, external references such as a DTD are not fetched while loading.
            reader.XmlResolver=null;
            XmlDocument myxml=new XmlDocument();
            // The finally block closes the file even when Load throws on malformed XML.
            try
            {
                myxml.Load(reader);
            }
            finally
            {
                reader.Close();
            }
            GetQuery(query,myxml,context);
        }
        public static void GetQuery(Query query,XmlNode Xmlquerydefine,Context context)
        {
            QueryXmlDefine mydefine=new QueryXmlDefine();
            XmlNodeReader reader=new XmlNodeReader(Xmlquerydefine);
            mydefine.ReadXml(reader);
            QueryXmlDefine.QueryRow myrow=mydefine.Query[0];
            QueryXmlDefine.QueryInstanceRow[] myins=myrow.GetQueryInstanceRows();
            QueryXmlDefine.QueryEtypeRow[] myetyperow=myrow.GetQueryEtypeRows();

            // QueryID must be a GUID string, or the constructor throws.
            query.id=new Guid(myrow.QueryID);
            query.Name=myrow.QueryName;
            // A non-integer TimeMode falls back to SingleMonth; any integer is cast to the enum as
            // is.
            if(PowerTools.IsInteger(myrow.TimeMode))
                query.TimeMode=(Query.TimeModeEnum)int.Parse(myrow.TimeMode);
            else
                query.TimeMode=Query.TimeModeEnum.SingleMonth;
            query.LocalDefine=false;
            query.Manager=myrow.QueryManager;
            // ES is rebuilt from the XML rows alone; the AllEtypes[0] lookup below needs at least
            // one etype row whenever an item is an ordinary field.
            query.ES = new Salary.Common.Etype.EtypeSelection("0");
            query.ES.Clear();
            foreach(QueryXmlDefine.QueryEtypeRow etyperow in myetyperow)
            {
                Salary.Common.Etype.EtypeSelectItem item=new Salary.Common.Etype.EtypeSelectItem();
                item.Etype=new Salary.Common.Etype.EtypeData(etyperow.EtypeID);
                item.Style=etyperow.Style;
                query.ES.AddEtype(item);
            }

            QueryInstanceList qil = new QueryInstanceList();
            foreach(QueryXmlDefine.QueryInstanceRow myinsrow in myins)
            {
                QueryInstance qi = new QueryInstance();
                qi.QueryID = query.id;
                qi.Query = query;
                qi.ID = new System.Guid( myinsrow.QueryInstanceID );
                qi.Where=new Salary.Common.Expression.Expression(myinsrow.Where);
                qi.Having=new Salary.Common.Expression.Expression(myinsrow.Having);                
                qi.Order=myinsrow.Order;
                qi.ExtTable=myinsrow.ExtTable;
                // A missing Group becomes an empty expression rather than null.
                if(!myinsrow.IsGroupNull())
                    qi.Group=new Salary.Common.Expression.Expression(myinsrow.Group);
                else
                    qi.Group=new Salary.Common.Expression.Expression("");

                qi.ExtTableDirector=myinsrow.ExtTableDirector;
                qi.ExtTableRowCount=myinsrow.ExtTableRowCount;
                // All four dates go through DateTime.Parse with the current culture, so the stored
                // text must parse under it.
                qi.Bgn_Date=System.DateTime.Parse(myinsrow.BgnDate);
                qi.End_Date=System.DateTime.Parse(myinsrow.EndDate);
                qi.Implement_Date=System.DateTime.Parse(myinsrow.ImplementDate);
                qi.Disable_Date=System.DateTime.Parse(myinsrow.DisableDate);
                
                QueryXmlDefine.QueryItemRow[] myitemrows=myinsrow.GetQueryItemRows();
                foreach(QueryXmlDefine.QueryItemRow myitemrow in myitemrows)
                {
                    QueryItem myitem = new QueryItem();
                    myitem.Expression=new Salary.Common.Expression.Expression(myitemrow.Expression);
                    myitem.Title=myitemrow.Title;
                    // A non-integer length becomes 0.
                    if(PowerTools.IsInteger(myitemrow.Length))
                        myitem.Length=int.Parse(myitemrow.Length);
                    else
                        myitem.Length=0;
                    myitem.Format=myitemrow.Format;
                    //默认不求总
                    myitem.IsSumAble=false;
                    // The extension table is constructed again for each item of the instance when
                    // ExtTable is set.
                    ExtTable exttable=null;
                    if(qi.ExtTable!=null&&qi.ExtTable!="")
                        exttable=new ExtTable(qi.ExtTable,context);
                    Salary.Common.Field.DataField df = new Salary.Common.Field.DataField( myitem.Expression.Exp, "" );	

                    // Ordinary fields (neither ext nor fix) take EnumID and EnumField from
                    // FieldDictionary, using a cloned context for the lookups.
                    if (!df.IsExt&&!df.IsFix)
                    {
                        Context newContext=context.Clone();
                        Salary.DataConfig.Field.Field field=FieldDictionary.GetField( df, query.ES.AllEtypes[0], new Salary.Common.Time.TimeScope( newContext ), newContext );
                        if (field!=null)
                        {
                            myitem.EnumID=field.EnumID;
                            myitem.EnumField=field.EnumField;
                        }
                        // An EnumID above 0 loads the enum by id; -1 uses a DepartmentEnum built
                        // with a TimeScope from the cloned context; other values leave Enum unset.
                        if (myitem.EnumID > 0 && myitem.Enum == null ) 
                            myitem.Enum = EnumDataAccess.GetEnumByID(myitem.EnumID,newContext);
                        if(myitem.EnumID==-1&&myitem.Enum==null)
                        {
                            myitem.Enum=new DepartmentEnum(new Salary.Common.Time.TimeScope(newContext),newContext);
                        }
                    }

                    if(df.IsExt&&exttable!=null)
                    {
                        Context newcontext = context.Clone();
                        for(int j=0;j<exttable.Fields.Count;j++)
                        {
                            // Matches when the item expression is exactly "ext." plus the field
                            // name; for example, field Bonus matches "ext.Bonus".
                            if(String.Compare("ext."+exttable.Fields[j].Name,myitem.Expression.Exp)==0)//说明正是此field
                            {
                                myitem.EnumID=exttable.Fields[j].EnumID;
                                myitem.EnumField=exttable.Fields[j].EnumField;
									
                            }
                            // These checks run on every pass of the loop, but the Enum == null
                            // guard keeps an already loaded enum from being loaded again.
                            if (myitem.EnumID > 0 && myitem.Enum == null )
                                myitem.Enum = EnumDataAccess.GetEnumByID(myitem.EnumID,newcontext);
                            if(myitem.EnumID==-1&&myitem.Enum==null)
                            {
                                myitem.Enum=new DepartmentEnum(new Salary.Common.Time.TimeScope(newcontext),newcontext);
                            }
                        }
                    } 
                    qi.Items.AddItem( myitem );
                }

                qil.Add( qi );
            }//end for
            // Replaces any instances the query already had.
            query.QueryInstances = qil;
        }// end function
	}
}
