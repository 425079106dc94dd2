-- Reports, text outputs, data compare definitions (Salary.Query: ReportDataAccess,
-- TextOutputDataAccess, DataCompareDefineDataAccess, ReportProviderManager), with a small seed.
CREATE TABLE Report (
  report_id VARCHAR(36) NOT NULL PRIMARY KEY,
  report_name VARCHAR(100) NULL,
  excel_file VARCHAR(200) NULL,
  format_file VARCHAR(200) NULL,
  data_provider VARCHAR(50) NULL,
  time_unit INT NOT NULL,
  local_define TINYINT(1) NULL,
  report_manager VARCHAR(50) NULL,
  report_parameter TEXT NULL,
  report_stoped TINYINT(1) NULL DEFAULT 0,
  report_scheduler TEXT NULL
);
CREATE TABLE TextOutput (
  textoutput_id VARCHAR(36) NOT NULL PRIMARY KEY,
  textoutput_name VARCHAR(100) NULL,
  format_file VARCHAR(200) NULL,
  textoutput_parameter TEXT NULL,
  data_provider VARCHAR(50) NULL,
  local_define TINYINT(1) NULL,
  textoutput_stoped TINYINT(1) NULL
);
CREATE TABLE DataCompareDefine (
  Id VARCHAR(36) NOT NULL PRIMARY KEY,
  Name VARCHAR(100) NULL,
  Project TEXT NULL,
  Target_Id INT NULL,
  Expression TEXT NULL,
  Compare_Diff TINYINT(1) NOT NULL,
  Compare_New TINYINT(1) NOT NULL,
  Compare_Del TINYINT(1) NOT NULL
);
-- EtypeSelection.SaveToDB writes (key, etype_id, style).
CREATE TABLE DataCompareEtype (
  compare_id VARCHAR(36) NOT NULL,
  etype_id INT NOT NULL,
  style VARCHAR(10) NULL
);
CREATE TABLE ApplicationParameter (
  parameter_name VARCHAR(50) NOT NULL PRIMARY KEY,
  parameter_value VARCHAR(200) NOT NULL
);

INSERT INTO ApplicationParameter VALUES ('站点名称', '示例单位');

-- Data the report seed reads (tables of db/03_query.sql), all in 2010 so that other months are untouched:
-- 201 works all year and gets a raise in June, 202 leaves after May, 203 comes in June.
SET @b = '2000-01-01', @e = '9999-12-31';
INSERT INTO employeefix (emp_id, emp_name, sex, dept_id, sec_id, etype_id, bgn_date, end_date, implement_date, disable_date) VALUES
  (201, '测试甲', '男', 1, 1, 1, '2010-01-01', '2010-12-31', @b, @e), (202, '测试乙', '女', 1, 1, 1, '2010-01-01', '2010-05-31', @b, @e),
  (203, '测试丙', '男', 1, 2, 1, '2010-06-01', '2010-12-31', @b, @e);
INSERT INTO empmoney VALUES (201, 1000, 300, '2010-01-01', '2010-05-31', @b, @e), (201, 1000, 350, '2010-06-01', '2010-12-31', @b, @e),
  (202, 900, 200, '2010-01-01', '2010-05-31', @b, @e), (203, 800, 250, '2010-06-01', '2010-12-31', @b, @e);
INSERT INTO empdynamic VALUES (201, '01', '1', '1', '2010-01-01', '2010-12-31', @b, @e), (202, '01', '1', '1', '2010-01-01', '2010-05-31', @b, @e),
  (203, '02', '1', NULL, '2010-06-01', '2010-12-31', @b, @e);
