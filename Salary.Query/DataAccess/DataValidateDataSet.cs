/*
 * Builds a typed DataSet with three tables: Validator, Counter and ExtTable. Counter and ExtTable
 * rows hang under a Validator row through relations from Validator.ID to a hidden ValidatorID
 * column, so they are written inside the validator's element. A row is built with New...Row,
 * filled through the typed setters, linked by assigning its ValidatorRow, and stored with
 * Add...Row. The getters cast directly, so callers check the matching Is...Null method first
 * wherever a column may be absent.
 */
using System;
using System.Data;

namespace Salary.Query.DataAccess
{
	/// <summary>
	/// 数据验证方案的数据集 (数据验证\方案名.xml).
	/// Validator 是验证项, Counter 和 ExtTable 是验证项的子行.
	/// </summary>
	public class DataValidateDataSet : XmlDefineDataSet
	{
		/// <summary>
		/// The tables are created once in the constructor and exposed through read-only properties,
		/// so the same instances live for the life of the set.
		/// </summary>
		private ValidatorDataTable tableValidator;
		private CounterDataTable tableCounter;
		private ExtTableDataTable tableExtTable;
		private DataRelation relationCounter;
		private DataRelation relationExtTable;

		public DataValidateDataSet()
		{
			this.DataSetName = "DataValidateDataSet";
			tableValidator = new ValidatorDataTable();
			tableCounter = new CounterDataTable();
			tableExtTable = new ExtTableDataTable();
			this.Tables.Add(tableValidator);
			this.Tables.Add(tableCounter);
			this.Tables.Add(tableExtTable);
			// 子行写在验证项的元素之内, 以验证项的 ID 关联 (子行的 ValidatorID 不写出, 读入时由嵌套得到).
			relationCounter = new DataRelation("Validator_Counter", tableValidator.Columns["ID"], tableCounter.Columns["ValidatorID"]);
			relationCounter.Nested = true;
			this.Relations.Add(relationCounter);
			// This relation shares Validator.ID with the counter relation and adds its own foreign
			// key on ExtTable.ValidatorID.
			relationExtTable = new DataRelation("Validator_ExtTable", tableValidator.Columns["ID"], tableExtTable.Columns["ValidatorID"]);
			relationExtTable.Nested = true;
			this.Relations.Add(relationExtTable);
		}

		public ValidatorDataTable Validator
		{
			get { return tableValidator; }
		}

		public CounterDataTable Counter
		{
			get { return tableCounter; }
		}

		public ExtTableDataTable ExtTable
		{
			get { return tableExtTable; }
		}

		#region 表
		public class ValidatorDataTable : TypedTable
		{
			internal ValidatorDataTable() : base("Validator", typeof(ValidatorRow))
			{
				// ID is a plain string with no auto-increment, so the caller must supply a value
				// that is unique among validators.
				Columns.Add("ID", typeof(string));
				Columns.Add("Message", typeof(string));
				Columns.Add("MessageDetail", typeof(string));
				Columns.Add("etype", typeof(string));
				Columns.Add("condition", typeof(string));
				Columns.Add("where", typeof(string));
				// The count limits are stored as strings; no numeric conversion happens in this
				// set.
				Columns.Add("maxcnt", typeof(string));
				Columns.Add("mincnt", typeof(string));
				Columns.Add("cntCondition", typeof(string));
				Columns.Add("Target", typeof(string));
			}

			/// <summary>
			/// The new row is detached and belongs to no table's Rows until AddValidatorRow is
			/// called; its type is ValidatorRow because of TypedTable.
			/// </summary>
			public ValidatorRow NewValidatorRow()
			{
				return (ValidatorRow)NewRow();
			}

			public void AddValidatorRow(ValidatorRow row)
			{
				// The unique constraint on ID is checked here.
				Rows.Add(row);
			}
		}

		public class CounterDataTable : TypedTable
		{
			internal CounterDataTable() : base("Counter", typeof(CounterRow))
			{
				Columns.Add("Expression", typeof(string));
				Columns.Add("Main", typeof(string));
				// A Hidden mapping keeps this column out of the element's visible attributes.
				Columns.Add("ValidatorID", typeof(string)).ColumnMapping = MappingType.Hidden;
			}

			public CounterRow NewCounterRow()
			{
				return (CounterRow)NewRow();
			}

			public void AddCounterRow(CounterRow row)
			{
				// The foreign key is checked here when ValidatorID is set; a null ValidatorID
				// passes.
				Rows.Add(row);
			}
		}

		public class ExtTableDataTable : TypedTable
		{
			internal ExtTableDataTable() : base("ExtTable", typeof(ExtTableRow))
			{
				Columns.Add("Name", typeof(string));
				Columns.Add("type", typeof(string));
				Columns.Add("where", typeof(string));
				Columns.Add("having", typeof(string));
				Columns.Add("ValidatorID", typeof(string)).ColumnMapping = MappingType.Hidden;
			}

