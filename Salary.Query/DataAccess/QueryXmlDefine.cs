/*
 * Builds a typed DataSet for query definitions, shaped like CompareXmlDefine. Query is the root,
 * QueryInstance and QueryEtype are nested under it, and QueryItem is nested under QueryInstance,
 * all linked by hidden integer keys that Nest creates. The row classes read each column by name
 * and reach their children through the stored relations. Several getters substitute defaults for
 * absent values, while the others cast directly and throw when a value is missing.
 */
using System;
using System.Data;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 查询定义的 XML 数据集, XmlQueryDataAccess 读取它:
	/// QueryXmlDefine/Query(QueryID, QueryName, TimeMode, QueryManager) 之下有 QueryEtype(EtypeID, Style)
	/// 和 QueryInstance(QueryInstanceID, Where, Having, Order, ExtTable, Group, ExtTableDirector, ExtTableRowCount,
	/// BgnDate, EndDate, ImplementDate, DisableDate), QueryInstance 之下有 QueryItem(Expression, Title, Length, Format).
	/// 未写出的 Where, Having, Order, ExtTable 为 "", ExtTableDirector 为 last, ExtTableRowCount 为 1.
	/// </summary>
	public class QueryXmlDefine : XmlDefineDataSet
	{
		private QueryDataTable tableQuery;
		private DataRelation relationInstance;
		private DataRelation relationEtype;
		private DataRelation relationItem;

		public QueryXmlDefine()
		{
			this.DataSetName = "QueryXmlDefine";
			tableQuery = new QueryDataTable();
			// Only the root table has its own class; the other three are plain TypedTables whose
			// columns are added right here.
			DataTable instance = new TypedTable("QueryInstance", typeof(QueryInstanceRow));
			DataTable etype = new TypedTable("QueryEtype", typeof(QueryEtypeRow));
			DataTable item = new TypedTable("QueryItem", typeof(QueryItemRow));
			instance.Columns.Add("QueryInstanceID", typeof(string));
			instance.Columns.Add("Where", typeof(string));
			instance.Columns.Add("Having", typeof(string));
			instance.Columns.Add("Order", typeof(string));
			instance.Columns.Add("ExtTable", typeof(string));
			instance.Columns.Add("Group", typeof(string));
			instance.Columns.Add("ExtTableDirector", typeof(string));
			// ExtTableRowCount is the only integer column; the four dates are kept as strings and
			// are not parsed in this set.
			instance.Columns.Add("ExtTableRowCount", typeof(int));
			instance.Columns.Add("BgnDate", typeof(string));
			instance.Columns.Add("EndDate", typeof(string));
			instance.Columns.Add("ImplementDate", typeof(string));
			instance.Columns.Add("DisableDate", typeof(string));
			etype.Columns.Add("EtypeID", typeof(int));
			etype.Columns.Add("Style", typeof(string));
			item.Columns.Add("Expression", typeof(string));
			item.Columns.Add("Title", typeof(string));
			item.Columns.Add("Length", typeof(string));
			item.Columns.Add("Format", typeof(string));
			// The tables must be in the set before Nest adds relations between them.
			this.Tables.Add(tableQuery);
			this.Tables.Add(instance);
			this.Tables.Add(etype);
			this.Tables.Add(item);
			// 嵌套的元素以隐藏的编号列关联, 与推断出的 XML 架构相同.
			relationInstance = Nest(tableQuery, instance, "Query_Id");
			relationEtype = Nest(tableQuery, etype, "Query_Id");
			relationItem = Nest(instance, item, "QueryInstance_Id");
		}

		public QueryDataTable Query
		{
			get { return tableQuery; }
		}

		public class QueryDataTable : TypedTable
		{
			internal QueryDataTable() : base("Query", typeof(QueryRow))
			{
				Columns.Add("QueryID", typeof(string));
				Columns.Add("QueryName", typeof(string));
				// TimeMode is kept as text here, with no conversion to an enumeration in this set.
				Columns.Add("TimeMode", typeof(string));
				Columns.Add("QueryManager", typeof(string));
			}

			/// <summary>
			/// Index runs from 0 to Rows.Count-1; any other value throws.
			/// </summary>
			public QueryRow this[int index]
			{
				get { return (QueryRow)Rows[index]; }
			}
		}

		public class QueryRow : DataRow
		{
			public QueryRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string QueryID
			{
				// QueryID and QueryName are required: DBNull makes the cast throw.
				get { return (string)this["QueryID"]; }
			}
			public string QueryName
			{
				get { return (string)this["QueryName"]; }
			}
			public string TimeMode
			{
				// Returns null when TimeMode is absent.
				get { return this["TimeMode"] as string; }
			}
			public string QueryManager
			{
				// Returns "" when QueryManager is absent.
				get { return IsNull("QueryManager") ? "" : (string)this["QueryManager"]; }
			}

			public QueryInstanceRow[] GetQueryInstanceRows()
			{
				return (QueryInstanceRow[])GetChildRows(((QueryXmlDefine)Table.DataSet).relationInstance);
			}

			public QueryEtypeRow[] GetQueryEtypeRows()
			{
				return (QueryEtypeRow[])GetChildRows(((QueryXmlDefine)Table.DataSet).relationEtype);
			}
		}

		public class QueryInstanceRow : DataRow
		{
			public QueryInstanceRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string QueryInstanceID
			{
				get { return (string)this["QueryInstanceID"]; }
			}
			public string Where
			{
				// Where, Having, Order and ExtTable read an absent value as "", so callers never
				// get null from them.
				get { return IsNull("Where") ? "" : (string)this["Where"]; }
			}
			public string Having
			{
				get { return IsNull("Having") ? "" : (string)this["Having"]; }
			}
			public string Order
			{
				get { return IsNull("Order") ? "" : (string)this["Order"]; }
			}
			public string ExtTable
			{
				get { return IsNull("ExtTable") ? "" : (string)this["ExtTable"]; }
			}
			public string Group
			{
				// Group has no default and throws on DBNull, so call IsGroupNull first.
				get { return (string)this["Group"]; }
			}
			public bool IsGroupNull()
			{
				return IsNull("Group");
			}
			public string ExtTableDirector
			{
				// An absent ExtTableDirector reads as "last".
				get { return IsNull("ExtTableDirector") ? "last" : (string)this["ExtTableDirector"]; }
			}
			public int ExtTableRowCount
			{
				// An absent ExtTableRowCount reads as 1; a present value is used as stored.
				get { return IsNull("ExtTableRowCount") ? 1 : (int)this["ExtTableRowCount"]; }
			}
			public string BgnDate
			{
				// The date getters cast directly, so a missing date throws instead of returning
				// null.
				get { return (string)this["BgnDate"]; }
			}
			public string EndDate
			{
				get { return (string)this["EndDate"]; }
			}
			public string ImplementDate
			{
				get { return (string)this["ImplementDate"]; }
			}
			public string DisableDate
			{
				get { return (string)this["DisableDate"]; }
			}

			/// <summary>
			/// Returns this instance's items through the QueryInstance_Id relation, or an empty
			/// array when there are none.
			/// </summary>
			public QueryItemRow[] GetQueryItemRows()
			{
				return (QueryItemRow[])GetChildRows(((QueryXmlDefine)Table.DataSet).relationItem);
			}
		}

		public class QueryEtypeRow : DataRow
		{
			public QueryEtypeRow(DataRowBuilder rb) : base(rb)
			{
			}

			public int EtypeID
			{
				get { return (int)this["EtypeID"]; }
			}
			public string Style
			{
				get { return this["Style"] as string; }
			}
		}

		public class QueryItemRow : DataRow
		{
			public QueryItemRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Expression
			{
				// Expression is required; Title, Length and Format return null when absent.
				get { return (string)this["Expression"]; }
			}
			public string Title
			{
				get { return this["Title"] as string; }
			}
			public string Length
			{
				get { return this["Length"] as string; }
			}
			public string Format
			{
				get { return this["Format"] as string; }
			}
		}
	}
}
