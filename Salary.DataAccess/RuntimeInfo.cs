/*
 * Turns request-style name/value parameters into the settings for one run: a time range,
 * department, section and employee filters, and a scope loaded by ID. Init does all the parsing,
 * both for the constructors and for FromString, which re-reads the key=value&... text that is kept
 * in _Parameters and returned by ToString. Clause combines the scope's own condition with the ID
 * filters into one WHERE condition. EC gives the person types the scope allows, or every type when
 * the scope is null.
 */
using System;
using System.Collections.Specialized;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;

using Fetch.Common;
using Salary.Common.Context;
using Salary.Common.Etype;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Purview;

namespace Salary.DataAccess
{
	/// <summary>
	/// 一次查询/报表运行的参数, 来自请求参数:
	/// fromdate, todate (yyyyMM), department (单位ID, 多个以逗号分隔), section (部门ID), employee (人员ID), scope (范围ID, 缺省为 1).
	/// </summary>
	[Serializable]
	public class RuntimeInfo
	{
		private TimeScope _Time;
		private Scope _Scope;
		private int _DeptID;
		private int[] _DeptIDs = new int[0];
		private int _SecID;
		private int _EmpID;
		//参数的原文, 用于 ToString
		private string _Parameters = "";

		public RuntimeInfo()
		{
		}

		/// <summary>
		/// 当前月份, 缺省范围.
		/// </summary>
		public RuntimeInfo(Context context)
			: this(new NameValueCollection(), context)
		{
		}

		public RuntimeInfo(NameValueCollection parameters, Context context)
		{
			Init(parameters, context);
		}

		private void Init(NameValueCollection nvc, Context context)
		{
			string[] keys = { "fromdate", "todate", "department", "section", "employee", "scope" };
			_Parameters = "";
			// Keeps the non-empty parameters in a fixed key order with trimmed values; for
			// example, scope=2 and department=5 become "department=5&scope=2".
			foreach (string key in keys)
				if (Get(nvc, key) != "")
					_Parameters += (_Parameters == "" ? "" : "&") + key + "=" + Get(nvc, key);

			string from = Get(nvc, "fromdate");
			string to = Get(nvc, "todate");
			// Without fromdate the range is the current month. Otherwise it runs from the parsed
			// fromdate to the last day of todate's month, or of fromdate's month when todate is
			// missing.
			if (from == "")
				_Time = new TimeScope(context);
			else
			{
				DateTime fromDate = DateFormat.Format(from, "yyyyMM");
				DateTime toDate = to == "" ? fromDate : DateFormat.Format(to, "yyyyMM");
				_Time = new TimeScope(fromDate, PowerTools.LastDayOfMonth(toDate), context);
			}

			string[] depts = Get(nvc, "department").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			// A single ID fills DeptID and leaves DeptIDs empty; zero or several IDs fill DeptIDs
			// instead. For example, "3,7" gives DeptIDs {3,7} with DeptID 0, and an absent value
			// gives an empty array. A non-numeric ID makes int.Parse throw.
			if (depts.Length == 1)
				_DeptID = int.Parse(depts[0]);
			else
			{
				_DeptIDs = new int[depts.Length];
				for (int i = 0; i < depts.Length; i++)
					_DeptIDs[i] = int.Parse(depts[i]);
			}
			if (Get(nvc, "section") != "")
				_SecID = int.Parse(Get(nvc, "section"));
			if (Get(nvc, "employee") != "")
				_EmpID = int.Parse(Get(nvc, "employee"));

			// A missing scope parameter means scope 1; EC and Clause both allow the lookup to
			// return null.
			int scopeId = Get(nvc, "scope") == "" ? 1 : int.Parse(Get(nvc, "scope"));
			_Scope = ScopeDataAccess.SearchByID(scopeId, context);
		}

		private static string Get(NameValueCollection nvc, string key)
		{
			string value = nvc.Get(key);
			return value == null ? "" : value.Trim();
		}

		public TimeScope Time
		{
			get { return _Time; }
			set { _Time = value; }
		}

		public Scope Scope
		{
			get { return _Scope; }
		}

		/// <summary>
		/// 范围允许的人员类型.
		/// </summary>
		public EtypeCollection EC
		{
			get
			{
				if (_Scope == null)
					return new EtypeSelection("*0").AllEtypes;
				return _Scope.ES.AllEtypes;
			}
		}

		/// <summary>
		/// 单个单位, 0 为未指定.
		/// </summary>
		public int DeptID
		{
			get { return _DeptID; }
		}

		/// <summary>
		/// 多个单位; 只在 DeptID 为 0 时使用.
		/// </summary>
		public int[] DeptIDs
		{
			get { return _DeptIDs; }
		}

		public int SecID
		{
			get { return _SecID; }
		}

		public int EmpID
		{
			get { return _EmpID; }
		}

		/// <summary>
		/// 运行的条件: 范围的条件, 单位, 部门和人员.
		/// </summary>
		public string Clause(Context context)
		{
			WhereBuilder wb = new WhereBuilder();
			if (_Scope != null)
				wb.AddAnd(_Scope.Clause(context));
			// DeptID takes precedence, and DeptIDs is used only when DeptID is 0; "department=0"
			// therefore adds no department condition at all.
			if (_DeptID != 0)
				wb.AddAnd(DataField.DeptID.FieldName + "=" + context.db.DBString(_DeptID));
			else if (_DeptIDs.Length > 0)
			{
				string[] ids = new string[_DeptIDs.Length];
				for (int i = 0; i < ids.Length; i++)
					ids[i] = context.db.DBString(_DeptIDs[i]);
				wb.AddAnd(DataField.DeptID.FieldName + " in (" + string.Join(",", ids) + ")");
			}
			if (_SecID != 0)
				wb.AddAnd("sec_id=" + context.db.DBString(_SecID));
			if (_EmpID != 0)
				wb.AddAnd("emp_id=" + context.db.DBString(_EmpID));
			return wb.ToString();
		}

		/// <summary>
		/// 读回 ToString 的文字 (请求参数的形式 key=value&amp;...).
		/// </summary>
		public void FromString(string value)
		{
			NameValueCollection nvc = new NameValueCollection();
			foreach (string pair in value.Split('&'))
			{
				int i = pair.IndexOf('=');
				// Pairs without "=" or with an empty key are skipped, and the value keeps any
				// further "=" characters. Values are not URL-decoded here.
				if (i > 0)
					nvc[pair.Substring(0, i)] = pair.Substring(i + 1);
			}
			// Opens its own system context for the scope lookup and closes it even if Init throws.
			Context context = new SystemContext(null);
			try
			{
				Init(nvc, context);
			}
			finally
			{
				context.Close();
			}
		}

		public override string ToString()
		{
			return _Parameters;
		}
	}
}