-- Monthly pay: one row per employee and month (the month is the row's period).
CREATE TABLE empmonthpay (
  emp_id INT NOT NULL,
  pay_month DATETIME NOT NULL,
  pay_total DECIMAL(12,2) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
INSERT INTO empmonthpay VALUES (201, '2010-05-01', 1300, '2010-05-01', '2010-05-31', @b, @e),
  (201, '2010-06-01', 1350, '2010-06-01', '2010-06-30', @b, @e), (203, '2010-06-01', 1050, '2010-06-01', '2010-06-30', @b, @e),
  (201, '2010-07-01', NULL, '2010-07-01', '2010-07-31', @b, @e);
-- Career records "Ext_ll": rewards (奖励) and mountain-area periods (山区).
CREATE TABLE Ext_ll (
  emp_id INT NOT NULL,
  sort_index INT NOT NULL,
  ll_kind VARCHAR(10) NOT NULL,
  ll_date1 DATETIME NULL,
  ll_date2 DATETIME NULL,
  ll_code VARCHAR(10) NULL,
  ll_rem VARCHAR(100) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
INSERT INTO Ext_ll VALUES (201, 1, '奖励', '1992-05-01', NULL, 'J2', '优秀', @b, @e, @b, @e),
  (201, 3, '奖励', '1995-05-01', NULL, 'J1', '先进个人', @b, @e, @b, @e),
  (201, 2, '山区', '1990-01-01', '1994-12-31', NULL, NULL, @b, @e, @b, @e),
  (101, 1, '奖励', '2000-05-01', NULL, 'J3', '嘉奖', @b, @e, @b, @e);
INSERT INTO Ext_kh VALUES (201, 1, '2004', '1', @b, @e, @b, @e), (201, 2, '2005', '2', @b, @e, @b, @e);
INSERT INTO fldConfig (fld_name, etype, fld_inuse, bgn_date, end_date, implement_date, disable_date, fld_desc, fld_table, enum_id, enum_field) VALUES
  ('pay_month', 0, 'y', @b, @e, @b, @e, '发放月份', 'empmonthpay', 0, NULL),
  ('pay_total', 0, 'y', @b, @e, @b, @e, '实发', 'empmonthpay', 0, NULL),
  ('ll_code', 0, 'y', @b, @e, @b, @e, '代码', 'Ext_ll', 0, NULL);
-- Scope 32 "报表全部": no condition, every employee type, reads every data field of the reports (purview 2).
INSERT INTO Scope (scope_id, scope_name, scope_desc) VALUES (32, '报表全部', '全部人员 (报表)');
INSERT INTO ScopeEtype VALUES (32, 0, '*');
INSERT INTO FieldPurview VALUES ('eua00', 0, 32, 2, 2), ('eua01', 0, 32, 2, 2), ('euc01', 0, 32, 2, 2), ('eun00', 0, 32, 2, 2),
  ('eun01', 0, 32, 2, 2), ('pay_month', 0, 32, 2, 2), ('pay_total', 0, 32, 2, 2), ('Ext_kh', 0, 32, 2, 2), ('Ext_ll', 0, 32, 2, 2);

-- The queries the reports use; the ids of ZZSPBReportDataProvider and GRXXCJBReportDataProvider are fixed there.
-- Each query has one version (its id is the query's id), with the items of its kind.
CREATE TEMPORARY TABLE rq (qid VARCHAR(36) NOT NULL PRIMARY KEY, qname VARCHAR(100), kind VARCHAR(4), ext TEXT);
INSERT INTO rq VALUES
  ('0d7e9f99-af2f-47b1-8f5c-e571057ea9f7', '审批表基本信息', 'base', ''),
  ('86dde7a8-37da-4a43-aaa1-aad0f207a7e6', '审批表考核情况', 'kh', 'kh$ext$all'),
  ('2a3121f8-1617-4c4e-a916-d221bb4c0036', '基本信息', 'base', ''),
  ('9b5922aa-d043-417f-9f54-9416f730be40', '基本信息二', 'base', ''),
  ('b9b0f4a2-e5a5-4273-9445-53a262c81790', '学历信息', 'base', ''),
  ('8f7a078e-a3b4-4738-ac0c-ec1ba623d2bc', '职务变动一', 'zw', ''),
  ('df2d08b0-9a81-4c9d-b044-7e970b6b67fc', '职务变动二', 'zw', ''),
  ('7fcffc75-c879-4cf7-9fbc-7b3eb5601dd2', '职务变动三', 'zw', ''),
  ('463c085e-b07e-48f6-9a40-f491d7b33af0', '职务变动四', 'zw', ''),
  ('b590e0a1-caab-448d-b94e-a1cabcb8835c', '职务变动五', 'zw', ''),
  ('076b1c6e-79ec-4486-9eff-fe4ec8cbbce0', '考核情况', 'kh', 'kh$ext$all'),
  ('e0d1c294-99ab-47a1-9371-af1c9eb33b19', '一年优升', 'yy', 'kh$ext$all$ext$1$ext$kh_code=''1'''),
  ('1b1e1b8c-8d63-4593-9330-43e8153f3c2c', '奖励情况工改前', 'jl', 'll$ext$all$ext$1$ext$ll_kind=''奖励'' and ll_date1<''1993-10-01'''),
  ('bffbd73b-0129-4d26-9a50-731af780f2c9', '奖励情况工改后', 'jl', 'll$ext$all$ext$1$ext$ll_kind=''奖励'' and ll_date1>=''1993-10-01'''),
  ('7e2a222b-c427-4d28-b3e6-361262852914', '个人处分情况一', 'base', ''),
  ('d6f70459-11eb-4744-a3f6-8a366808505a', '个人处分情况二', 'base', ''),
  ('8fa52cf1-8d87-4e8b-a9a3-4ac7215f10ca', '浮动工资历史记录', 'base', ''),
  ('01df4854-f8c0-44c5-8485-03b894209ef5', '活工资情况', 'base', ''),
  ('811ede80-608a-41a0-ab08-9381dee9ae29', '山区工资情况', 'sq', 'll$ext$all$ext$1$ext$ll_kind=''山区'''),
  ('d674a18c-c24a-461a-a3aa-f2c00c6179f2', '警衔历史记录', 'base', ''),
  ('03995e9e-921e-48d1-accd-3cdd56c36287', '特殊工资变动情况一', 'base', ''),
  ('29eb7cc3-c0b2-4189-94d6-d1a51fd9921a', '特殊工资变动情况二', 'base', ''),
  ('e028df7d-89e1-4dfe-a06b-c93bce4b70cf', '特殊岗位津贴情况一', 'base', ''),
  ('dcb6e190-91f4-42fd-9a76-b6184ddce75a', '特殊岗位津贴情况二', 'base', ''),
  ('cf653358-d59e-43af-81fa-f86b6aa73d5e', '工资变动情况一', 'gz', ''),
  ('ef4ec096-fed5-458a-825a-6db49693ac87', '工资变动情况二', 'gz', ''),
  ('3c52cfb5-9077-4893-b3d2-f9dbebae7a22', '工资变动情况三', 'gz', ''),
  ('a74087e3-2d83-4931-8f8d-ff575027b4fc', '工资变动情况四', 'gz', ''),
  ('3cd4be07-82be-435c-97de-f8212b95fee3', '工资变动情况五', 'gz', ''),
  ('9bb291b4-a745-4f31-ae25-be54be00a794', '离退休情况', 'base', ''),
  ('7c999329-6647-4a6b-ab4f-86a4d1fe3f3a', '历次增加离退休费一', 'gz', ''),
  ('8042ef41-9e0b-4b73-8a7a-73ef3288801b', '历次增加离退休费二', 'gz', ''),
  ('4f6e2a10-3c5b-4d7e-9a81-6b2c0d4e8f21', '人员月工资', 'dy', ''),
  ('5e7a1c3b-2d4f-4a6b-8c9d-0e1f2a3b4c5d', '职务档次', 'zd', '');
CREATE TEMPORARY TABLE ri (kind VARCHAR(4), n INT, expr VARCHAR(100), title VARCHAR(50));
INSERT INTO ri VALUES ('base', 0, 'emp_id', '人员ID'), ('base', 1, 'emp_name', '姓名'), ('base', 2, 'sex', '性别'),
  ('base', 3, 'dept_id', '单位'),
  ('zw', 0, 'emp_id', '人员ID'), ('zw', 1, 'euc01', '军官等级'), ('zw', 2, 'eun00', '文职干部等级'), ('zw', 3, 'eun01', '专业技术等级'),
  ('kh', 0, 'emp_id', '人员ID'), ('kh', 1, 'ext.kh_year', '年度'), ('kh', 2, 'ext.kh_code', '代码'),
  ('yy', 0, 'emp_id', '人员ID'), ('yy', 1, 'ext.kh_year', '年度'),
  ('jl', 0, 'emp_id', '人员ID'), ('jl', 1, 'ext.ll_date1', '日期'), ('jl', 2, 'ext.ll_code', '奖励代码'), ('jl', 3, 'ext.ll_rem', '备注'),
  ('sq', 0, 'emp_id', '人员ID'), ('sq', 1, 'ext.ll_date1', '开始时间'), ('sq', 2, 'ext.ll_date2', '结束时间'),
  ('gz', 0, 'emp_id', '人员ID'), ('gz', 1, 'eua00', '职务工资'), ('gz', 2, 'eua01', '级别工资'),
  ('dy', 0, 'emp_id', '人员ID'), ('dy', 1, 'pay_month', '月份'), ('dy', 2, 'pay_total', '实发'),
  ('zd', 0, 'emp_id', '人员ID'), ('zd', 1, 'euc01', '职务'), ('zd', 2, 'eun00', '档次'), ('zd', 3, 'pay_month', '月份'), ('zd', 4, 'pay_total', '实发');
INSERT INTO querydefine SELECT qid, qname, 0, 1, '', @b, @e FROM rq;
INSERT INTO QueryEtype SELECT qid, 0, '*' FROM rq;
INSERT INTO queryinstance SELECT qid, qid, '', NULL, NULL, '', 'emp_id', 'admin', ext, @b, @e, @b, @e FROM rq;
-- 'zd' decodes its two enum items (a length) and formats its month and pay.
INSERT INTO queryitem SELECT rq.qid, ri.n, ri.expr, ri.title, IF(ri.kind = 'zd' AND ri.n IN (1, 2), 10, 0),
  IF(ri.kind = 'zd' AND ri.n > 2, ELT(ri.n - 2, 'yyyyMMdd', '0'), NULL), ri.kind = 'dy' AND ri.n = 2 FROM rq JOIN ri ON ri.kind = rq.kind;
DROP TEMPORARY TABLE rq, ri;

-- One report per data provider, and a report definition file pair (Resource/ReportConfig/工资汇总表.xls/.xml).
INSERT INTO Report (report_id, report_name, excel_file, format_file, data_provider, time_unit, local_define, report_manager, report_parameter, report_scheduler) VALUES
  ('a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a61', '人员基本信息表', '人员基本信息表.xls', '人员基本信息表.xml', 'default', 3, 1, '', 'queryid=2a3121f8-1617-4c4e-a916-d221bb4c0036', NULL),
  ('a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a62', '人员月工资表', '人员月工资表.xls', '人员月工资表.xml', 'queryunit', 3, 1, '', 'queryid=4f6e2a10-3c5b-4d7e-9a81-6b2c0d4e8f21', NULL),
  ('a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a63', '职务工资审批表', '职务工资审批表.xls', '职务工资审批表.xml', 'zzspb', 3, 1, 'admin', '', NULL),
  ('a1f0c3d2-5b4e-4f60-8a71-0c2d3e4f5a64', '个人信息采集表', '个人信息采集表.xls', '个人信息采集表.xml', '个人信息采集表', 0, 1, 'admin', '', NULL);
-- A compare of the money fields, and the text outputs over a query and over that compare.
INSERT INTO DataCompareDefine VALUES ('c3b2a190-8f7e-4d6c-b5a4-9382716f5e4d', '工资变动', 'eua00,eua01', 2, '', 1, 1, 1);
INSERT INTO DataCompareEtype VALUES ('c3b2a190-8f7e-4d6c-b5a4-9382716f5e4d', 0, '*');
INSERT INTO TextOutput VALUES
  ('b4c3d2e1-0f9a-4b8c-9d7e-6f5a4b3c2d11', '人员基本信息文本', '人员基本信息文本.xml', 'queryid=2a3121f8-1617-4c4e-a916-d221bb4c0036', 'default', 1, 0),
  ('b4c3d2e1-0f9a-4b8c-9d7e-6f5a4b3c2d12', '工资变动文本', '工资变动文本.xml', 'compareid=c3b2a190-8f7e-4d6c-b5a4-9382716f5e4d', 'datacompare', 1, 0);
