-- Queries (Salary.Query: QueryDataAccess, QueryInstanceDataAccess), enums, the data dictionary columns
-- the query code reads, and the versioned salary data tables, with a small seed.
-- Every data row is valid from bgn_date to end_date and recorded from implement_date to disable_date.
CREATE TABLE querydefine (
  query_id VARCHAR(36) NOT NULL PRIMARY KEY,
  query_name VARCHAR(100) NULL,
  time_mode INT NOT NULL DEFAULT 0,
  local_define TINYINT(1) NOT NULL DEFAULT 1,
  query_manager VARCHAR(50) NULL,
  bgn_date DATETIME NULL,
  end_date DATETIME NULL
);
CREATE TABLE queryalias (
  query_id VARCHAR(36) NOT NULL,
  query_alias VARCHAR(100) NOT NULL
);
-- EtypeSelection.SaveToDB writes (key, etype_id, style).
CREATE TABLE QueryEtype (
  query_id VARCHAR(36) NOT NULL,
  etype_id INT NOT NULL,
  style VARCHAR(10) NOT NULL DEFAULT ''
);
-- select * is read by position: keep this column order.
CREATE TABLE queryinstance (
  query_id VARCHAR(36) NOT NULL,
  queryinstance_id VARCHAR(36) NOT NULL PRIMARY KEY,
  query_where TEXT NULL,
  query_where_name VARCHAR(100) NULL,
  query_group TEXT NULL,
  query_having TEXT NULL,
  query_order TEXT NULL,
  query_owner VARCHAR(50) NULL,
  ext_table TEXT NULL,
  bgn_date DATETIME NULL,
  end_date DATETIME NULL,
  implement_date DATETIME NULL,
  disable_date DATETIME NULL
);
CREATE TABLE queryitem (
  queryinstance_id VARCHAR(36) NOT NULL,
  item_inorder INT NOT NULL,
  item_expression TEXT NOT NULL,
  item_title VARCHAR(100) NULL,
  item_len INT NULL,
  item_format VARCHAR(50) NULL,
  issumable TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (queryinstance_id, item_inorder)
);
-- Enum items (Salary.Common.Enum); an enum with a proxy_key decodes per proxy key (ProxyEnum).
CREATE TABLE enumitem (
  enum_id INT NOT NULL,
  proxy_key VARCHAR(50) NOT NULL DEFAULT '',
  item_key VARCHAR(50) NOT NULL,
  item_name VARCHAR(100) NULL,
  PRIMARY KEY (enum_id, proxy_key, item_key)
);

-- Data dictionary: description, table and enum of each field (FieldDictionary, ExtTable, TableClause).
ALTER TABLE fldConfig ADD COLUMN IF NOT EXISTS fld_desc VARCHAR(100) NULL,
  ADD COLUMN IF NOT EXISTS fld_table VARCHAR(64) NULL,
  ADD COLUMN IF NOT EXISTS enum_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS enum_field VARCHAR(100) NULL;
-- Fixed fields of the department table (Salary.Common.Field.DataTable.DepartmentFix).
ALTER TABLE departmentfix ADD COLUMN IF NOT EXISTS super_dept_id INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS rem VARCHAR(200) NULL;

