/*
 * Answers permission questions for the logged-on user in context.Logon, whose Purview indexer
 * tells whether a purview ID is granted. Operation checks go through RawPurview records, which map
 * an operation name to a purview ID. Object checks go through ObjectPurview rows. Field checks
 * compare the field permissions that would be needed with those stored as FieldPurview data and
 * return the ones the user lacks. Compare and ToBitArray work on 248-bit purview sets.
 */
using System;
using System.Collections;

using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Etype;

namespace Salary.Purview
{
	/// <summary>
	/// PurviewManager 的摘要说明。
	/// </summary>
	public class PurviewManager
	{
		public PurviewManager()
		{
		}


		/// <summary>
		/// 检查登录用户是否拥有指定的操作权限
		/// </summary>
		/// <param name="rawPurviewName">操作名称</param>
		/// <param name="context">上下文</param>
		/// <exception cref="Exception">如果登录用户没有权限时抛出异常</exception>
		public static void CheckRawPurview(string rawPurviewName,Context context)
		{
			if(!HasRawPurview(rawPurviewName,context))
			{
				throw new Exception("缺少"+rawPurviewName+"（系统权限）所需的权限");
			}
 		}

		/// <summary>
		/// 查询登录用户是否拥有指定的操作权限
		/// </summary>
		/// <param name="rawPurviewName">操作名称</param>
		/// <param name="context">上下文</param>
		/// <returns>是否拥有指定操作需要的权限</returns>
		public static bool HasRawPurview(string rawPurviewName,Context context)
		{
			// No logon means no permission. An operation name with no RawPurview record is
			// unrestricted and allowed, while a record linked to no purview (ID 0) is denied to
			// everyone.
			if(context.Logon==null)return false;
			RawPurview rp = RawPurviewDataAccess.SearchByName(rawPurviewName,context);
			if(rp == null)return true;
			if(rp.PurviewID==0)return false;
			return context.Logon.Purview[rp.PurviewID];
		}

		/// <summary>
		/// Returns null when the object has no permission row in the scope. Otherwise it returns
		/// the purviews the user lacks for the attribute, and an empty array means every row is
		/// satisfied.
		/// </summary>
		public static Purview[] HasPurview(IPurviewObject ipo,Scope scope,string attribute,Context context)
		{
			ArrayList al = new ArrayList();
			ObjectPurview[] ops = ObjectPurviewDataAccess .SearchByObjectScope(ipo,scope ,context);
			if(ops.Length ==0)return null;
			
			string purviewName = attribute;
			// attribute may be given as an attribute's display Text, in which case it is
			// translated to that attribute's Value (the column name); otherwise it is used as
			// given.
			for(int i=0;i<ipo.PurviewAttribute.Count;i++)
			{
				if(string.Compare(ipo.PurviewAttribute[i].Text,purviewName)==0)
				{
					purviewName = ipo.PurviewAttribute[i].Value;
					break;
				}
			}

			for(int i=0;i<ops.Length;i++)
			{
			    Purview p = ops[i].GetPurviewByName(purviewName);
				if(p!=null)
				{
					if(!context.Logon.Purview[p.ID])
					{
						p=PurviewDataAccess.SearchByID(p.ID,context);
                        if(p!=null)
						    al.Add(p);
					}
				}
				else
				{
					// A row with no purview set for the attribute adds a new Purview with ID 0, so
					// the caller still gets an entry for that row.
					al.Add(new Purview());
				}
			}
			return (Purview[])al.ToArray(Type.GetType("Salary.Purview.Purview"));
		}

	
		/// <summary>
		/// 当前用户是否可以读取指定对象的指定属性
		/// </summary>
		public static bool CanRead(Scope scope,DataField field,EtypeCollection ec,Context context)
		{
			DataFieldCollection dfc = new DataFieldCollection();
			dfc.Add(field);
			FieldPurview[] fps= Can('r',scope,dfc,ec,context);
			// Any returned entry means a required permission is missing, so reading is allowed
			// only when the list is empty.
			if(fps!=null && fps.Length >0)return false;
			return true;
		}

