/*
 * Turns executed query results into readable output. QueryResult pairs a DataTable with its
 * QueryItem column definitions, decodes coded cells into names through GetPublicTranslate, and
 * writes one Excel sheet per result with the jxl writer. QueryResultCollection groups results so
 * that each one gets its own sheet in a workbook that is opened, written and closed around the
 * work. QueryTextDataProvider loads query ids in Init, then GetData runs each query, appends all
 * rows into one Result table, formats dates and decimals, and adds decoded name columns through
 * the same GetPublicTranslate. Decoding caches lookup tables per instance, and Excel writing fills
 * in each item's Format and grows its Length, so both change shared QueryItem state.
 */
using System;
using System.Collections;
using System.Collections.Specialized; using NameValueCollection = System.Collections.Specialized.NameValueCollection;
using System.Data;
using System.Text;


using Fetch.Common;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Field;
using Salary.Common.Time;

using Salary.DataAccess;
using Salary.Common.Enum;
using Salary.Purview;

using Salary.Query.DataAccess;

namespace Salary.Query
{
	/// <summary>
	/// 查询结果处理程序。
	/// </summary>
	[Serializable]
    public class QueryResult
	{
		/// <summary>
		/// Column definitions; item i describes column i of dataMatrix, and GetPublicTranslate and
		/// AddToExcel use one index for both.
		/// </summary>
		private QueryItem[] items;
		private DataTable dataMatrix;
		/// <summary>
		/// Empty unless set; it is part of every cache key in dic and is the preferred sheet name.
		/// </summary>
		private string queryName = "";
        //解码用的缓冲区
        private ListDictionary dic = new ListDictionary();

		/// <summary>
		/// Copies query.Items element by element into a new array of the same count; a null
		/// QueryName leaves the name empty.
		/// </summary>
		public QueryResult(QueryInstance query,DataTable data)
		{
			if (query.QueryName != null)
				this.queryName = query.QueryName;
			this.items = new QueryItem[query.Items.Count];
			for (int i = 0; i < items.Length;i++)
				items[i] = query.Items[i];
			this.dataMatrix = data;
		}

		/// <summary>
		/// Keeps the given array itself, so later changes made through Items show in the caller's
		/// array.
		/// </summary>
		public QueryResult(string name,QueryItem[] _items,DataTable data)
		{
			this.queryName = name;
			this.items = _items;
			this.dataMatrix = data;
		}

		public string QueryName
		{
			get{return queryName;}
		}

		public QueryItem[] Items
		{
			get 
			{
				return this.items;
			}
			// Replacing the items does not clear the lookups cached in dic, which are keyed only
			// by query name.
			set{this.items=value;}
		}

		public DataTable DataMatrix
		{
			get 
			{
				return this.dataMatrix;
			}
		}