CREATE TABLE departmentfixhis (
  dept_id INT NOT NULL,
  dept_name VARCHAR(100) NOT NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
CREATE TABLE section (
  dept_id INT NOT NULL,
  sec_id INT NOT NULL,
  sec_name VARCHAR(100) NOT NULL,
  super_sec_id INT NOT NULL DEFAULT 0,
  tl_id INT NOT NULL DEFAULT 0,
  rem VARCHAR(200) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
CREATE TABLE sectionhis (
  dept_id INT NOT NULL,
  sec_id INT NOT NULL,
  sec_name VARCHAR(100) NOT NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
CREATE TABLE employeefix (
  emp_id INT NOT NULL,
  emp_name VARCHAR(50) NOT NULL,
  sex VARCHAR(2) NULL,
  dept_id INT NOT NULL,
  sec_id INT NOT NULL DEFAULT 0,
  etype_id INT NOT NULL,
  s_g INT NOT NULL DEFAULT 0,
  rem VARCHAR(200) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
CREATE TABLE employeefixhis (
  emp_id INT NOT NULL,
  emp_name VARCHAR(50) NOT NULL,
  dept_id INT NOT NULL,
  sec_id INT NOT NULL DEFAULT 0,
  etype_id INT NOT NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
-- Salary data: money (Money) and position (Dynamic) fields, one row per employee and version.
CREATE TABLE empmoney (
  emp_id INT NOT NULL,
  eua00 DECIMAL(12,2) NULL,
  eua01 DECIMAL(12,2) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
CREATE TABLE empdynamic (
  emp_id INT NOT NULL,
  euc01 VARCHAR(10) NULL,
  eun00 VARCHAR(10) NULL,
  eun01 VARCHAR(10) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);
-- Extension table "Ext_<name>": several rows per employee, ordered by sort_index.
CREATE TABLE Ext_kh (
  emp_id INT NOT NULL,
  sort_index INT NOT NULL,
  kh_year VARCHAR(4) NULL,
  kh_code VARCHAR(10) NULL,
  bgn_date DATETIME NOT NULL, end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL, disable_date DATETIME NOT NULL
);

SET @b = '2000-01-01', @e = '9999-12-31';
UPDATE departmentfix SET super_dept_id = 0;
INSERT INTO departmentfix (dept_id, dept_name, dept_password, bgn_date, end_date, implement_date, disable_date, super_dept_id)
  VALUES (3, '第二单位', NULL, @b, @e, @b, @e, 1);
INSERT INTO departmentfixhis VALUES (1, '示例单位', @b, @e, @b, @e), (3, '第二单位', @b, @e, @b, @e),
  (4, '撤销单位', @b, '2019-12-31', @b, @e);
INSERT INTO section (dept_id, sec_id, sec_name, super_sec_id, bgn_date, end_date, implement_date, disable_date) VALUES
  (1, 1, '办公室', 0, @b, @e, @b, @e), (1, 2, '财务科', 1, @b, @e, @b, @e), (3, 1, '综合科', 0, @b, @e, @b, @e);
INSERT INTO sectionhis VALUES (1, 1, '办公室', @b, @e, @b, @e), (1, 3, '撤销科', @b, '2019-12-31', @b, @e);
INSERT INTO employeefix (emp_id, emp_name, sex, dept_id, sec_id, etype_id, bgn_date, end_date, implement_date, disable_date) VALUES
  (101, '张三', '男', 1, 1, 1, @b, @e, @b, @e), (102, '李四', '女', 1, 2, 1, @b, @e, @b, @e),
  (103, '王五', '男', 3, 1, 2, @b, @e, @b, @e);
INSERT INTO employeefixhis VALUES (104, '赵六', 1, 1, 1, @b, '2020-06-30', @b, @e);
-- 101's eua01 changed on 2024-01-01.
INSERT INTO empmoney VALUES (101, 1000, 400, @b, '2023-12-31', @b, @e), (101, 1000, 500, '2024-01-01', @e, @b, @e),
  (102, 1200, 600, @b, @e, @b, @e), (103, 800, 300, @b, @e, @b, @e);
INSERT INTO empdynamic VALUES (101, '01', '1', '1', @b, @e, @b, @e), (102, '02', '1', '2', @b, @e, @b, @e),
  (103, '01', '1', '1', @b, @e, @b, @e);
INSERT INTO Ext_kh VALUES (101, 1, '2022', '1', @b, @e, @b, @e), (101, 2, '2023', '2', @b, @e, @b, @e),
  (102, 1, '2023', '1', @b, @e, @b, @e);

-- Enums: 1 职务; 2, 3 级别 of 在职 and 离退休; 4 档次 by 职务 (proxy); 5 考核结果.
INSERT INTO enumitem VALUES (1, '', '01', '科员'), (1, '', '02', '科长'),
  (2, '', '1', '一级'), (2, '', '2', '二级'), (3, '', '1', '退一级'), (3, '', '2', '退二级'),
  (4, '01', '1', '科员一档'), (4, '02', '1', '科长一档'), (5, '', '1', '优秀'), (5, '', '2', '称职');
UPDATE fldConfig SET fld_desc = '职务工资', fld_table = 'empmoney' WHERE fld_name = 'eua00';
INSERT INTO fldConfig (fld_name, etype, fld_inuse, bgn_date, end_date, implement_date, disable_date, fld_desc, fld_table, enum_id, enum_field) VALUES
  ('eua00', 0, 'y', @b, @e, @b, @e, '职务工资', 'empmoney', 0, NULL),
  ('eua01', 0, 'y', @b, @e, @b, @e, '级别工资', 'empmoney', 0, NULL),
  ('euc01', 0, 'y', @b, @e, @b, @e, '职务', 'empdynamic', 1, NULL),
  ('eun00', 0, 'y', @b, @e, @b, @e, '职务工资档次', 'empdynamic', 4, 'euc01'),
  ('eun01', 0, 'y', @b, @e, @b, @e, '级别', 'empdynamic', 2, NULL),
  ('eun01', 1, 'y', @b, @e, @b, @e, '级别', 'empdynamic', 2, NULL),
  ('eun01', 2, 'y', @b, @e, @b, @e, '级别', 'empdynamic', 3, NULL),
  ('kh_year', 0, 'y', @b, @e, @b, @e, '年度', 'Ext_kh', 0, NULL),
  ('kh_code', 0, 'y', @b, @e, @b, @e, '考核结果', 'Ext_kh', 5, NULL);

-- Scope 31 "查询全部": no condition, every employee type; reads the data fields except eua00 (purview 2 = 查询).
INSERT INTO Scope (scope_id, scope_name, scope_desc) VALUES (31, '查询全部', '全部人员 (查询)');
INSERT INTO ScopeEtype VALUES (31, 0, '*');
INSERT INTO FieldPurview VALUES ('eua01', 0, 31, 2, 2), ('euc01', 0, 31, 2, 2), ('eun00', 0, 31, 2, 2),
  ('eun01', 0, 31, 2, 2), ('Ext_kh', 0, 31, 2, 2);

-- A saved query: 人员工资.
INSERT INTO querydefine VALUES ('6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11', '人员工资', 0, 1, '', @b, @e);
INSERT INTO QueryEtype VALUES ('6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11', 0, '*');
INSERT INTO queryinstance VALUES ('6a0c2f4e-1b7d-4c55-9e21-3f5b8d0a7c11', 'b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70',
  '', NULL, NULL, '', 'emp_id', 'admin', '', @b, @e, @b, @e);
INSERT INTO queryitem VALUES ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 0, 'emp_id', '人员ID', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 1, 'emp_name', '姓名', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 2, 'dept_id', '单位', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 3, 'sec_id', '部门', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 4, 'etype_id', '人员类型', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 5, 'eua01', '级别工资', 0, NULL, 1),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 6, 'euc01', '职务', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 7, 'eun00', '档次', 0, NULL, 0),
  ('b2d4e6f8-0a1c-4e3f-8b5d-7c9e1f3a5b70', 8, 'eun01', '级别', 0, NULL, 0);
