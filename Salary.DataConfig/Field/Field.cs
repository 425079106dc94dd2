using System;
using System.Data;

using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.DataConfig.Field
{
	/// <summary>
	/// 数据字典 (fldConfig) 中的字段定义: 描述和取值所用的枚举.
	/// </summary>
	[Serializable]
	public class Field : DataField
	{
		private int _EnumID;
		private string _EnumField = "";

		internal Field(string name, string desc, int enumId, string enumField)
			: base(name, desc)
		{
			_EnumID = enumId;
			_EnumField = enumField;
		}

		/// <summary>
		/// 枚举ID: 0 无枚举, -1 单位, -2 部门.
		/// </summary>
		public int EnumID
		{
			get { return _EnumID; }
		}

		/// <summary>
		/// 代理枚举所依的字段, 没有时为 "".
		/// </summary>
		public string EnumField
		{
			get { return _EnumField; }
		}

		/// <summary>
		/// 字段的枚举; 字典不读入它 (为 null), 由解码处按 EnumID 读入 (见 QueryResult.GetPublicTranslate).
		/// </summary>
		public Salary.Common.Enum.Enum Enum
		{
			get { return null; }
		}
	}

	/// <summary>
	/// 数据字典 fldConfig: 每个字段按人员类型 (etype, 0 为公共) 和版本日期定义.
	/// 本系统所用的列: fld_name, etype, fld_inuse, fld_desc, fld_table, enum_id, enum_field 与四个日期.
	/// </summary>
	public class FieldDictionary
	{
		/// <summary>
		/// 字段在人员类型 etype 下 (没有时取公共类型 0 的定义) 于时间范围内的定义; 字典中没有时为 null.
		/// </summary>
		public static Field GetField(DataField field, EtypeData etype, TimeScope time, Context context)
		{
			int etypeId = etype == null ? 0 : etype.ID;
			context.ExecuteReader("select fld_desc,enum_id,enum_field from fldConfig where fld_name=@0 and etype in (0,@1) and fld_inuse='y' and "
				+ time.TableVersionString("fldConfig", context) + " order by etype desc", field.FieldName, etypeId);
			IDataReader idr = context.Reader;
			if (!idr.Read())
			{
				idr.Close();
				return null;
			}
			string desc = idr.IsDBNull(0) ? "" : idr.GetString(0);
			int enumId = idr.IsDBNull(1) ? 0 : idr.GetInt32(1);
			string enumField = idr.IsDBNull(2) ? "" : idr.GetString(2);
			idr.Close();
			return new Field(field.FieldName, desc, enumId, enumField);
		}
	}

	/// <summary>
	/// 附加表 "Ext_名称": 每人多行 (emp_id, sort_index), 其字段在字典中以 fld_table = 表名 登记.
	/// </summary>
	public class ExtTable
	{
		private string _TableName;
		private UnSchemedFieldCollection _Fields = new UnSchemedFieldCollection();

		public ExtTable(string name, Context context)
		{
			_TableName = "Ext_" + name;
			context.ExecuteReader("select distinct fld_name,fld_desc,enum_id,enum_field from fldConfig where fld_table=@0 and fld_inuse='y' and "
				+ new TimeScope(context).TableVersionString("fldConfig", context) + " order by fld_name", _TableName);
			IDataReader idr = context.Reader;
			while (idr.Read())
				_Fields.Add(new ExtField(idr.GetString(0), idr.IsDBNull(1) ? "" : idr.GetString(1),
					idr.IsDBNull(2) ? 0 : idr.GetInt32(2), idr.IsDBNull(3) ? "" : idr.GetString(3)));
			idr.Close();
		}

		public string TableName
		{
			get { return _TableName; }
		}

		public UnSchemedFieldCollection Fields
		{
			get { return _Fields; }
		}

		[Serializable]
		private class ExtField : UnSchemedField
		{
			internal ExtField(string name, string desc, int enumId, string enumField)
				: base(name, new SupportedType(""), enumField, desc)
			{
				m_EnumID = enumId;
			}
		}
	}
}