		/// <summary>
		/// Returns the display text for cell (row, col): an empty string when nothing decodes, a
		/// single space when a superior department or section column holds 0, otherwise the name
		/// found. The checks run in order, and a later enum decode overwrites an earlier name when
		/// it finds one. When rif has no Time, the enum branches for -1 and -2 give rif a new
		/// TimeScope, which changes the caller's object.
		/// </summary>
		public string GetPublicTranslate(int row,int col,RuntimeInfo rif,Context context)
		{
			string value = "";
			DeptFixDS dfs = null;
			SecDS sfs = null; //提高效率
			int deptCol = -1;//单位列的索引
			int etypeCol = -1;//人员类别列的索引
			//元素解码
			if (Items[col].Expression.Exp == DataField.SuperDepartment.FieldName)//主管单位列
			{
				string idText = DataMatrix.Rows[row][col].ToString().Trim();
				if (idText == "0")
					return " ";

				// The department lookup table is built once per query name and then reused for
				// every later row and column; when rif has no time it is built without a time
				// scope.
				dfs = dic["query:" + QueryName + "DFS"] as DeptFixDS;
				if (dfs == null)
				{
					if (rif != null && rif.Time != null)
						dfs = DeptFixDS.GenerateDeptFixDS(rif.Time,context);
					else
						dfs = DeptFixDS.GenerateDeptFixDS(context);//无时区的情况
					dic["query:" + QueryName+"DFS"] = dfs;
				}

				if (PowerTools.IsInteger(idText))
					value = dfs.GetNameByID(int.Parse(idText));
			}
			if (Items[col].Expression.Exp == DataField.SuperSection.FieldName)//部主管部门列
			{
				string idText = DataMatrix.Rows[row][col].ToString().Trim();
				if (idText == "0")
					return " ";

				//获得部门索引
				object objDeptIndex = dic["query:" + QueryName + "DCI"];
				// Cached index of the department-id column: -1 means not searched yet and -2 means
				// searched and absent, so a query without that column is scanned only once.
				if (objDeptIndex != null)
					deptCol = int.Parse(objDeptIndex.ToString());
				if (deptCol == -1)
				{
					// The loop does not break, so the last matching column wins.
					for (int index=0;index < Items.Length ; index++)
						if (Items[index].Expression.Exp == DataField.DeptID.FieldName)
							deptCol = index;

					if (deptCol == -1)
						deptCol = -2;//没有找到
					dic["query:" + QueryName + "DCI"] = deptCol;
				}

				if (deptCol >= 0)
				{
					// The cast needs the department column to hold int values. Section tables are
					// cached per department id, e.g. key suffix SFS7 for department 7, so rows
					// from different departments each get their own table.
					int deptid = (int)DataMatrix.Rows[row][deptCol];
					sfs = dic["query:" + QueryName+"SFS" + deptid] as SecDS;
					if (sfs == null)
					{
						if (rif != null && rif.Time != null)
							sfs = SecDS.GenerateSecDS(deptid,rif.Time,context);
						else
							sfs = SecDS.GenerateSecDS(deptid,context);
						dic["query:" + QueryName+"SFS" + deptid] = sfs;
					}
				}
				// With no department column, sfs stays null and the value stays empty.
				if (sfs != null && PowerTools.IsInteger(idText))
					value = sfs.GetNameByID(int.Parse(idText));
			}
			//EnumID
			if (Items[col].EnumID > 0 && Items[col].Enum == null)
				Items[col].Enum = EnumDataAccess.GetEnumByID(Items[col].EnumID,context);
			//EnumID = -1 查找单位
			if (Items[col].EnumID == -1 && Items[col].Enum == null && rif != null)
			{
				// EnumID -1 and -2 need a time scope; with none, a TimeScope built from context is
				// stored back into rif and is also used by later calls.
				if (rif.Time == null)
					rif.Time = new TimeScope(context);
				Items[col].Enum = new DepartmentEnum(rif.Time,context);
			}
			//EnumID = -2 查找部门
			if (Items[col].EnumID == -2 && Items[col].Enum == null && rif != null)
			{
				if (rif.Time == null)
					rif.Time = new TimeScope(context);
				Items[col].Enum = new SectionEnum(rif.Time,context);
			}

			// Columns whose enum depends on the employee type pick it per row from
			// EtypeReplatedFields, keyed by that row's etype_id value.
			if (Items[col].EtypeReplatedFields != null)
			{
				//查找列的索引
				if (etypeCol == -1)
				{
					// etypeCol is a local, so the etype_id column is searched again on every call.
					for (int index=0 ; index < Items.Length ; index ++)
						if (Items[index].Expression.Exp == "etype_id")
						{
							etypeCol = index;
							break;
						}
				}

				if (etypeCol >= 0)//此时etypeId为etype_id的值
				{
					//将此列与EtypeReplatedFields相关
					int etypeId = (int)DataMatrix.Rows[row][etypeCol];
					// The bag's enum is loaded once. On that first load the code also finds the
					// column named by bag.EnumField and keeps its index in the bag, or -1 when
					// there is none. On every row the item's Enum and EnumFieldIndex are replaced
					// from the bag for that row's type.
					ItemEnumBag bag = (ItemEnumBag)Items[col].EtypeReplatedFields[etypeId];
					if (bag.Enum == null)
					{
						bag.Enum = EnumDataAccess.GetEnumByID(bag.EnumID,context);
						Items[col].EnumID = bag.EnumID;
						Items[col].EnumField = bag.EnumField;
						Items[col].EnumFieldIndex = -1;
						if (bag.EnumField != "" && bag.EnumField != null)
						{
							for (int i =0;i < Items.Length;i++)
								if (Items[i].Expression.Exp == bag.EnumField)
								{
									Items[col].EnumFieldIndex = i;
									break;
								}
						}
						bag.EnumFieldIndex = Items[col].EnumFieldIndex;
					}
					else
						Items[col].EnumFieldIndex = bag.EnumFieldIndex;
					Items[col].Enum = bag.Enum;
				}
			}


			if (Items[col].Enum != null)
			{
				Salary.Common.Enum.Enum enu = null;
				// The raw cell text, trimmed, is the key passed to GetByKey.
				string key = DataMatrix.Rows[row][col].ToString().Trim();//取出关键字
				string decoded = "";

				//只用于以下代理类枚举他们必须保证关键字唯一
				if (Items[col].Enum is ProxyEnum)
				{
					// A proxy enum decodes only after SetProxyKey accepts the value from the
					// column at EnumFieldIndex. With no such column, or when SetProxyKey returns
					// false, enu stays null and nothing is decoded.
					if (Items[col].EnumFieldIndex >= 0 && DataMatrix.Rows[row][Items[col].EnumFieldIndex] != null)
					{
						string prokey = DataMatrix.Rows[row][Items[col].EnumFieldIndex].ToString();
						if (((ProxyEnum)Items[col].Enum).SetProxyKey(prokey,context))
							enu = Items[col].Enum;
					}
				}
				else
					enu = Items[col].Enum;

				if (enu != null)
					decoded = Items[col].Enum.GetByKey(key);
				// An empty or null decode keeps any name found earlier.
				if (decoded != "" && decoded != null)
					value = decoded;
			}
			return value;
		}

