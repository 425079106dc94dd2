/*
 * Builds the list of query items offered for an employee, department or section table. It first
 * looks for a per-user item file for the table type, falls back to a shared file in the 基本配置
 * folder, and turns each comma-separated line into a QueryItem. It then appends fixed fields of
 * that table that the file did not already name. Whether some fixed fields get a visible title
 * depends on whether any file was read. GetBaseItemList constructs an instance and returns its
 * list.
 */
using System;

namespace Salary.Query
{
	//可以仿照下面的模式进行扩充
	public class BaseInfoItemList
	{
		public QueryItemList list = new QueryItemList();
		/// <summary>
		/// typename stays empty for any other category, so the file name has nothing between
		/// "BaseInfo_" and ".xml", and no fixed fields are appended afterwards.
		/// </summary>
		public BaseInfoItemList(Salary.Common.Field.DataTableCategoryEnum target,Salary.Common.Context.Context context) {
			string typename = "";
			if(target == Salary.Common.Field.DataTableCategoryEnum.employeetable)
				typename = "employee";
			if(target == Salary.Common.Field.DataTableCategoryEnum.departmenttable)
				typename = "departmant";
			if(target == Salary.Common.Field.DataTableCategoryEnum.sectiontable)
				typename = "section";
			//首先尝试调入文件，然后再添加，不仅如此而且还需要配置
			string basefile = SystemFramework.ApplicationConfiguration.GetResourceFileName(context.Logon.LoginName, "BaseInfo_"+typename+".xml");
			// Stays true unless a file is found; it then decides whether the fixed fields passed
			// it get their description as title or an empty title.
			bool noxmlconfig = true;
			// The per-user file wins; the shared path is tried only when it is absent.
			if (!System.IO.File.Exists(basefile)) {
				basefile = SystemFramework.ApplicationConfiguration.GetResourceFileName("基本配置\\BaseInfo_"+typename+".xml");
			}

			if (System.IO.File.Exists(basefile)) {

				noxmlconfig = false;

				using (System.IO.StreamReader sr = new System.IO.StreamReader(basefile,System.Text.Encoding.UTF8)) {

					list.Clear();
					bool hasOtherDept = false;
					string line;

					while ((line = sr.ReadLine())!=null) {

						// Fields are taken in the order expression, description, title; for
						// example "dept_id,A,B" gives Expression dept_id, Desc "A", Title "B" and
						// EnumID -1. A blank line splits into one empty string and still adds an
						// item.
						string[] items = line.Split(',');

						if (items.Length>=3) {
                            QueryItem item = new QueryItem();
							item.Expression = new Salary.Common.Expression.Expression(items[0]);
							if (items[0] == "dept_id") {
								item.EnumID = -1;
								hasOtherDept = true;
							}
							// sec_id is tagged with EnumID -2 and tied to dept_id through
							// EnumField.
							if (items[0] == "sec_id") {
								item.EnumID = -2;
								item.EnumField = "dept_id";
							}
							item.Title = items[2];
							item.Desc = items[1];
							list.AddItem(item);
						} else if (items.Length>=2) {
							QueryItem item = new QueryItem();
							item.Expression = new Salary.Common.Expression.Expression(items[0]);
							item.Title = "";
							item.Desc = items[1];
							list.AddItem(item);
						} else if (items.Length==1) {
							QueryItem item = new QueryItem();
							item.Expression = new Salary.Common.Expression.Expression(items[0]);
							item.Title = "";
							list.AddItem(item);
						}
					}
				}
			}

			// Fixed fields are appended after the file's lines in this order. Any whose name
			// already matches an item's expression is skipped, so a file entry keeps its own
			// title.
			if(target == Salary.Common.Field.DataTableCategoryEnum.employeetable) {
				//默认添加内容到界面
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.EMP_ID),false);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.SEX),false);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.REM),noxmlconfig);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.DEPT_ID),false);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.SEC_ID ),false);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.S_G ),false);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.EMP_TYPE),noxmlconfig);
			}
			if(target == Salary.Common.Field.DataTableCategoryEnum.departmenttable) {
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.DEPT_ID),noxmlconfig);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.REM),noxmlconfig);
			}
			if(target == Salary.Common.Field.DataTableCategoryEnum.sectiontable) {
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.REM),noxmlconfig);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.TL_ID),noxmlconfig);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.DEPT_ID),noxmlconfig);
				AddField(this.list,new Salary.Common.Field.DataField(Salary.Common.Field.FixFieldEnum.SEC_ID),noxmlconfig);
			}
		}

		/// <summary>
		/// Scans the list linearly, comparing each Expression.Exp with field.FieldName. When show
		/// is false the new item gets an empty title.
		/// </summary>
		private static void AddField(QueryItemList list,Salary.Common.Field.DataField field,bool show) {
			//检查fields是否存在
			bool notExist = true;
			for(int i = 0; i < list.Count; i++) {
				if(list[i].Expression.Exp == field.FieldName) {
					notExist = false;
					break;		
				}
			}
			//不存在就添加
			if(notExist) {
				QueryItem newField = new QueryItem();
				newField.Expression = new Salary.Common.Expression.Expression(field.FieldName);
				if(show)
					newField.Title = field.FieldDesc;
				else
					newField.Title = "";
				list.AddItem(newField);
			}
		
		}

		public static QueryItemList GetBaseItemList(Salary.Common.Field.DataTableCategoryEnum target,Salary.Common.Context.Context context) {
			//区分
			BaseInfoItemList baseitemlist = new BaseInfoItemList(target,context); 
			return baseitemlist.list;

		}

	}
}
