/*
 * Provides the base for the hand-built definition DataSets. Nest links a parent table to a nested
 * child table through a hidden integer key, and TypedTable makes NewRow create a chosen DataRow
 * subclass.
 */
using System;
using System.Data;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 手写的定义 XML 数据集的共同部分: 嵌套元素的关联和指定行类型的表.
	/// </summary>
	public abstract class XmlDefineDataSet : DataSet
	{
		protected DataRelation Nest(DataTable parent, DataTable child, string key)
		{
			// Reusing a column that already exists lets several children of one parent share a
			// single key column.
			DataColumn pk = parent.Columns[key];
			if (pk == null)
			{
				pk = parent.Columns.Add(key, typeof(int));
				// AutoIncrement gives each parent row its own integer key without the caller
				// setting it.
				pk.AutoIncrement = true;
				pk.ColumnMapping = MappingType.Hidden;
			}
			// Adding the child's column throws if the child already has a column with this name,
			// so each child table can be nested only once under a given key.
			DataColumn fk = child.Columns.Add(key, typeof(int));
			fk.ColumnMapping = MappingType.Hidden;
			// The relation is named parent_child, for example Query_QueryItem would be the name if
			// QueryItem were nested directly under Query.
			DataRelation relation = new DataRelation(parent.TableName + "_" + child.TableName, pk, fk);
			relation.Nested = true;
			this.Relations.Add(relation);
			return relation;
		}

		public class TypedTable : DataTable
		{
			private Type rowType;

			internal TypedTable(string name, Type _rowType) : base(name)
			{
				rowType = _rowType;
			}

			protected override Type GetRowType()
			{
				return rowType;
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				// The row type must have a public constructor that takes a DataRowBuilder, or
				// CreateInstance throws here.
				return (DataRow)Activator.CreateInstance(rowType, new object[] { builder });
			}
		}
	}
}
