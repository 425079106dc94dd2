/*
 * Reads and writes rows of the DataCompareDefine table through a shared Context, which runs SQL
 * text built with string.Format from values quoted by context.db.DBString and exposes the result
 * on context.Reader. Full loads map all eight columns, turn the comma-separated Project column
 * into a field collection, then attach an EtypeSelection and resolve each field against its first
 * etype. List loads read only the id, the name and the three compare flags. Insert and Update
 * write the same columns back, with field names joined by commas, and then call dcd.ES.SaveToDB.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Collections;

using Salary.Common.Time;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.Expression;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// DataCompareDefine 的摘要说明。
	/// </summary>
	public class DataCompareDefineDataAccess
	{
		#region Searcher
		public static DataCompareDefine SearcherById(Guid id,Context context)
		{
			string str="select Id,Name,Project,Target_Id,Expression,Compare_Diff,Compare_New,Compare_Del from DataCompareDefine where Id={0}";
			// The reader is closed on both branches, before EtypeSelection and LoadDetail take the
			// same context.
			context.ExecuteReader(string.Format(str,context.db.DBString(id)));
			DataCompareDefine dcd=new DataCompareDefine();
			
			if(context.Reader.Read())
			{
				dcd=GetDataCompareDefine_all(context.Reader);

				context.Reader.Close();
				new EtypeSelection(dcd,context);
				// Runs after the EtypeSelection is built, since LoadDetail reads
				// dcd.ES.AllEtypes[0].
				LoadDetail(dcd,context);
				return dcd;
			}
			else
			{
				context.Reader.Close();
				return null;
			}
		}

		public static DataCompareDefine[] DataCompareDefines(Context context)
		{
			// Ordinals 0 to 4 here are Id, Name and the three flags, as GetDataCompareDefine
			// expects; Projects, target and expression stay unset.
			string str="select Id,Name,Compare_Diff,Compare_New,Compare_Del from DataCompareDefine";
			context.ExecuteReader(str);
			ArrayList al=new ArrayList();
			while(context.Reader.Read())
			{
				al.Add(GetDataCompareDefine(context.Reader));
			}
			context.Reader.Close();
			// Passing the element type makes ToArray build a typed array, so the cast succeeds.
			return (DataCompareDefine[])al.ToArray(Type.GetType("Salary.Query.DataCompareDefine"));
		}

		public static DataCompareDefine[] DataCompareDefines_all(Context context)
		{
			string str="select Id,Name,Project,Target_Id,Expression,Compare_Diff,Compare_New,Compare_Del from DataCompareDefine";
			context.ExecuteReader(str);
			ArrayList al=new ArrayList();
			while(context.Reader.Read())
			{
				al.Add(GetDataCompareDefine_all(context.Reader));
			}
			context.Reader.Close();
			return (DataCompareDefine[])al.ToArray(Type.GetType("Salary.Query.DataCompareDefine"));
		}

		private static DataCompareDefine GetDataCompareDefine_all(IDataRecord idr)
		{
			DataCompareDefine dcd=new DataCompareDefine();
			// Id is read as a string and parsed, so a null or malformed value throws.
			dcd.ID=new Guid(idr.GetString(0));
			// A null Name becomes "" here but null in GetDataCompareDefine.
			if(!idr.IsDBNull(1))dcd.Name=idr.GetString(1);else dcd.Name="";
			string strDF = null;
			if(!idr.IsDBNull(2))strDF=idr.GetString(2);else strDF="";
			// An empty or null Project column gives null Projects.
			dcd.Projects=LoadDataFields(strDF);
			// The stored integer is cast to DataTableCategoryEnum; a null leaves the field as it
			// was.
			if(!idr.IsDBNull(3))dcd.comapreTarget=(DataTableCategoryEnum)idr.GetInt32(3);
			if(!idr.IsDBNull(4))dcd.Exp=new Expression(idr.GetString(4));
			if(!idr.IsDBNull(5))dcd.CompareDiff=idr.GetBoolean(5);
			if(!idr.IsDBNull(6))dcd.CompareNew=idr.GetBoolean(6);
			if(!idr.IsDBNull(7))dcd.CompareDel=idr.GetBoolean(7);
			return dcd;
		}

		private static DataCompareDefine GetDataCompareDefine(IDataRecord idr)
		{
			DataCompareDefine dcd=new DataCompareDefine();
			dcd.ID=new Guid(idr.GetString(0));
			if(!idr.IsDBNull(1))dcd.Name=idr.GetString(1);else dcd.Name=null;
			// Unlike the full load, the flags are read without IsDBNull checks, so a null flag
			// throws.
			dcd.CompareDiff=idr.GetBoolean(2);
			dcd.CompareNew=idr.GetBoolean(3);
			dcd.CompareDel=idr.GetBoolean(4);
			return dcd;
		}

		private static DataFieldCollection LoadDataFields(string str)
		{
			if(str==null||str=="")
				return null;
			DataFieldCollection dfc=new DataFieldCollection();
			// Split without trimming: "A,B" gives fields A and B, while "A,,B" gives three, the
			// middle one empty.
			string[] aliases=str.Split(",".ToCharArray());
			foreach(string palias in aliases)
			{
				DataField df=new DataField(palias,"");
				dfc.Add(df);
			}
			return dfc;
		}

		private static void LoadDetail(DataCompareDefine dcd,Context context)
		{
			if(dcd.Projects==null)
				return;
			for(int i=0;i<dcd.Projects.Count;i++)
			{
				// Each alias is looked up for the first etype with a TimeScope from context; a
				// match replaces the placeholder at the same index, otherwise the placeholder
				// stays.
				Salary.DataConfig.Field.Field f=Salary.DataConfig.Field.FieldDictionary.GetField(dcd.Projects[i],dcd.ES.AllEtypes[0],new TimeScope(context),context);
				if(f!=null)
				{
					dcd.Projects[i]=f;
				}
			}
		}

		#endregion
		
		#region Function
		private static string Projects(DataFieldCollection dfc)
		{
			// Inverse of LoadDataFields: fields A and B become "A,B", and a null or empty
			// collection gives null.
			if(dfc==null||dfc.Count<=0)
				return null;
			System.Text.StringBuilder sb=new System.Text.StringBuilder();
			for(int i=0;i<dfc.Count;i++)
				if(i==dfc.Count-1)
					sb.Append(dfc[i].FieldName);
				else
					sb.Append(dfc[i].FieldName+",");
			return sb.ToString();
		}
        #endregion

        #region Operate
        public static void Insert(DataCompareDefine dcd,Context context)
		{
            // A fresh Guid is always assigned, replacing any earlier ID, so the caller sees the
            // stored key.
            dcd.ID = Guid.NewGuid();
			string str="insert into DataCompareDefine(Id,Name,Project,Target_Id,Expression,Compare_Diff,Compare_New,Compare_Del) values({0},{1},{2},{3},{4},{5},{6},{7})";
            // dcd.Exp is dereferenced, so it must not be null.
            context.ExecuteNonQuery(string.Format(str, context.db.DBString(dcd.ID), context.db.DBString(dcd.Name), context.db.DBString(Projects(dcd.Projects)), context.db.DBString((int)dcd.comapreTarget), context.db.DBString(dcd.Exp.Exp), context.db.DBString(dcd.CompareDiff), context.db.DBString(dcd.CompareNew), context.db.DBString(dcd.CompareDel)));
            dcd.ES.SaveToDB(dcd, context);
			return;
		}

		public static void Delete(Guid id,Context context)
		{
			// Guid.Empty is treated as no row and nothing is deleted.
			if(id==Guid.Empty)
				return ;
			string str="delete from DataCompareDefine where Id={0}";
			context.ExecuteNonQuery(string.Format(str,context.db.DBString(id)));
			return;
		}

		public static void Update(DataCompareDefine dcd,Context context)
		{
			// With an empty ID neither the row nor dcd.ES is saved.
			if(dcd.ID==Guid.Empty)
				return ;
			string str="update DataCompareDefine set Name={0},Project={1},Target_Id={2},Expression={3},Compare_Diff={4},Compare_New={5},Compare_Del={6} where Id={7}";
            context.ExecuteNonQuery(string.Format(str, context.db.DBString(dcd.Name), context.db.DBString(Projects(dcd.Projects)),  context.db.DBString((int)dcd.comapreTarget),context.db.DBString(dcd.Exp.Exp), context.db.DBString(dcd.CompareDiff), context.db.DBString(dcd.CompareNew), context.db.DBString(dcd.CompareDel), context.db.DBString(dcd.ID)));
			dcd.ES.SaveToDB(dcd,context);
			return;
		}
        #endregion
    }
}
