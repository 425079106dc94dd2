/*
 * Builds a typed DataSet for data-comparison definitions. It has four tables: Compare is the root,
 * CompareInstance and CompareEtype are nested under it, and Project is nested under
 * CompareInstance. Each parent and child are linked by hidden integer columns that Nest creates.
 * The row classes read columns by name and reach their children through the relation fields stored
 * on the set. The nested row types can read those fields because they are private members of the
 * enclosing class.
 */
using System;
using System.Data;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 数据比较定义的 XML 数据集, XmlCompareDataAccess 读取它:
	/// CompareXmlDefine/Compare(Name, TargetID, Expression, CompareDel, CompareDiff, CompareNew)
	/// 之下有 CompareEtype(EtypeID, Style) 和 CompareInstance, CompareInstance 之下有 Project(Expression, Title).
	/// </summary>
	public class CompareXmlDefine : XmlDefineDataSet
	{
		/// <summary>
		/// Only the root table is kept as a field; the other tables are reached through the
		/// relations.
		/// </summary>
		private CompareDataTable tableCompare;
		private DataRelation relationInstance;
		private DataRelation relationEtype;
		private DataRelation relationProject;

		public CompareXmlDefine()
		{
			this.DataSetName = "CompareXmlDefine";
			tableCompare = new CompareDataTable();
			// A TypedTable makes NewRow create the given row class, which is what lets the
			// child-row arrays below be cast to the typed arrays.
			DataTable instance = new TypedTable("CompareInstance", typeof(CompareInstanceRow));
			DataTable etype = new TypedTable("CompareEtype", typeof(CompareEtypeRow));
			DataTable project = new TypedTable("Project", typeof(ProjectRow));
			etype.Columns.Add("EtypeID", typeof(int));
			etype.Columns.Add("Style", typeof(string));
			project.Columns.Add("Expression", typeof(string));
			project.Columns.Add("Title", typeof(string));
			// All tables must belong to this set before Nest adds relations between them,
			// otherwise adding the relation fails.
			this.Tables.Add(tableCompare);
			this.Tables.Add(instance);
			this.Tables.Add(etype);
			this.Tables.Add(project);
			// 嵌套的元素以隐藏的编号列关联, 与推断出的 XML 架构相同.
			relationInstance = Nest(tableCompare, instance, "Compare_Id");
			// This reuses the Compare_Id column added by the previous call, so both child tables
			// point at the same parent key.
			relationEtype = Nest(tableCompare, etype, "Compare_Id");
			relationProject = Nest(instance, project, "CompareInstance_Id");
		}

		public CompareDataTable Compare
		{
			get { return tableCompare; }
		}

		public class CompareDataTable : TypedTable
		{
			internal CompareDataTable() : base("Compare", typeof(CompareRow))
			{
				Columns.Add("Name", typeof(string));
				Columns.Add("TargetID", typeof(int));
				Columns.Add("Expression", typeof(string));
				Columns.Add("CompareDel", typeof(int));
				Columns.Add("CompareDiff", typeof(int));
				Columns.Add("CompareNew", typeof(int));
			}

			/// <summary>
			/// The indexer casts a row by position, so an index outside 0..Rows.Count-1 throws.
			/// </summary>
			public CompareRow this[int index]
			{
				get { return (CompareRow)Rows[index]; }
			}
		}

		public class CompareRow : DataRow
		{
			public CompareRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Name
			{
				// The getters cast directly, so a missing value (DBNull) throws
				// InvalidCastException; only Style and Title use "as" and return null instead.
				get { return (string)this["Name"]; }
			}
			public int TargetID
			{
				get { return (int)this["TargetID"]; }
			}
			public string Expression
			{
				get { return (string)this["Expression"]; }
			}
			public int CompareDel
			{
				get { return (int)this["CompareDel"]; }
			}
			public int CompareDiff
			{
				get { return (int)this["CompareDiff"]; }
			}
			public int CompareNew
			{
				get { return (int)this["CompareNew"]; }
			}

			public CompareInstanceRow[] GetCompareInstanceRows()
			{
				// The cast works because the child table is a TypedTable, so the array comes back
				// as CompareInstanceRow[]; it is empty when there are no children.
				return (CompareInstanceRow[])GetChildRows(((CompareXmlDefine)Table.DataSet).relationInstance);
			}

			public CompareEtypeRow[] GetCompareEtypeRows()
			{
				return (CompareEtypeRow[])GetChildRows(((CompareXmlDefine)Table.DataSet).relationEtype);
			}
		}

		public class CompareInstanceRow : DataRow
		{
			public CompareInstanceRow(DataRowBuilder rb) : base(rb)
			{
			}

			public ProjectRow[] GetProjectRows()
			{
				return (ProjectRow[])GetChildRows(((CompareXmlDefine)Table.DataSet).relationProject);
			}
		}

		public class CompareEtypeRow : DataRow
		{
			public CompareEtypeRow(DataRowBuilder rb) : base(rb)
			{
			}

			public int EtypeID
			{
				get { return (int)this["EtypeID"]; }
			}
			public string Style
			{
				// Returns null when the Style attribute was absent.
				get { return this["Style"] as string; }
			}
		}

		public class ProjectRow : DataRow
		{
			public ProjectRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Expression
			{
				get { return (string)this["Expression"]; }
			}
			public string Title
			{
				// Returns null when Title is absent, while Expression above throws when absent.
				get { return this["Title"] as string; }
			}
		}
	}
}