		/// <summary>
		/// Adds one sheet for this result: the title in row 0, headers in row 2 and data from row
		/// 3, with one sheet column for each item that has a title. Each cell first goes through
		/// GetPublicTranslate, so decoded names replace codes.
		/// </summary>
		public void AddToExcel(jxl.write.WritableWorkbook excel,RuntimeInfo info,Context context)
		{
			//查询名称为sheet名
			string sheetname = "";
			if (QueryName != "" && QueryName != null)
			{
				//查询名称为sheet名的名称存在
				int index = 0;
                // A name already used in the workbook is replaced by Sheet_ plus the current sheet
                // count plus 1, e.g. Sheet_21 when 2 sheets exist; an empty query name gets the
                // same form.
                for (; index < excel.SheetNames.Length; index++) 
				{
                    if (excel.SheetNames[index] == this.QueryName)
					{
						break;
					}
				}
                if (index < excel.SheetNames.Length)
                    sheetname = "Sheet_" + excel.SheetNames.Length.ToString() + "1";
				else
					sheetname = QueryName;
			}
			else
                sheetname = "Sheet_" + excel.SheetNames.Length.ToString() + "1";

			// The new sheet goes at the end, at the position equal to the current sheet count.
			jxl.write.WritableSheet sheet = excel.createSheet(sheetname,excel.SheetNames.Length);
			// j is the output column; it advances only for titled items, so untitled items leave
			// no gap.
			int j = -1;
            for (int i = 0; i < Items.Length; i++)
			{
                if (this.Items[i].Title == "" || this.Items[i].Title == null)
                {
                    continue;
                }
				j ++;
				//写表头
                jxl.write.WritableCellFormat headcellFormat = new jxl.write.WritableCellFormat();
                headcellFormat.setAlignment(jxl.format.Alignment.CENTRE);

                jxl.write.WritableCell headcell = new jxl.write.Label(j, 2, Items[i].Title, headcellFormat);
				sheet.addCell(headcell);
                //主要是列宽
                int strllen = PowerTools.RealLen(Items[i].Title, 2);
				if (strllen > Items[i].Length)
					Items[i].Length = strllen;
				//格式cellFormat
                jxl.write.WritableCellFormat cellFormat = null;
                //内容
                for (int k = 1;k <= DataMatrix.Rows.Count;k++)
				{
					// Data row k-1 of the table is written to sheet row k+2.
					object cellValue = DataMatrix.Rows[k-1][i];
					string publicTranslateString = GetPublicTranslate(k-1,i,info,context);
					// A non-empty translation that differs from the raw text replaces the value;
					// it is a string, so a decoded number is written as a label.
					if (publicTranslateString != cellValue.ToString() && publicTranslateString != null && publicTranslateString != "")
						cellValue = publicTranslateString;

					// Null, DBNull and blank text become a Blank cell, which does not build
					// cellFormat.
					if (cellValue == null || cellValue is DBNull || cellValue.ToString().Trim() == "")
					{
                        jxl.write.WritableCell cell = new jxl.write.Blank(j,k+2);
						sheet.addCell(cell);
						
					}
					else
					{
						// The literal text null is treated as having no format.
						if (Items[i].Format == "null" || Items[i].Format == null)
							Items[i].Format = "";
						if (cellValue is decimal || cellValue is double || cellValue is float || cellValue is short || cellValue is int || cellValue is long || cellValue is ushort || cellValue is uint || cellValue is ulong)
						{
							// cellFormat is built once per column, from the first non-blank
							// numeric, date or string value, and is reused for every later row of
							// that column. Values of other types, such as bool, add no cell.
							if (cellFormat == null)
							{
                                jxl.write.NumberFormat nf;

								// A custom format wins; otherwise integers use # and other numbers
								// use #,##0.00.
								if (Items[i].Format != string.Empty && Items[i].Format != null)
                                    nf = new jxl.write.NumberFormat(Items[i].Format);
								else
									if (cellValue is short || cellValue is int || cellValue is long || cellValue is ushort || cellValue is uint || cellValue is ulong)
                                    nf = new jxl.write.NumberFormat("#");
								else
                                    nf = new jxl.write.NumberFormat("#,##0.00");
				
                                cellFormat = new jxl.write.WritableCellFormat(nf);
                                cellFormat.setAlignment(jxl.format.Alignment.RIGHT);
							}
							// Fractional values widen the column to their text length plus 6, e.g.
							// 1234.5 gives 6 + 6 = 12 characters; integer types use their text
							// length alone.
							double number = 0;
							if (cellValue is double)
							{
								number = (double)cellValue;
								int strlen_double = number.ToString().Length + 6;//6为设置使数字堆上或置左的上下限
								if (strlen_double > Items[i].Length)
									Items[i].Length = strlen_double;
							}
							if (cellValue is float)
							{
								float objfloat = (float)cellValue;
								int strlen_float = objfloat.ToString().Length + 6;
								if (strlen_float > Items[i].Length)
									Items[i].Length = strlen_float;
								number = (double)objfloat;
							}
							if (cellValue is decimal)
							{
								decimal objdecimal = (decimal)cellValue;
								number = (double)objdecimal;
								int strlen_dec = objdecimal.ToString().Length + 6;
								if (strlen_dec > Items[i].Length)
									Items[i].Length = strlen_dec;
							}
							if (cellValue is short || cellValue is int || cellValue is long || cellValue is ushort || cellValue is uint || cellValue is ulong)
							{
								// Converted through decimal, so long, uint or ulong values outside
								// the int range are written whole.
								decimal objint = Convert.ToDecimal(cellValue);
								number = (double)objint;
								int strlen_int = objint.ToString().Length;
								if (strlen_int > Items[i].Length)
									Items[i].Length = strlen_int;
							}
							//加入表中
                            jxl.write.WritableCell cell = new jxl.write.Number(j,k+2,number,cellFormat);
							sheet.addCell(cell);
						}
						else if(cellValue is DateTime)
						{
							// The width stays 10 except on the row that builds the format, where
							// it becomes RealLen of the format plus 2.
							int strlen_date = 10;
							if (cellFormat == null)
							{
								string myFormat = Items[i].Format;
								if (Items[i].Format == "" || Items[i].Format == null)
									myFormat = "yyyy年M月d日";
                                jxl.write.DateFormat df = new jxl.write.DateFormat(myFormat);
                                cellFormat = new jxl.write.WritableCellFormat(df);
                                cellFormat.setAlignment(jxl.format.Alignment.LEFT);
                                strlen_date = PowerTools.RealLen(myFormat) + 2;
							}
							DateTime dateTimeCell = (DateTime)cellValue;
                            jxl.write.WritableCell cell = new jxl.write.DateTime(j,k+2,dateTimeCell,cellFormat);
							sheet.addCell(cell);
							if (strlen_date > Items[i].Length)
								Items[i].Length = strlen_date;
						}
						else if (cellValue is String)
						{
							if (cellFormat == null)
							{
								cellFormat = new jxl.write.WritableCellFormat();
								cellFormat.setAlignment(jxl.format.Alignment.LEFT);
							}
                            jxl.write.WritableCell cell = new jxl.write.Label(j,k+2,(string)cellValue,cellFormat);
							sheet.addCell(cell);
							int strlen_str = PowerTools.RealLen((string)cellValue,2);
							if (strlen_str > Items[i].Length)
								Items[i].Length = strlen_str;
						}
					}
				}
				//写宽度
                jxl.CellView view = new jxl.CellView();
				// CellView size is in 1/256 of a character width, so a Length of 12 gives 3072.
				view.Size = Items[i].Length * 256;
				sheet.setColumnView(j,view);
			}
			// The title is merged across the output columns only when there are at least three of
			// them (j >= 2).
			if (j>= 2)
				sheet.mergeCells(0,0,j,0);
            jxl.write.WritableCellFormat title_cellFormat = new jxl.write.WritableCellFormat();
            title_cellFormat.setAlignment(jxl.format.Alignment.CENTRE);
            jxl.write.Font fontObject = new jxl.write.Font(jxl.write.Font.TIMES, 18, jxl.write.Font.BOLD);
			title_cellFormat.setFont(fontObject);
            // The title is the sheet name without the Sheet_ prefix, e.g. Sheet_21 is shown as 21.
            jxl.write.Label title = new jxl.write.Label(0,0,sheetname.Replace("Sheet_",""),title_cellFormat);
			sheet.addCell(title);

			sheet.setRowView(0,480);
			// The centre footer shows the current page (&P) and the page count (&N).
			sheet.setFooter("","","第 &P 页，共 &N 页");
			//冻结头三行
			sheet.Settings.VerticalFreeze = 3;
			//不显示0值
			sheet.Settings.DisplayZeroValues = false;
		}
	}

