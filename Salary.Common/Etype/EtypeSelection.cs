/*
 * Represents a choice of person types as a list of items, each an ID plus a style. A selection can
 * be parsed from text such as "*0,3", read from or written to a per-owner table, and turned into a
 * SQL condition. AllEtypes expands the items into an EtypeCollection: the item with style "*" and
 * ID 0 stands for every type known to EtypeHelper, and any other item contributes only its own ID.
 * ToString writes the style followed by the ID for each item, so "*0, 3" parses and prints back as
 * "*0,3".
 */
using System;
using System.Collections;

namespace Salary.Common.Etype
{
	/// <summary>
	/// 有人员类型选择的对象; 选择保存在 TableName 表中, 以 KeyFieldName = KeyValue 区分.
	/// </summary>
	public interface IEtypeObject
	{
		object KeyValue { get; }
		string KeyFieldName { get; }
		string TableName { get; }
		EtypeSelection ES { get; set; }
	}

	/// <summary>
	/// 选择中的一项: 人员类型和方式 ("*" 为该类型及其所有子类; 公共类型 0 之下是全部类型).
	/// </summary>
	[Serializable]
	public class EtypeSelectItem
	{
		private EtypeData _Etype = new EtypeData();
		private string _Style = "";

		public EtypeSelectItem()
		{
		}

		public EtypeData Etype
		{
			get { return _Etype; }
			set { _Etype = value; }
		}

		public string Style
		{
			get { return _Style; }
			// Null becomes empty and surrounding spaces are dropped, so a padded style read from
			// the database still compares equal to "*" in AllEtypes.
			set { _Style = value == null ? "" : value.Trim(); }
		}
	}

	/// <summary>
	/// 人员类型选择, 文字形式为逗号分隔的项, 每项为方式加 ID, 如 "*0" (全部类型), "0", "1,3".
	/// 保存时每项一行: (键字段, etype_id, style).
	/// </summary>
	[Serializable]
	public class EtypeSelection
	{
		private ArrayList _Items = new ArrayList();

		public EtypeSelection(string selection)
		{
			Parse(selection);
		}

		public EtypeSelection(IEtypeObject owner, string selection)
		{
			Parse(selection);
		}

		/// <summary>
		/// 读入对象保存的选择, 并设为对象的 ES.
		/// </summary>
		public EtypeSelection(IEtypeObject owner, Salary.Common.Context.Context context)
		{
			// Rows come back ordered by etype_id, the first column; a NULL style leaves the item's
			// default empty style.
			context.ExecuteReader("select etype_id,style from " + owner.TableName + " where " + owner.KeyFieldName + "=@0 order by 1", owner.KeyValue);
			while (context.Reader.Read())
			{
				EtypeSelectItem item = new EtypeSelectItem();
				item.Etype = new EtypeData(context.Reader.GetInt32(0));
				if (!context.Reader.IsDBNull(1))
					item.Style = context.Reader.GetString(1);
				_Items.Add(item);
			}
			context.Reader.Close();
			// Construction also assigns the loaded selection to the owner's ES.
			owner.ES = this;
		}

		private void Parse(string selection)
		{
			if (selection == null)
				return;
			foreach (string part in selection.Split(','))
			{
				string s = part.Trim();
				if (s == "")
					continue;
				EtypeSelectItem item = new EtypeSelectItem();
				// A leading "*" becomes the style and is stripped before parsing, so "*12" gives
				// style "*" and ID 12. Other non-numeric text makes int.Parse throw, and empty
				// parts such as the middle of "1,,3" are skipped.
				if (s.StartsWith("*"))
				{
					item.Style = "*";
					s = s.Substring(1);
				}
				item.Etype = new EtypeData(int.Parse(s));
				_Items.Add(item);
			}
		}

		/// <summary>
		/// 选择所含的全部人员类型.
		/// </summary>
		public EtypeCollection AllEtypes
		{
			get
			{
				EtypeCollection ec = new EtypeCollection();
				foreach (EtypeSelectItem item in _Items)
				{
					// Only the star-on-zero combination expands; "*5" adds just 5, because no
					// subtype relation is looked up here.
					if (item.Style == "*" && item.Etype.ID == 0)
						ec.Add(EtypeHelper.All);
					else
						ec.Add(item.Etype);
				}
				return ec;
			}
		}

		public void Clear()
		{
			_Items.Clear();
		}

		public void AddEtype(EtypeSelectItem item)
		{
			_Items.Add(item);
		}

		/// <summary>
		/// SQL 条件: 人员类型在选择之内; 空选择不匹配任何行.
		/// </summary>
		public string ToConditionString()
		{
			EtypeCollection ec = AllEtypes;
			// An empty selection yields the always-false "1=2" rather than "etype_id in ()", which
			// is not valid SQL.
			if (ec.Count == 0)
				return "1=2";
			return Salary.Common.Field.DataField.EtypeID.FieldName + " in (" + ec.ToString() + ")";
		}

		/// <summary>
		/// 以对象的键保存选择 (先删后插).
		/// </summary>
		public void SaveToDB(IEtypeObject owner, Salary.Common.Context.Context context)
		{
			// Deletes every row under the owner's key, then inserts one row per item, so the
			// stored rows end up matching the current items.
			context.ExecuteNonQuery("delete from " + owner.TableName + " where " + owner.KeyFieldName + "=@0", owner.KeyValue);
			foreach (EtypeSelectItem item in _Items)
			{
				context.ExecuteNonQuery("insert into " + owner.TableName + " (" + owner.KeyFieldName + ",etype_id,style) values (@0,@1,@2)", owner.KeyValue, item.Etype.ID, item.Style);
			}
		}

		public override string ToString()
		{
			string[] parts = new string[_Items.Count];
			for (int i = 0; i < _Items.Count; i++)
				parts[i] = ((EtypeSelectItem)_Items[i]).Style + ((EtypeSelectItem)_Items[i]).Etype.ID;
			return string.Join(",", parts);
		}
	}
}
