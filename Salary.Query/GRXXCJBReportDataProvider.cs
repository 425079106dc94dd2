/*
 * Builds a multi-table DataSet for a per-person information report from a fixed list of named
 * query groups, where each group names one or more stored queries by id. Init writes that list
 * into the report definition's Parameters and parses it into parallel arrays of group names and id
 * lists, so it must run before GetData. GetData first calls GetRuntimeParameters, which turns the
 * requested time span and the department, section and person ids into display values, and stores
 * them as key/value rows in the first table. It then runs each query and appends its rows to one
 * table per group. Some groups are reshaped afterwards by name: yearly rows are padded, pre- and
 * post-reform award columns are merged, and start and end times are collapsed into one text
 * column.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;

using System.Text;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Enum;
using Salary.DataAccess;
using Salary.Common.Time;

namespace Salary.Query{
	public class GRXXCJBReportDataProvider:IReportDataProvider{
		/// <summary>
		/// Context given to Init, later used for the department lookup, for loading each query by
		/// id and for executing it.
		/// </summary>
		private Context _Context;
		/// <summary>
		/// Filled only by GetRuntimeParameters, so it stays null until that method or GetData has
		/// run.
		/// </summary>
		private NameValueCollection runtimeParameters;
		private Report reportDefine;
        /// <summary>
        /// Holds one string[] of query ids per group, at the same index as that group's name in
        /// querygroupnames.
        /// </summary>
        private ArrayList querygroups;
        private string[] querygroupnames;

        public GRXXCJBReportDataProvider()
		{
		}

		public void Init(Report report,Context context){
			_Context = context;
            querygroups = new ArrayList();
            // Whatever Parameters the report supplied is replaced just below by a fixed string of
            // the form queryid=name:id,id|name:id. The order of groups in that string matters:
            // 考核情况 comes before 一年优升, and 奖励情况-工改前 before 奖励情况-工改后, because the later group of
            // each pair reads the table the earlier one left in the DataSet.
            reportDefine = report;
            // set querygroups

            reportDefine.Parameters = "queryid=基本信息:2a3121f8-1617-4c4e-a916-d221bb4c0036,"
                                                                  + "9b5922aa-d043-417f-9f54-9416f730be40"
                                        + "|学历信息:"
                                                                  + "b9b0f4a2-e5a5-4273-9445-53a262c81790"
                                        + "|职务变动:"
                                                                  + "8f7a078e-a3b4-4738-ac0c-ec1ba623d2bc,"
                                                                  + "df2d08b0-9a81-4c9d-b044-7e970b6b67fc,"
                                                                  + "7fcffc75-c879-4cf7-9fbc-7b3eb5601dd2,"
                                                                  + "463c085e-b07e-48f6-9a40-f491d7b33af0,"
                                                                  + "b590e0a1-caab-448d-b94e-a1cabcb8835c"
                                        + "|考核情况:"
                                                                  + "076b1c6e-79ec-4486-9eff-fe4ec8cbbce0"
                                        + "|一年优升:"
                                                                  + "e0d1c294-99ab-47a1-9371-af1c9eb33b19"
                                        + "|奖励情况-工改前:"
                                                                  + "1b1e1b8c-8d63-4593-9330-43e8153f3c2c"
                                        + "|奖励情况-工改后:"
                                                                  + "bffbd73b-0129-4d26-9a50-731af780f2c9"
                                        + "|个人处分情况:"
                                                                  + "7e2a222b-c427-4d28-b3e6-361262852914,"
                                                                  + "d6f70459-11eb-4744-a3f6-8a366808505a"
                                        + "|浮动工资历史记录:"
                                                                  + "8fa52cf1-8d87-4e8b-a9a3-4ac7215f10ca"
                                        + "|活工资情况:"
                                                                  + "01df4854-f8c0-44c5-8485-03b894209ef5"
                                        + "|山区工资情况:"
                                                                  + "811ede80-608a-41a0-ab08-9381dee9ae29"
                                        + "|警衔历史记录:"
                                                                  + "d674a18c-c24a-461a-a3aa-f2c00c6179f2"
                                        + "|特殊工资变动情况:"
                                                                  + "03995e9e-921e-48d1-accd-3cdd56c36287,"
                                                                  + "29eb7cc3-c0b2-4189-94d6-d1a51fd9921a"
                                        + "|特殊岗位津贴情况:"
                                                                  + "e028df7d-89e1-4dfe-a06b-c93bce4b70cf,"
                                                                  + "dcb6e190-91f4-42fd-9a76-b6184ddce75a"
                                        + "|工资变动情况:"
                                                                  + "cf653358-d59e-43af-81fa-f86b6aa73d5e,"
                                                                  + "ef4ec096-fed5-458a-825a-6db49693ac87,"
                                                                  + "3c52cfb5-9077-4893-b3d2-f9dbebae7a22,"
                                                                  + "a74087e3-2d83-4931-8f8d-ff575027b4fc,"
                                                                  + "3cd4be07-82be-435c-97de-f8212b95fee3"
                                        + "|离退休基本情况+离退休前基本工资:"
                                                                  + "9bb291b4-a745-4f31-ae25-be54be00a794"
                                        + "|历次增加离退休费情况:"
                                                                  + "7c999329-6647-4a6b-ab4f-86a4d1fe3f3a,"
                                                                  + "8042ef41-9e0b-4b73-8a7a-73ef3288801b"
                                        + "|离退休其他情况:"
                                                                  + "9bb291b4-a745-4f31-ae25-be54be00a794";

            if (reportDefine.Parameters == "" || reportDefine.Parameters == null)
                throw (new Exception("指定报表定义不正确"));

            // Parameters is read as '&'-separated key=value pairs. Only the key queryid, in any
            // letter case, is used, and a later queryid pair replaces an earlier one.
            string[] rawddata = reportDefine.Parameters.Split("&".ToCharArray());
            string[] qsdata = null;

            for (int i = 0; i < rawddata.Length; i++)
                if (rawddata[i].Trim() != "")
                {
                    string[] keyvalue = rawddata[i].Split("=".ToCharArray());

                    // A pair with no '=', or with more than one, is skipped, as is a pair whose
                    // key or value is empty.
                    if (keyvalue.Length != 2){ 
                        continue;
                    }
                    if (keyvalue[0] == "" || keyvalue[1] == "") { 
                        continue;
                    }

                    switch (keyvalue[0].ToLower()){
                        case "queryid":
                            // The value splits on '|' into one entry per group, each written as a
                            // name, a colon and a comma-separated id list.
                            qsdata = keyvalue[1].Split("|".ToCharArray());
                            break;
                    }
                }
            
            // set groups and queryies
            querygroupnames= new string[qsdata.Length];
            // Each entry is split at ':' into a name and its ids; 职务变动, for example, yields that
            // name plus five ids. An entry without ':' makes index 1 out of range and throws.
            for (int i = 0; i < qsdata.Length; i++){
                querygroupnames[i] = qsdata[i].Split(":".ToCharArray())[0];
                string[] splitqsdatas = qsdata[i].Split(":".ToCharArray())[1].Split(",".ToCharArray());
                querygroups.Add(splitqsdatas);
            }
		}
		
		/// <summary>
		/// Splits the requested span into units of the report's TimeStyle and writes a description
		/// running from the first unit to the last. It then adds department, section and person
		/// entries. Each call starts from a fresh collection.
		/// </summary>
		public void GetRuntimeParameters(RuntimeInfo info){
			runtimeParameters = new NameValueCollection();
			Salary.Common.Time.TimeScope[] times = info.Time.Split(this.reportDefine.TimeStyle);
			StringBuilder sbTimeDesc = new StringBuilder();

			switch(this.reportDefine.TimeStyle){
				case Salary.Common.Time.TimeScope.TimeUnit.Year:{
                    // Units from 2003 through 2005 give 2003-2005年度, and a single year gives
                    // 2003年度.
                    int fromYear = times[0].FromDate.Year;
                    int toYear = times[times.Length - 1].ToDate.Year;
                    sbTimeDesc.Append(fromYear);
                    if (toYear != fromYear){
                        sbTimeDesc.Append('-');
                        sbTimeDesc.Append(toYear);
                    }
                    sbTimeDesc.Append("年度");
					break;
                }
                case Salary.Common.Time.TimeScope.TimeUnit.Season:{
                    int fromYear = times[0].FromDate.Year;
                    int toYear = times[times.Length - 1].ToDate.Year;
                    // The quarter comes from the month: month 7 gives (7-1)/3+1 = 3. The end
                    // quarter is read from the last unit's start date. For example, 2004 Q1 to
                    // 2005 Q2 gives 2004年1季度-2005年2季度, and within one year the second year is left
                    // out.
                    int fromQuarter = (times[0].FromDate.Month - 1) / 3 + 1;
                    int toQuarter = (times[times.Length - 1].FromDate.Month - 1) / 3 + 1;
                    sbTimeDesc.Append(fromYear);
                    sbTimeDesc.Append("年");
                    sbTimeDesc.Append(fromQuarter);
                    sbTimeDesc.Append("季度");
                    if (toYear != fromYear || fromQuarter != toQuarter){
                        sbTimeDesc.Append('-');
                        if (toYear != fromYear){
                            sbTimeDesc.Append(toYear);
                            sbTimeDesc.Append("年");
                        }
                        sbTimeDesc.Append(toQuarter);
                        sbTimeDesc.Append("季度");
                    }
					break;
				}
                case Salary.Common.Time.TimeScope.TimeUnit.HalfYear:{
                    int fromYear = times[0].FromDate.Year;
                    int toYear = times[times.Length - 1].ToDate.Year;
                    // A unit that starts in January counts as the first half; any other start
                    // month counts as the second half.
                    string fromHalfYear = (times[0].FromDate.Month == 1) ? "上半年" : "下半年";
                    string toHalfYear = (times[times.Length - 1].FromDate.Month == 1) ? "上半年" : "下半年";
                    sbTimeDesc.Append(fromYear);
                    sbTimeDesc.Append("年");
                    sbTimeDesc.Append(fromHalfYear);
                    if (toYear != fromYear || fromHalfYear != toHalfYear){
                        sbTimeDesc.Append('-');
                        if (toYear != fromYear)
                        {
                            sbTimeDesc.Append(toYear);
                            sbTimeDesc.Append("年");
                        }
                        sbTimeDesc.Append(toHalfYear);
                    }
					break;
				}
				default:{
                    // Other time styles use the whole span's own start and end months without
                    // splitting, so March to June 2005 gives 2005年3月-6月.
                    int fromYear = info.Time.FromDate.Year;
                    int toYear = info.Time.ToDate.Year;
                    int fromMonth = info.Time.FromDate.Month;
                    int toMonth = info.Time.ToDate.Month;
                    sbTimeDesc.Append(fromYear);
                    sbTimeDesc.Append("年");
                    sbTimeDesc.Append(fromMonth);
                    sbTimeDesc.Append("月");
                    if (toYear != fromYear || fromMonth != toMonth){
                        sbTimeDesc.Append('-');
                        if (toYear != fromYear)
                        {
                            sbTimeDesc.Append(toYear);
                            sbTimeDesc.Append("年");
                        }
                        sbTimeDesc.Append(toMonth);
                        sbTimeDesc.Append("月");
                    }
					break;
				}
			}
            runtimeParameters.Add("数据时间", sbTimeDesc.ToString());
            // 数据时间 has already been copied out as a string, so appending 1日 to the same builder
            // changes only 工资日期. For example, 2005年3月 becomes 2005年3月1日; with a range, the day
            // lands after the end month.
            runtimeParameters.Add("工资日期", sbTimeDesc.Append("1日").ToString());
            // A single department id is shown as the name DepartmentEnum gives for it at the
            // requested time. Otherwise a list of ids is joined with commas, as in 3,7,9, and
            // stored under a key that begins with a space, which is a different key from 单位.
            if (info.DeptID != 0)
                runtimeParameters.Add("单位", new DepartmentEnum(info.Time, _Context).GetByKey(info.DeptID.ToString()));
            else 
                if (info.DeptIDs.Length > 0)
                {
                    string depts = "";
                    for (int i = 0; i < info.DeptIDs.Length; i++)
                    {
                        if (i > 0)
                            depts += ",";
                        depts += info.DeptIDs[i];
                    }
                    runtimeParameters.Add(" 单位", depts);
                }
            // The section is added only when a single department id is also given.
            if (info.DeptID != 0 && info.SecID != 0)
                runtimeParameters.Add("部门", info.SecID.ToString());
            if (info.EmpID != 0)
                runtimeParameters.Add("个人", info.EmpID.ToString());
		}

		/// <summary>
		/// Rebuilds the runtime parameters from info and then assembles the DataSet. Init must
		/// already have run, because this method reads querygroupnames and querygroups.
		/// </summary>
		public DataSet GetData(RuntimeInfo info){
            GetRuntimeParameters(info);

            QueryExecutor qe;
            QueryResultCollection retrs;

            DataSet ds = new DataSet();
            DataTable singleTable = null;
            // The application-variable table gets one row per runtime parameter, with the key in
            // its first column and the value in its second.
            DataTable dt = ReportProviderManager.ApplicationVariable(_Context);
            for (int i = 0; i < runtimeParameters.Count; i++){
                object[] row = new object[2];
                row[0] = runtimeParameters.GetKey(i);
                row[1] = runtimeParameters.Get(i);
                dt.Rows.Add(row);
            }
            ds.Tables.Add(dt);

            // Groups run in the order Init parsed them, which the reshaping cases below depend on.
            for (int n = 0; n < querygroupnames.Length; n++){
                bool isRetrNull = false;
                string[] querygroup = (string[])querygroups[n];
                string grp = querygroupnames[n];

                for (int qid = 0; qid < querygroup.Length;qid++)
                {
                    Query q = Salary.Query.DataAccess.QueryDataAccess.SearchById(new Guid(querygroup[qid]), _Context);
                    qe = new QueryExecutor(q, _Context, info, reportDefine.TimeStyle);
                    retrs = qe.Execute(_Context);
                    // A query that returns no results adds nothing to the group and is skipped.
                    if (retrs.Count == 0){
                        isRetrNull = true;
                        continue;
                    }

                    // create a new datatable and add it to dataset, if it is the first one
                    isRetrNull = false;
                    bool isFirstRetr = false;
                    // The group table takes the schema of the group's first non-empty result and
                    // the group's name. Later queries in the group append to the same table, so
                    // their rows must fit that schema.
                    if (!isRetrNull && ds.Tables[grp] == null){
                        isFirstRetr = true;
                        singleTable = retrs[0].DataMatrix.Clone();
                        singleTable.TableName = grp;
                        ds.Tables.Add(singleTable);
                    }
                    // insert reports
                    int start = singleTable.Rows.Count;
                    for (int ridx = 0; ridx < retrs.Count; ridx++){
                        foreach (DataRow dr in retrs[ridx].DataMatrix.Rows)
                            singleTable.Rows.Add(dr.ItemArray);
                    }

                    // setting titles
                    for (int k = 0; k < retrs[0].Items.Length; k++){ // only using 0th's items
                        string titlename = retrs[0].Items[k].Title;
                        if (titlename == "" || titlename == null){
                            continue;
                        }
                        // A coded item gets an extra string column that holds the translated text.
                        // It is added at the end, so the matrix columns keep their positions and
                        // column k still means item k. An uncoded item only has column k renamed
                        // to its title, and only for the first result.
                        if (retrs[0].Items[k].Enum != null&&retrs[0].Items[k].Length != 0){
                            if (isFirstRetr)
                                singleTable.Columns.Add(titlename, typeof(string));

                            int titlei;
                            // If no column carries the title, the last column is taken and renamed
                            // to it.
                            if (singleTable.Columns[titlename] == null){
                                titlei = singleTable.Columns.Count - 1;
                                singleTable.Columns[titlei].ColumnName = titlename;
                            }
                            else{
                                titlei = singleTable.Columns[titlename].Ordinal;
                            }
                            // The rows appended from every result are translated, counting on
                            // from the first row appended for this query.
                            for (int ridx = 0, r = start; ridx < retrs.Count; ridx++)
                                for (int rr = 0; rr < retrs[ridx].DataMatrix.Rows.Count; rr++, r++)
                                    // replacing code to names
                                    singleTable.Rows[r][titlei]
                                        = retrs[ridx].GetPublicTranslate(rr, k, info, _Context);

                            singleTable.Columns[titlei].ColumnName = titlename;
                        }
                        else if (isFirstRetr)
                            singleTable.Columns[k].ColumnName = titlename;
                    }

                    if (!isRetrNull){
                        switch (querygroupnames[n]){
                            case "职务变动":{
                                    // Only this query's result gets the combined rank column. It
                                    // is the three rank fields joined as text, an empty field
                                    // adding nothing.
                                    if (querygroup[qid] == "df2d08b0-9a81-4c9d-b044-7e970b6b67fc"){
                                        singleTable.Columns.Add("职务名称");
                                        singleTable.Columns.Add("职务待遇");

                                        // Every row of the group table is filled, including rows
                                        // appended by earlier queries of the group, and 职务待遇 is a
                                        // copy of 职务名称.
                                        foreach (DataRow dr in singleTable.Rows){
                                            dr["职务名称"] = dr["军官等级"].ToString() + dr["文职干部等级"].ToString() + dr["专业技术等级"].ToString();
                                            dr["职务待遇"] = dr["职务名称"];
                                        }
                                    }
                                    break;
                                }
                            case "考核情况":{
                                    // Every person gets one row for each year from 1993 to 2006.
                                    // Rows are walked sorted by 人员ID and each is copied into
                                    // dttmp. At a person's first row, a blank row (id, year, "",
                                    // "") is added for each listed year that person lacks, its
                                    // four values filling the first four columns in order. For
                                    // example, a person with a row for 1995 only ends up with 14
                                    // rows.
                                    string[] listyear = {"1993","1994","1995","1996","1997","1998","1999","2000","2001","2002","2003","2004","2005","2006"};
                                    singleTable.Columns.Add("一年优升", typeof(string));
                                    DataTable dttmp = singleTable.Clone();
                                    int recv = 0;
                                    DataView dv = singleTable.DefaultView;
                                    dv.Sort = "[人员ID]";
                                    foreach (DataRowView drv in dv){
                                        int id = (int)drv["人员ID"];
                                        dttmp.ImportRow(drv.Row);
                                        // recv starts at 0, so a person whose id is 0 gets no
                                        // padding rows.
                                        if (id == recv) continue;
                                        recv = id;
                                        foreach (string yr in listyear){
                                            if (singleTable.Select("[人员ID]=" + id + " and [年度]='" + yr + "'").Length == 0)
                                            {
                                                dttmp.Rows.Add(id, yr, "", "");
                                            }
                                        }
                                    }
                                    DataView dv2 = dttmp.DefaultView;
                                    dv2.Sort = "[人员ID],[年度]";

                                    // The group table keeps its columns but is emptied and
                                    // refilled in 人员ID order, then 年度 order.
                                    singleTable.Clear();
                                    foreach (DataRowView drv in dv2)
                                        singleTable.ImportRow(drv.Row);
									break;
								}
                            // Pads years the same way as 考核情况, but each real row is first marked 是
                            // in 一年优升.
                            case "一年优升":{
                                    string[] listyear = {"1993","1994","1995","1996","1997","1998","1999","2000","2001","2002","2003","2004","2005","2006"};
                                    singleTable.Columns.Add("一年优升", typeof(string));
                                    singleTable.Columns.Add("代码", typeof(string));
                                    DataTable dttmp = singleTable.Clone();
                                    int recv = 0;
                                    DataView dv = singleTable.DefaultView;
                                    dv.Sort = "[人员ID]";
                                    foreach (DataRowView drv in dv) {
                                        int id = (int)drv["人员ID"];
                                        // Setting a value through the view changes the row in
                                        // singleTable itself; the view is sorted only by 人员ID,
                                        // which this column does not affect.
                                        drv["一年优升"] = "是";
                                        dttmp.ImportRow(drv.Row);
                                        if (id == recv) continue;
                                        recv = id;
                                        foreach (string yr in listyear) {
                                            if (singleTable.Select("[人员ID]=" + id + " and [年度]='" + yr + "'").Length == 0) {
                                                dttmp.Rows.Add(id, yr, "", "");
                                            }
                                        }
                                    }
                                    // Rows of the earlier 考核情况 table for a listed year are merged
                                    // in. If this table already has a row for that person and
                                    // year, only its 代码 is copied over; otherwise the whole row is
                                    // imported. The 考核情况 table is then removed and this table
                                    // takes its name, in that order because a DataSet rejects two
                                    // tables with the same name.
                                    if (ds.Tables["考核情况"] != null)
                                    {
                                        DataTable dtkh = ds.Tables["考核情况"];
                                        foreach (DataRow dr in dtkh.Rows)
                                        {
                                            int id = (int)dr["人员ID"];
                                            foreach (string yr in listyear)
                                            {
                                                if (yr != dr["年度"].ToString())
                                                    continue;
                                                DataRow[] drs = dttmp.Select("[人员ID]=" + 
                                                    id + " and [年度]='" + yr + "'");
                                                if (drs.Length == 0)
                                                    dttmp.ImportRow(dr);
                                                else
                                                    drs[0]["代码"] = dr["代码"];
                                            }
                                        }
                                        ds.Tables.Remove("考核情况");
                                    }

                                    DataView dv2 = dttmp.DefaultView;
                                    dv2.Sort = "[人员ID],[年度]";

                                    singleTable.Clear();
                                    foreach (DataRowView drv in dv2)
                                        singleTable.ImportRow(drv.Row);
                                    singleTable.TableName = "考核情况";
									break;
								}
                            // Column names are copied to a list first because the loop adds
                            // columns. Every column except 人员ID is renamed with _工改前 and gets an
                            // empty twin of the same type ending in _工改后; for example, 日期 becomes
                            // 日期_工改前 plus 日期_工改后. Both award tables therefore end up with the same
                            // columns.
                            case "奖励情况-工改前":{
                                    ArrayList ar = new ArrayList();
                                    foreach (DataColumn dc in singleTable.Columns)
                                        ar.Add(dc.ColumnName);
                                    foreach (string clname in (string[])ar.ToArray(typeof(string))){
                                        if (clname == "人员ID"){
                                            continue;
                                        }
                                        singleTable.Columns.Add(clname + "_工改后", singleTable.Columns[clname].DataType);
                                        singleTable.Columns[clname].ColumnName = singleTable.Columns[clname].ColumnName + "_工改前";   
                                    }
                                    // The table is renamed 奖励情况, which is the name the 工改后 group
                                    // looks it up by.
                                    singleTable.TableName = "奖励情况";
                                                                       
                                    break;
								}
                            case "奖励情况-工改后":{
                                    DataTable remed = ds.Tables["奖励情况"];
                                    ArrayList ar = new ArrayList();
                                    // 改变表格列名
                                    foreach (DataColumn dc in singleTable.Columns)
                                        ar.Add(dc.ColumnName);
                                    foreach (string clname in (string[])ar.ToArray(typeof(string))){
                                        if (clname == "人员ID"){
                                            continue;
                                        }
                                        // Mirrors the case above, so this table ends up with the
                                        // same pairs of columns.
                                        singleTable.Columns.Add(clname + "_工改前", singleTable.Columns[clname].DataType);
                                        singleTable.Columns[clname].ColumnName = singleTable.Columns[clname].ColumnName + "_工改后";
                                    }
                                    // 继续添加工改前字段: 同一人员的第 n 条工改前记录并入他的第 n 条工改后记录,
                                    // 没有对应工改后记录的另成一行
                                    if (remed != null)
                                        for (int i = 0; i < remed.Rows.Count; i++){
                                            string byid = "[人员ID]=" + remed.Rows[i]["人员ID"];
                                            // no is the row's position among the same person's
                                            // rows in the pre-reform table. For example, a person
                                            // with 3 pre-reform rows and 2 post-reform rows has
                                            // the first two merged into post-reform rows 0 and 1,
                                            // and the third imported as a new row; ImportRow
                                            // matches columns by name.
                                            int no = Array.IndexOf(remed.Select(byid), remed.Rows[i]);
                                            DataRow[] own = singleTable.Select(byid);
                                            if (no < own.Length)
                                            {
                                                own[no]["日期_工改前"] = remed.Rows[i]["日期_工改前"];
                                                own[no]["奖励代码_工改前"] = remed.Rows[i]["奖励代码_工改前"];
                                                own[no]["备注_工改前"] = remed.Rows[i]["备注_工改前"];
                                            }
                                            else
                                                singleTable.ImportRow(remed.Rows[i]);
                                        }

                                    // The pre-reform table, when there is one, is removed and this
                                    // combined table takes its name.
                                    if (remed != null)
                                        ds.Tables.Remove(remed);
                                    // The rename comes after the removal so the DataSet never
                                    // holds two tables with the same name.
                                    singleTable.TableName = "奖励情况";
                                    break;
								}
                            case "山区工资情况":{
                                    // The group table is replaced by a two-column table holding
                                    // 人员ID and the start time text joined to the end time text by
                                    // 至.
                                    DataTable tb = new DataTable();
                                    tb.Columns.Add("人员ID", typeof(int));
                                    tb.Columns.Add("时间段", typeof(string));
                                    object[] objs = new object[2];
                                    foreach (DataRow dr in singleTable.Rows){
                                        objs[0]=dr["人员ID"];
                                        objs[1]=dr["开始时间"].ToString() + "至" + dr["结束时间"].ToString();
                                        tb.Rows.Add(objs);
                                    }
                                    ds.Tables.Remove(singleTable);
                                    tb.TableName="山区工资情况";
                                    ds.Tables.Add(tb);
                                    break;
								}
                        }
                    }
                }
            }
			// The parameter table comes first, followed by one table for each group that returned
			// rows, named after the group unless it was renamed above.
			return ds;
		}

		/// <summary>
		/// Null until GetRuntimeParameters has run, which GetData does first.
		/// </summary>
		public NameValueCollection RuntimeParameters{
			get{return runtimeParameters;}
		}
		/// <summary>
		/// The Report given to Init, carrying the Parameters string that Init wrote into it.
		/// </summary>
		public Report ReportDefine{
			get{return reportDefine;}
		}
	}
}