		/// <summary>
		/// 当前用户是否可以修改指定对象的指定属性
		/// </summary>
		public static bool CanWrite(Scope scope,DataField field,EtypeCollection ec,Context context)
		{
			DataFieldCollection dfc = new DataFieldCollection();
			dfc.Add(field);
			FieldPurview[] fps= Can('w',scope,dfc,ec,context);
			if(fps!=null && fps.Length >0)return false;
			return true;
		}

		/// <summary>
		/// 对指定对象进行列表时，返回用户需要权限但没有具有的列定义和需要权限的列定义
		/// </summary>
        public static FieldPurview[] CanRead(Scope scope,DataFieldCollection fields,EtypeCollection ec,Context context)
		{
 			return Can('r',scope,fields,ec,context);
 		}

		/// <summary>
		/// 对指定对象进行列表时，返回用户需要权限但没有具有的列定义和需要权限的列定义
		/// </summary>
        public static FieldPurview[] CanWrite(Scope scope,DataFieldCollection fields,EtypeCollection ec,Context context)
		{
 			return Can('w',scope,fields,ec,context);
 		}

		/// <summary>
		/// Works in two passes. First it builds the (field, etype) pairs that need a permission.
		/// Then, for each pair, it looks up the stored FieldPurview with the same field name and
		/// etype and checks its read or write purview ID against the logon. A missing record, a
		/// stored ID of 0 or an ungranted ID all count as lacking. The result holds those entries
		/// with their details loaded, or is an empty array.
		/// </summary>
		private static FieldPurview[] Can(char readwrite,Scope scope,DataFieldCollection fields,EtypeCollection ec,Context context)
		{
			//fps 需要权限,fps1 具有权限,fps2 列表无可见内容
			ArrayList al = new ArrayList();
			ArrayList fps2 =new ArrayList();

			EtypeCollection ec1 = new EtypeCollection();
			ec1.Add(ec);
			// ec1 copies ec and then has an EtypeData with ID 0 removed from it.
			ec1.Remove(new EtypeData(0));
		
			for(int i=0;i<fields.Count;i++)
			{
				// Reads skip fixed fields, except those whose name contains "_password", which are
				// still checked.
				if(readwrite=='r' && fields[i].IsFix == true && fields[i].FieldName.IndexOf("_password") <0)continue; //读取时可省略系统必须字段
				EtypeCollection ec2;
				// Fields whose name contains "_id" after the first character, fields of system
				// tables and extension fields are checked once per etype in ec1. Every other field
				// is checked only for etype 0. For example, with etypes 0, 1 and 2, a system-table
				// field yields pairs for 1 and 2, while an ordinary field yields only 0.
				if(fields[i].FieldName.IndexOf("_id")>0 || fields[i].Table.Category == DataTableCategoryEnum.System || fields[i].IsExt)
				{
					ec2 = ec1;
				}
				else
				{
					ec2 = new EtypeCollection();
					EtypeData ed = new EtypeData(0);//无子类的公共类型
					ec2.Add(ed);
				}
				for(int j=0;j<ec2.Count;j++)
				{
					FieldPurview fp = new FieldPurview();
					fp.Field = fields[i];
					fp.Scope = scope;
					fp.Etype.ID = ec2[j].ID;
					al.Add(fp);
				}
			}
			FieldPurview[] fps = (FieldPurview[])al.ToArray(typeof(FieldPurview)); //需要拥有的权限
            FieldPurview [] fps1 = FieldPurviewDataAccess.SearchByFieldsScope (fields,ec,scope,context);//具有的权限
			for (int i=0;i<fps.Length;i++)
			{
				int j=0;
				for(;j<fps1.Length;j++)
				{
                    // This is a linear search, and j ends at fps1.Length when no stored record
                    // matches.
                    if(fps1[j].FieldName == fps[i].FieldName && fps1[j].Etype.ID == fps[i].Etype.ID)break;
				}
				if(j<fps1.Length)
				{
					int purviewID = 0;
					if(readwrite=='r')purviewID = fps1[j].ReadID;
					else purviewID = fps1[j].WriteID;
					// A stored record with no purview ID counts as lacking, so this check never
					// passes until a purview is assigned to the field.
					if(purviewID == 0)
					{
						fps2.Add(fps1[j]);
						continue ;
					}
					else
					{
						if(!context.Logon.Purview[purviewID])
						{
							fps2.Add(fps1[j]);
							continue ;
						}
						continue;
					}
				 
				}
				else
				{
					fps2.Add(fps[i]); //缺少指定项目
					continue ;
				}
			}
			if(fps2.Count ==0)return new FieldPurview[0];
			FieldPurview[]  fps3 = (FieldPurview[])fps2.ToArray(typeof(FieldPurview));
			FieldPurviewDataAccess.LoadDetail(fps3,context);
			return fps3;
		}
		/// <summary>
		/// 缺少的权限，每项一行：字段描述（字段名） 人员类型 缺少读取/修改权限 [所需权限名]
		/// </summary>
		public static string[] FieldPurviewString(FieldPurview[] fps,char readwrite)
		{
			// Builds one output line per entry, in input order, and appends the purview name only
			// when it is non-empty.
			string[] lines = new string[fps.Length];
			for(int i=0;i<fps.Length;i++)
			{
				string action;
				string name;
				if(readwrite=='r')
				{
					action = "读取";
					name = fps[i].ReadPurviewName;
				}
				else
				{
					action = "修改";
					name = fps[i].WritePurviewName;
				}
				lines[i] = fps[i].FieldDesc+"（"+fps[i].FieldName+"） 人员类型"+fps[i].Etype.ID+" 缺少"+action+"权限";
				if(name!=null && name!="")
				{
					lines[i] += " "+name;
				}
			}
			return lines;
		}

