/*
 * Reads and writes saved query instances and their display items in the queryinstance and
 * queryitem tables. The search methods run a select on the Context, pass each row to
 * LoadMainFromReader and close the reader before returning, without loading items. LoadDetail is a
 * separate step on an already loaded instance: it reads the items, attaches enum lookups resolved
 * for each employee type of the parent query, and links items whose values map onto another item.
 * Insert and Update write the instance row and then rewrite its items through InsertItems. Delete
 * removes the items before the instance row.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Salary.Query;
using Salary.Common.Context;
using Salary.Common.Expression;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.DataConfig.Field;

namespace Salary.Query.DataAccess
{
	public class QueryInstanceDataAccess
	{
		#region 基本服务方法

		/// <summary>
		/// 将sqldebug语句的读取结果，转换到query对象。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="idr">sqldebug语句的读取结果</param>
		/// <param name="context">数据库连接上下文</param>
		private static void LoadMainFromReader(QueryInstance qi,IDataReader idr,Context context)
		{
			// Columns are read by position, so the select * column order must be query id,
			// instance id, where, where name, group, having, order, owner, ext table and then the
			// four dates, which is the order Insert writes them in.
			qi.QueryID = new Guid(idr.GetString(0));
			qi.ID = new Guid(idr.GetString(1));
			// A null where becomes an empty Expression rather than null. A null group, having,
			// order or owner keeps whatever value the new QueryInstance already holds.
			if(!idr.IsDBNull(2))
				qi.Where = new Expression(idr.GetString(2));
			else
				qi.Where = new Expression("");
			if(!idr.IsDBNull(3))
				qi.WhereName = idr.GetString(3);
			if(!idr.IsDBNull(4))
				qi.Group = new Expression(idr.GetString(4));
			if(!idr.IsDBNull(5))
				qi.Having = new Expression(idr.GetString(5));
			if(!idr.IsDBNull(6))
				qi.Order = idr.GetString(6).Trim();
			if(!idr.IsDBNull(7))
				qi.Owner = idr.GetString(7);
			if(!idr.IsDBNull(8))
			{
				// The column packs table, director, row count and condition with "$ext$"
				// separators, as built by ExtTableString. For example, "T1$ext$D$ext$20$ext$x>1"
				// becomes "T1~D~~20~x>1" and splits into T1, D, 20 and x>1. Missing trailing parts
				// leave their properties unset.
				String extTableString = idr.GetString(8).Trim();
				if(extTableString!="")
				{
					extTableString = extTableString.Replace("$ext$","~");
					String[] extItems = extTableString.Split("~".ToCharArray());
					qi.ExtTable = extItems[0];
					if(extItems.Length>=2)
						qi.ExtTableDirector = extItems[1];
					// The row count is parsed only when IsInteger accepts the text. Otherwise
					// ExtTableRowCount keeps its previous value.
					if(extItems.Length>=3&&Fetch.Common.PowerTools.IsInteger(extItems[2] ))
						qi.ExtTableRowCount = int.Parse(extItems[2]);
					if(extItems.Length>=4)
						qi.ExtTableCondition = new Expression(extItems[3]);
				}
			}
			// A null begin or implement date falls back to the context's current date. A null end
			// or disable date falls back to MaxDate, so a missing value reads as open-ended.
			if(!idr.IsDBNull(9))
				qi.Bgn_Date = idr.GetDateTime(9);
			else
				qi.Bgn_Date = TimeController.CurrentDate(context);
			if(!idr.IsDBNull(10))
				qi.End_Date = idr.GetDateTime(10);
			else
				qi.End_Date = TimeController.MaxDate();
			if(!idr.IsDBNull(11))
				qi.Implement_Date = idr.GetDateTime(11);
			else
				qi.Implement_Date = TimeController.CurrentDate(context);
			if(!idr.IsDBNull(12))
				qi.Disable_Date = idr.GetDateTime(12);
			else
				qi.Disable_Date = TimeController.MaxDate();
		}

		/// <summary>
		/// 将sqldebug语句的读取结果，转换到query item对象。
		/// </summary>
		/// <param name="qit">query item对象</param>
		/// <param name="idr">sqldebug语句的读取结果</param>
		private static void LoadItemFromReader(QueryItem qit,IDataReader idr)
		{
			// Column 0 (item_inorder) is not read here, because item order comes from the ORDER BY
			// in LoadDetail. Expression and issumable are read without null checks.
			qit.Expression = new Expression(idr.GetString(1));
			if(!idr.IsDBNull(2))
				qit.Title = idr.GetString(2).Trim();
			else
				qit.Title = "";
			if(!idr.IsDBNull(3))
				qit.Length = idr.GetInt32(3);
			if(!idr.IsDBNull(4))
				qit.Format = idr.GetString(4).Trim();
			qit.IsSumAble = idr.GetBoolean(5);
		}
		
		/// <summary>
		/// 装载详细信息。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		
		public static void LoadDetail(QueryInstance qi,Context context)
		{
			// The ext table definition is loaded only when the instance names one. Its fields are
			// matched to "ext." items further down.
			ExtTable extTable = null;
			if(qi.ExtTable!=null&&qi.ExtTable!="")
				extTable = new ExtTable(qi.ExtTable,context);
			// The placeholder selection is replaced by the parent query's ES. The parent query is
			// fetched by QueryID only if it is not already attached.
			EtypeSelection es = new EtypeSelection("*0");
			if(qi.Query==null)
				qi.Query = QueryDataAccess.SearchById(qi.QueryID,context);

			es = qi.Query.ES;

			// Items come back sorted by item_inorder, which InsertItems writes as the list
			// position. Reloading therefore keeps the saved order and the indices used for
			// EnumFieldIndex.
			context.ExecuteReader("select item_inorder,item_expression,item_title,item_len,item_format,issumable from queryitem where queryinstance_id="+context.db.DBString(qi.ID.ToString())+" order by item_inorder");
			IDataReader idr = context.Reader;
			while(idr.Read())
			{
				QueryItem item = new QueryItem();
				LoadItemFromReader(item,idr);
				// DataField classifies the expression. Only ordinary fields (neither ext nor
				// fixed) are looked up per employee type.
				DataField df = new DataField(item.Expression.Exp,"");
				if(!df.IsExt && !df.IsFix)//如果item既不是外延表达式也不是固定表达式
				{
					//创建一个独立的context，以便于查找字段时设置当前查询条件的日期范围时不会影响调用此方法的context
					Context subContext = context.Clone();
					
					bool all_sentence_equals = true;
					Salary.DataConfig.Field.Field uf = null;

					// The per-type map is built only when the query covers more than one employee
					// type. It is keyed by the type ID and holds that type's field.
					ListDictionary LDenum = null;
					if(es.AllEtypes.Count>1)
						LDenum = new ListDictionary();

					for(int i=0;i<es.AllEtypes.Count;i++)//遍历查询所关联的所有的人员类型
					{
						// Each lookup uses the cloned context's time scope. uf keeps the first
						// type's field, and its EnumID and EnumField are what the item gets.
						Salary.DataConfig.Field.Field temp_uf = FieldDictionary.GetField(df,es.AllEtypes[i],new TimeScope(subContext),subContext);
						if(temp_uf==null)// not a field of fldConfig (an aggregate, say): nothing to decode
						{
							// If any type has no such field, the per-type map is dropped and the
							// loop stops. uf may still hold the field found for an earlier type.
							LDenum = null;
							break;
						}
						if(LDenum!=null)
							LDenum.Add(es.AllEtypes[i].ID,new ItemEnumBag(temp_uf));

						if(all_sentence_equals)//如果all_sentence_equals没有被修改为false
						{
							if(i==0)//如果是第一次
								uf = temp_uf;//复制这个字段到uf
							else
							{
								// For example, if two types both return EnumID 5 with the same
								// EnumField, all_sentence_equals stays true. A second type with
								// EnumID 7 sets it to false.
								if(uf.EnumID!=temp_uf.EnumID || uf.EnumField!=temp_uf.EnumField)//以后每次获得字段都看看是否与第一次得到的相同，不相同则修改all_sentence_equals的值。
									all_sentence_equals = false;
							}
						}
					}


					// uf stays null when there are no types or the first lookup failed, so the
					// item keeps its default enum settings.
					if(uf!=null)
					{
						item.EnumID = uf.EnumID;
						item.EnumField = uf.EnumField;
					}
					item.EtypeReplatedFields = LDenum;
					// An EnumID above zero names a stored enum. The value -1 selects the
					// department enum, built for the cloned context's time scope. The Enum == null
					// guard keeps an enum that is already set.
					if(item.EnumID>0 && item.Enum==null)
						item.Enum = Salary.Common.Enum.EnumDataAccess.GetEnumByID(item.EnumID,subContext);
					if(item.EnumID==-1 && item.Enum==null)				//部门枚举
						item.Enum = new Salary.DataAccess.DepartmentEnum(new TimeScope(subContext),subContext);
				}



				// An ext item matches the field whose name, prefixed with "ext.", equals its
				// expression; for example, field Grade matches "ext.Grade". The enum checks sit
				// inside the loop, but the Enum == null guard creates the enum only once.
				if(df.IsExt && extTable!=null)//如果是外延附加参数
				{
					Context EnumSubContext = context.Clone();
					for(int i=0;i<extTable.Fields.Count;i++)
					{
						if(String.Compare("ext."+extTable.Fields[i].Name,item.Expression.Exp)==0)
						{
							item.EnumID = extTable.Fields[i].EnumID;
							item.EnumField = extTable.Fields[i].EnumField;
						}
						if(item.EnumID>0 && item.Enum==null)
							item.Enum = Salary.Common.Enum.EnumDataAccess.GetEnumByID(item.EnumID,EnumSubContext);
						if(item.EnumID==-1 && item.Enum==null)				//部门枚举
							item.Enum = new Salary.DataAccess.DepartmentEnum(new TimeScope(EnumSubContext),EnumSubContext);
					}
				}





				qi.Items.AddItem(item);
			}
			idr.Close();

			// This runs after all items are loaded because the referenced item may come later in
			// the list. EnumFieldIndex takes the first item whose expression equals EnumField and
			// is left unchanged when none matches.
			for(int i=0;i<qi.Items.Count;i++)	//设置枚举映射值的关系
			{
				if(qi.Items[i].EnumField!="")//如果枚举映射字段不为空，表示依附于某个基础值
				{
					//搜索关联的字段
					for(int ii=0;ii<qi.Items.Count;ii++)
					{
						if(qi.Items[ii].Expression.Exp == qi.Items[i].EnumField)//如果发现映射枚举值项目
						{
							qi.Items[i].EnumFieldIndex = ii;
							break;
						}
					}
				}
			}
		}



		#endregion

		#region 取得集合业务

		/// <summary>
		/// 按照编号查找QueryInstance对象.
		/// </summary>
		/// <param name="id">编号</param>
		/// <param name="context">数据库上下文</param>
		/// <returns>QueryInstance对象</returns>
		public static QueryInstance SearchByID(Guid id,Context context)
		{
			// Returns null when no row matches. The reader is closed on both paths. Call
			// LoadDetail to fill the items.
			context.ExecuteReader("select * from queryinstance where queryinstance_id="+context.db.DBString(id.ToString()));
			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				QueryInstance qi = new QueryInstance();
				LoadMainFromReader(qi,idr,context);
				idr.Close();
				return qi;
			}
			else
			{
				idr.Close();
				return null;
			}
		}

		/// <summary>
		/// 搜寻一个query第一个instance（按作废日期、生效日期倒序）。
		/// </summary>
		/// <param name="query">query对象。指定第一个搜寻条件</param>
		/// <param name="context">上下文。指定第二个搜寻条件</param>
		/// <returns>搜寻结果</returns>
		public static QueryInstance SearchFirstByQuery(Query query,Context context)
		{
			if(query==null) return null;
			// The ordering returns the instance with the latest disable date, with ties broken by
			// the latest begin date and then the latest implement date.
			context.ExecuteReader("select * from queryinstance where query_id="+context.db.DBString(query.ID.ToString())
				+" order by disable_date desc,bgn_date desc,implement_date desc");
			IDataReader idr = context.Reader;
			if(idr.Read())
			{
				QueryInstance qi = new QueryInstance();
				LoadMainFromReader(qi,idr,context);
				idr.Close();
				return qi;
			}
			else
			{
				idr.Close();
				return null;
			}
		}


		/// <summary>
		/// 根据绝对查询条件搜寻一个query集合。
		/// </summary>
		/// <param name="query">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		/// <returns>搜寻结果</returns>
		public static QueryInstanceList SearchByQuery(Query query,Context context)
		{
			// A null query yields null rather than an empty list.
			if(query==null) return null;
			return SearchByQuery(query.ID,context);
		}

		/// <summary>
		/// 根据绝对查询条件搜寻一个query集合。
		/// </summary>
		/// <param name="queryId">query的id</param>
		/// <param name="context">数据库连接上下文</param>
		/// <returns>搜寻结果</returns>		
		public static QueryInstanceList SearchByQuery(Guid queryId,Context context)
		{
			// An empty id yields null, while an id with no rows yields an empty list. Each
			// instance is loaded without items.
			if(queryId==Guid.Empty) return null;
			context.ExecuteReader("select * from queryinstance where query_id="+context.db.DBString(queryId.ToString())
				+" order by disable_date desc,bgn_date desc,implement_date desc");
			IDataReader idr = context.Reader;
			QueryInstanceList qil = new QueryInstanceList();
			while(idr.Read())
			{
				QueryInstance qi = new QueryInstance();
				LoadMainFromReader(qi,idr,context);
				qil.Add(qi);
			}
			idr.Close();
			return qil;
		}
		#endregion

		#region 写入业务

		/// <summary>
		/// 更新（写入时先删除原有项）查询显示项。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		
		private static void InsertItems(QueryInstance qi, Context context)
		{
			// Existing items are deleted and then reinserted with item_inorder set to 0..n-1. With
			// zero items, nothing is deleted.
			if(qi.Items.Count>0)
			{
				context.ExecuteNonQuery("delete from queryitem where queryinstance_id="+context.db.DBString(qi.ID.ToString()));
				for(int i=0;i<qi.Items.Count;i++)
				{
					context.ExecuteNonQuery(string.Format("insert into queryitem(queryinstance_id,item_inorder,item_expression,item_title,item_len,item_format,issumable) values({0},{1},{2},{3},{4},{5},{6})",
						context.db.DBString(qi.ID.ToString()),context.db.DBString(i),context.db.DBString(qi.Items[i].Expression.Exp),context.db.DBString(qi.Items[i].Title),context.db.DBString(qi.Items[i].Length),context.db.DBString(qi.Items[i].Format),context.db.DBString(qi.Items[i].IsSumAble)));
				}
			}
		}

		/// <summary>
		/// 插入query instance对象。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		/// <returns>是否更新成功</returns>
		public static bool Insert(QueryInstance qi, Context context)
		{
			// An instance without items is rejected. Each call assigns a new ID and overwrites
			// qi.ID.
			if(qi.Items.Count==0) return false;

			qi.ID = Guid.NewGuid();


			// Group is stored as its raw expression text, while where and having go through
			// ToSql(context). A null Order is normalized to "" on qi itself.
			String group = qi.Group.Exp;
			
			if(qi.Order==null)
				qi.Order = "";
			String order = qi.Order;

			context.ExecuteNonQuery(string.Format("insert into queryinstance(query_id,queryinstance_id,query_where,query_where_name,query_group,query_having,query_order,query_owner,ext_table,bgn_date,end_date,implement_date,disable_date) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})",
				context.db.DBString(qi.QueryID.ToString()),
				context.db.DBString(qi.ID.ToString()),
				context.db.DBString(qi.Where.ToSql(context)),
				context.db.DBString(qi.WhereName),
				context.db.DBString(group),
				context.db.DBString(qi.Having.ToSql(context)),
				context.db.DBString(order),
				context.db.DBString(qi.Owner),
				context.db.DBString(ExtTableString(qi)),
				context.db.DBString(qi.Bgn_Date),
				context.db.DBString(qi.End_Date),
				context.db.DBString(qi.Implement_Date),
				context.db.DBString(qi.Disable_Date)
				));

			InsertItems(qi,context);
			return true;
		}

		/// <summary>
		/// Builds the packed form that LoadMainFromReader splits, or "" when there is no ext table.
		/// For example, T1, D, 20 and x&gt;1 give "T1$ext$D$ext$20$ext$x&gt;1".
		/// </summary>
		private static string ExtTableString(QueryInstance qi)
		{
			String extTableString = "";
			if(qi.ExtTable!=null&&qi.ExtTable!="")
			{
				extTableString+=qi.ExtTable;
				extTableString+="$ext$"+qi.ExtTableDirector;
				extTableString+="$ext$"+qi.ExtTableRowCount.ToString();
				extTableString+="$ext$"+qi.ExtTableCondition.Exp;
			}
			return extTableString;
		}

		/// <summary>
		/// 更新query instance对象。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		/// <returns>是否更新成功</returns>
		public static bool Update(QueryInstance qi, Context context)
		{
			// Requires an existing ID. The owner column is not in the SET list and keeps its
			// stored value. Items are then fully rewritten by InsertItems.
			if(qi.ID==Guid.Empty) return false;

			String group = qi.Group.Exp;
			
			if(qi.Order==null)
				qi.Order = "";
			String order = qi.Order;

			context.ExecuteNonQuery(string.Format("update queryinstance set query_id={0},query_where={1},query_where_name={2},query_group={3},query_having={4},query_order={5},ext_table={6},bgn_date={7},end_date={8},implement_date={9},disable_date={10} where queryinstance_id={11}",
				context.db.DBString(qi.QueryID.ToString()),
				context.db.DBString(qi.Where.ToSql(context)),
				context.db.DBString(qi.WhereName),
				context.db.DBString(group),
				context.db.DBString(qi.Having.ToSql(context)),
				context.db.DBString(order),
				context.db.DBString(ExtTableString(qi)),
				context.db.DBString(qi.Bgn_Date),
				context.db.DBString(qi.End_Date),
				context.db.DBString(qi.Implement_Date),
				context.db.DBString(qi.Disable_Date),
				context.db.DBString(qi.ID.ToString())
				));

			InsertItems(qi,context);
			return true;
		}


		/// <summary>
		/// 删除query instance对象。
		/// </summary>
		/// <param name="qi">query对象</param>
		/// <param name="context">数据库连接上下文</param>
		/// <returns>是否删除成功</returns>
		public static bool Delete(QueryInstance qi, Context context)
		{
			if(qi.ID==Guid.Empty) return false;
			// Only the owner, matched by the logon's login name, can delete. Items are removed
			// before the instance row so that no items refer to a deleted instance.
			if(qi.Owner!=context.Logon.LoginName)
				return false;

			context.ExecuteNonQuery("delete from queryitem where queryinstance_id="+context.db.DBString(qi.ID.ToString()));
			context.ExecuteNonQuery("delete from queryinstance where queryinstance_id="+context.db.DBString(qi.ID.ToString()));
			return true;
		}
		#endregion
	}
}