	/// <summary>
	/// 对于结果的集合
	/// </summary>
	[Serializable]
    public class QueryResultCollection : CollectionBase, IQueryObject
	{
		public string Name = "";

		public QueryResultCollection()
		{
		}
		
		public QueryResult this[int i]
		{
            get
            {
                return (QueryResult)List[i];
            }
            set
            {
                List[i] = value;
            }
		}

		/// <summary>
		/// Adds the item only when the list does not already hold it and returns its new index;
		/// adding the same instance again returns -1 and leaves the list unchanged.
		/// </summary>
		public int AddItem(QueryResult item)
		{
			if(List.IndexOf(item) < 0 )
			{
				return List.Add(item);
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// The IQueryObject members are fixed: no runtime info, no missing permissions, and Execute
		/// returns this collection unchanged whatever context, from or count it gets.
		/// </summary>
		public RuntimeInfo _RuntimeInfo
		{
			get
			{
				return null;
			}
		}

		public QueryResultCollection Execute(Context _Context,int from,int count)
		{
			return this;
		}

		public string[] PurviewLack
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Each result adds its own sheet in list order; a repeated query name falls back to the
		/// Sheet_ form in QueryResult.AddToExcel.
		/// </summary>
		public void AddToExcel(jxl.write.WritableWorkbook excel,RuntimeInfo info,Context context)
		{	
			for (int i = 0;i < this.Count;i++)
				this[i].AddToExcel(excel,info,context);//变为相同查询结果在不同sheet。
		}

		public void AddTolExcel(System.IO.Stream stream,RuntimeInfo info,Context context)
		{
            // The workbook is written only after every sheet is added; it is closed even when
            // adding a sheet throws.
            jxl.write.WritableWorkbook workbook = jxl.Workbook.createWorkbook(stream);
			try
			{
				AddToExcel(workbook,info,context);//变为相同查询结果在不同sheet。
				workbook.write();
			}
			finally
			{
				workbook.close();
			}
		}

		/// <summary>
		/// Follows the same steps as the stream overload, with the workbook created on the given
		/// file.
		/// </summary>
		public void AddTolExcel(System.IO.FileInfo file,RuntimeInfo info,Context context)
		{
            jxl.write.WritableWorkbook workbook = jxl.Workbook.createWorkbook(file);
			try
			{
				AddToExcel(workbook,info,context);//变为相同查询结果在不同sheet。
				workbook.write();
			}
			finally
			{
				workbook.close();
			}
		}
	}

    /// <summary>
    /// Supplies report data from saved queries; Init must run first to set the context and load the
    /// queries, and only then can GetData build the DataSet.
    /// </summary>
    public class QueryTextDataProvider : ITextDataProvider
    {
        private Context _Context;
        private string runtimeParameters;

        private Query[] querys;

        public QueryTextDataProvider()
        {
        }

        public void Init(TextOutput text, Context context)
        {
            _Context = context;
            if (text.Parameters == "" || text.Parameters == null)
                throw new Exception("指定报表定义不正确");

            // Parameters are key=value pairs joined by &, e.g. queryid=<id1>,<id2>. Blank pairs,
            // pairs without exactly one = and pairs with an empty side are skipped. Keys match
            // without regard to case, and a later queryid replaces an earlier one.
            string[] pairs = text.Parameters.Split("&".ToCharArray());
            string[] queryids = null;
            for (int index = 0; index < pairs.Length; index++)
            {
                if (pairs[index].Trim() == "")
                    continue;
                string[] keyValue = pairs[index].Split("=".ToCharArray());
                if (keyValue.Length != 2)
                    continue;

                if (keyValue[0] == "" || keyValue[1] == "")
                    continue;

                switch (keyValue[0].ToLower())
                {
                    case "queryid":
                        queryids = keyValue[1].Split(',');
                        break;
                }
            }

            // Without a queryid pair there are no queries, and Init stops with an exception.
            if (queryids == null)
                throw new Exception("指定报表定义不正确");
            int len = queryids.Length;
            querys = new Query[len];
            for (int i = 0; i < len; i++)
            {
                // Each comma-separated id must parse as a Guid (the constructor throws on bad
                // text), must not be empty and must name an existing query; any failure stops Init
                // with an exception.
                Guid id = new Guid(queryids[i]);
                if (id == Guid.Empty)
                    throw new System.Exception("指定文本接口定义不正确,需要指定查询ID");

                querys[i] = QueryDataAccess.SearchById(id, context);
                if (querys[i] == null)
                    throw new System.Exception("指定文本接口定义不正确,需要指定正确的查询ID");
            }
        }

        /// <summary>
        /// 输出时间参数、单位、部门、人员等等。
        /// </summary>
        public void GetRuntimeParameters(NameValueCollection nvc)
        {
            // Builds the text stored in runtimeParameters: the logon name when it applies, then
            // the month range, then department, section and employee ids.
            RuntimeInfo info = new RuntimeInfo(nvc, _Context);
            TimeScope.TimeUnit unit = TimeScope.TimeUnit.Month;
            TimeScope[] scopes = info.Time.Split(unit);
            StringBuilder sb = new StringBuilder();
            // The logon's real name is included only when a scope with ID above 1 is set.
            if(info.Scope != null && info.Scope.ID > 1)
                sb.Append(' ').Append(_Context.Logon.RealName);
            sb.Append(' ');
            int fromyear = info.Time.FromDate.Year;
            int toyear = info.Time.ToDate.Year;
            int frommonth = info.Time.FromDate.Month;
            int tomonth = info.Time.ToDate.Month;
            sb.Append(fromyear);
            sb.Append("年");
            sb.Append(frommonth);
            sb.Append("月");
            // The end month is added only when it differs, and the end year only when the years
            // differ, e.g. months 1 to 3 of one year give Y年1月-3月, while November to the following
            // February gives Y年11月-Z年2月.
            if (toyear!= fromyear || frommonth!= tomonth)
            {
                sb.Append('-');
                if (toyear!= fromyear)
                {
                    sb.Append(toyear);
                    sb.Append("年");
                }
                sb.Append(tomonth);
                sb.Append("月");
            }
            // A single DeptID takes precedence over the DeptIDs list, which is joined with commas,
            // e.g. 3 and 5 give 单位3,5.
            if (info.DeptID != 0)
            {
                sb.Append(" 单位").Append(info.DeptID);
            }
            else if (info.DeptIDs.Length > 0)
            {
                string deptId = "";
                for (int i = 0; i < info.DeptIDs.Length; i++)
                {
                    if (i > 0)
                        deptId += ",";
                    deptId += info.DeptIDs[i];
                }
                sb.Append(" 单位").Append(deptId);
            }
            // The section is shown only together with a single department.
            if (info.DeptID != 0 && info.SecID != 0)
            {
                sb.Append(" 部门").Append(info.SecID);
            }
            if (info.EmpID != 0)
            {
                sb.Append(" 个人").Append(info.EmpID);
            }
            runtimeParameters = sb.ToString();
        }

        /// <summary>
        /// Returns a DataSet holding the application-variable table plus one Result table with
        /// every query's rows appended in order. It returns null as soon as any query yields no
        /// results, even when earlier queries did.
        /// </summary>
        public DataSet GetData(NameValueCollection nvc)
        {
            RuntimeInfo runtime = new RuntimeInfo(nvc, _Context);
            GetRuntimeParameters(nvc);
            QueryExecutor queryproc;
            QueryResultCollection queryResults;
            DataSet ds = new DataSet();

            DataTable result = null;
            // The runtime text goes into row 0 of the application table, so that table must have
            // at least one row.
            DataTable app = ReportProviderManager.ApplicationVariable(_Context);
            app.Columns.Add("运行时参数", Type.GetType("System.String"));
            app.Rows[0]["运行时参数"] = this.runtimeParameters;
            ds.Tables.Add(app);

            for (int index = 0; index < querys.Length; index++)
            {
                queryproc = new QueryExecutor(querys[index],_Context,runtime,TimeScope.TimeUnit.Month);
                queryResults = queryproc.Execute(_Context);
                if (queryResults.Count == 0)
                    return null;//无数据
                // The schema comes from the first result of the first query; later results and
                // queries are appended into it by position, so their columns must line up.
                if (index == 0)
                { 
                    result = queryResults[0].DataMatrix.Clone();
                    result.TableName = "Result";
                    // A date column shown as yyyyMMdd holds that text.
                    for (int col = 0; col < queryResults[0].Items.Length; col++)
                        if (result.Columns[col].DataType == Type.GetType("System.DateTime") & (queryResults[0].Items[col].Format == "yyyyMMdd"))
                            result.Columns[col].DataType = typeof(string);
                    ds.Tables.Add(result);
                }
                // start marks the first row added for this query, so the formatting below touches
                // only those rows.
                int start = result.Rows.Count;
                for (int m = 0; m < queryResults.Count; m++)
                {
                    foreach (DataRow row in queryResults[m].DataMatrix.Rows)
                        result.Rows.Add(row.ItemArray);
                }

                // Column settings come from the first result's items. Titled columns are formatted
                // and renamed to their title; untitled columns keep their source names.
                for (int col = 0; col < queryResults[0].Items.Length; col++)
                {
                    string columnName = queryResults[0].Items[col].Title;
                    if (columnName != "" && columnName != null)
                    {
                        // The source column's type is tested here because the Result column is
                        // already a string.
                        if (queryResults[0].DataMatrix.Columns[col].DataType == Type.GetType("System.DateTime")
                            & (queryResults[0].Items[col].Format == "yyyyMMdd"))
                        {
                            // r counts on from the first row added for this query, through the
                            // rows of every result; an empty date stays empty.
                            for (int m = 0, r = start; m < queryResults.Count; m++)
                                for (int j = 0; j < queryResults[m].DataMatrix.Rows.Count; j++, r++)
                                    if (!(queryResults[m].DataMatrix.Rows[j][col] is DBNull))
                                        result.Rows[r][col] = Fetch.Common.DateFormat.Format((DateTime)queryResults[m].DataMatrix.Rows[j][col], queryResults[0].Items[col].Format);
                        }
                        if (result.Columns[col].DataType == Type.GetType("System.Decimal")
                            & (queryResults[0].Items[col].Format != ""))
                        {
                            for (int r = start; r < result.Rows.Count; r++)
                            {
                                // A decimal is rounded through its format string and parsed back,
                                // so the stored value keeps only the shown precision; an empty
                                // value stays empty.
                                if (!(result.Rows[r][col] is DBNull))
                                    result.Rows[r][col] = decimal.Parse(((decimal)result.Rows[r][col]).ToString(queryResults[0].Items[col].Format));
                            }
                        }
                        // An item with an enum and a nonzero Length keeps its source column name.
                        // Its decoded names go into an extra string column, named by the title, at
                        // the end of the table; e.g. a three-column result gains a fourth column.
                        if (queryResults[0].Items[col].Enum != null && queryResults[0].Items[col].Length != 0)
                        {
                            // The decoded-name column is added only for the first query; later
                            // queries find it by its title.
                            if (index == 0)
                                result.Columns.Add(columnName, typeof(string));
                            int addcol = result.Columns.IndexOf(columnName);
                            result.Columns[addcol].ColumnName = columnName;
                            for (int m = 0, r = start; m < queryResults.Count; m++)
                                for (int j = 0; j < queryResults[m].DataMatrix.Rows.Count; j++, r++)
                                    result.Rows[r][addcol] = queryResults[m].GetPublicTranslate(j, col, runtime, _Context);
                            result.Columns[addcol].ColumnName = columnName;
                        }
                        else
                            result.Columns[col].ColumnName = columnName;
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Holds the text from the most recent GetRuntimeParameters call, which GetData makes; it
        /// is null before any call.
        /// </summary>
        public string RuntimeParameters
        {
            get { return runtimeParameters; }
        }
    }
}