		/// <summary>
		/// 比较风险值
		/// </summary>
		/// <param name="b1">风险值1</param>
		/// <param name="b2">风险值2</param>
		public static System.Collections.BitArray Compare(System.Collections.BitArray b1,System.Collections.BitArray b2)
		{
			// Returns the bits set in b1 but not in b2, which is b1 AND NOT b2. b1 is cloned
			// because Xor and And change the array they are called on. For example, b1 = 1101 and
			// b2 = 0110 give b1 AND b2 = 0100, and 1101 XOR 0100 = 1001. Both arrays must have the
			// same length.
			return ((System.Collections.BitArray)b1.Clone()).Xor(((System.Collections.BitArray)b1.Clone()).And(b2));
		}

		/// <summary>
		/// A byte[] maps to 8 bits per byte. A Purview or Purview[] sets the bit for each ID in a
		/// 248-bit array, so IDs must be below 248. A BitArray is returned as the same instance,
		/// and anything else, including null, gives 248 clear bits.
		/// </summary>
		public static System.Collections.BitArray ToBitArray(object o)
		{
			if(o is byte[])
			{
				return new System.Collections.BitArray((byte[])o);
			}
			if(o is Purview[])
			{
				System.Collections.BitArray ba = new System.Collections.BitArray(248,false);
				for(int i=0;i<((Purview[])o).Length;i++)
				{
					ba[((Purview[])o)[i].ID] = true;
				}
				return ba;
			}
			if(o is Purview)
			{
				System.Collections.BitArray ba = new System.Collections.BitArray(248,false);
				ba[((Purview)o).ID] = true;
				return ba;
			}
			if(o is System.Collections.BitArray)
			{
				return (System.Collections.BitArray)o;
			}
			else
			{
				return new System.Collections.BitArray(248,false);
			}

		}

	}
}