			public ExtTableRow NewExtTableRow()
			{
				return (ExtTableRow)NewRow();
			}

			public void AddExtTableRow(ExtTableRow row)
			{
				Rows.Add(row);
			}
		}
		#endregion

		#region 行
		public class ValidatorRow : DataRow
		{
			public ValidatorRow(DataRowBuilder rb) : base(rb)
			{
			}

			/// <summary>
			/// Every table of this set is added in the constructor, so Table.DataSet is this set
			/// for any row created from it.
			/// </summary>
			private DataValidateDataSet Set
			{
				get { return (DataValidateDataSet)Table.DataSet; }
			}

			public string ID
			{
				// ID can only be written. When a validator's ID changes, the foreign key's default
				// cascade rule updates the ValidatorID of its children.
				set { this["ID"] = value; }
			}
			public string Message
			{
				get { return (string)this["Message"]; }
				set { this["Message"] = value; }
			}
			public string etype
			{
				// etype has no matching Is...Null method, so reading it on a row without the
				// column value throws.
				get { return (string)this["etype"]; }
				set { this["etype"] = value; }
			}
			public string MessageDetail
			{
				get { return (string)this["MessageDetail"]; }
				set { this["MessageDetail"] = value; }
			}
			public string condition
			{
				get { return (string)this["condition"]; }
				set { this["condition"] = value; }
			}
			public string where
			{
				get { return (string)this["where"]; }
				set { this["where"] = value; }
			}
			public string maxcnt
			{
				get { return (string)this["maxcnt"]; }
				set { this["maxcnt"] = value; }
			}
			public string mincnt
			{
				get { return (string)this["mincnt"]; }
				set { this["mincnt"] = value; }
			}
			public string cntCondition
			{
				get { return (string)this["cntCondition"]; }
				set { this["cntCondition"] = value; }
			}
			public string Target
			{
				get { return (string)this["Target"]; }
				set { this["Target"] = value; }
			}

			/// <summary>
			/// These checks let callers skip the throwing getters for optional attributes.
			/// </summary>
			public bool IsMessageNull() { return IsNull("Message"); }
			public bool IsMessageDetailNull() { return IsNull("MessageDetail"); }
			public bool IsconditionNull() { return IsNull("condition"); }
			public bool IswhereNull() { return IsNull("where"); }
			public bool IsmaxcntNull() { return IsNull("maxcnt"); }
			public bool IsmincntNull() { return IsNull("mincnt"); }
			public bool IscntConditionNull() { return IsNull("cntCondition"); }
			public bool IsTargetNull() { return IsNull("Target"); }

			/// <summary>
			/// Returns the counters whose ValidatorID equals this row's ID, or an empty array when
			/// there are none.
			/// </summary>
			public CounterRow[] GetCounterRows()
			{
				return (CounterRow[])GetChildRows(Set.relationCounter);
			}

			public ExtTableRow[] GetExtTableRows()
			{
				return (ExtTableRow[])GetChildRows(Set.relationExtTable);
			}
		}

		public class CounterRow : DataRow
		{
			public CounterRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Expression
			{
				get { return (string)this["Expression"]; }
				set { this["Expression"] = value; }
			}
			public string Main
			{
				get { return (string)this["Main"]; }
				set { this["Main"] = value; }
			}
			public bool IsExpressionNull() { return IsNull("Expression"); }
			public bool IsMainNull() { return IsNull("Main"); }

			public ValidatorRow ValidatorRow
			{
				// Write-only: SetParentRow copies the parent's ID into the hidden ValidatorID. The
				// parent must be in this same set.
				set { SetParentRow(value, ((DataValidateDataSet)Table.DataSet).relationCounter); }
			}
		}

		public class ExtTableRow : DataRow
		{
			public ExtTableRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Name
			{
				get { return (string)this["Name"]; }
				set { this["Name"] = value; }
			}
			public string type
			{
				// type, where and having can only be written; they can be read only through the
				// DataRow indexer.
				set { this["type"] = value; }
			}
			public string where
			{
				set { this["where"] = value; }
			}
			public string having
			{
				set { this["having"] = value; }
			}
			/// <summary>
			/// ValidateExtTable uses this check to turn a missing Name into an empty string.
			/// </summary>
			public bool IsNameNull() { return IsNull("Name"); }

			public ValidatorRow ValidatorRow
			{
				// Works like CounterRow.ValidatorRow, but uses the ExtTable relation.
				set { SetParentRow(value, ((DataValidateDataSet)Table.DataSet).relationExtTable); }
			}
		}
		#endregion
	}
}
