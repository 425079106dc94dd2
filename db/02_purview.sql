-- Scopes, field and object permissions (Salary/Purview), employee types and their selections.
CREATE TABLE Scope (
  scope_id INT NOT NULL PRIMARY KEY,
  scope_name VARCHAR(50) NULL,
  scope_desc VARCHAR(200) NULL,
  login_var1 VARCHAR(50) NULL, login_disp1 VARCHAR(50) NULL, login_datatype1 VARCHAR(20) NULL,
  login_var2 VARCHAR(50) NULL, login_disp2 VARCHAR(50) NULL, login_datatype2 VARCHAR(20) NULL,
  login_var3 VARCHAR(50) NULL, login_disp3 VARCHAR(50) NULL, login_datatype3 VARCHAR(20) NULL,
  login_var4 VARCHAR(50) NULL, login_disp4 VARCHAR(50) NULL, login_datatype4 VARCHAR(20) NULL,
  scope_condition TEXT NULL
);
-- Employee-type selection of a scope (Salary.Common.Etype.EtypeSelection.SaveToDB): one row per item.
CREATE TABLE ScopeEtype (
  scope_id INT NOT NULL,
  etype_id INT NOT NULL,
  style VARCHAR(10) NOT NULL DEFAULT '',
  PRIMARY KEY (scope_id, etype_id, style)
);
CREATE TABLE FieldPurview (
  field_name VARCHAR(100) NOT NULL,
  etype_id INT NOT NULL,
  scope_id INT NOT NULL,
  read_purview INT NULL,
  write_purview INT NULL,
  PRIMARY KEY (field_name, etype_id, scope_id)
);
CREATE TABLE fldConfig (
  fld_name VARCHAR(100) NOT NULL,
  etype INT NOT NULL,
  fld_inuse CHAR(1) NOT NULL DEFAULT 'y',
  bgn_date DATETIME NOT NULL,
  end_date DATETIME NOT NULL,
  implement_date DATETIME NOT NULL,
  disable_date DATETIME NOT NULL
);
CREATE TABLE CommonPurview (
  id INT NOT NULL,
  scope_id INT NOT NULL,
  p1 INT NULL,
  PRIMARY KEY (id, scope_id)
);
-- Employee types (EtypeHelper reads all of them; 0, the common type, is implied).
CREATE TABLE IF NOT EXISTS etypes (
  etype_id INT NOT NULL PRIMARY KEY,
  etype_name VARCHAR(50) NULL
);

INSERT IGNORE INTO etypes VALUES (1, '在职'), (2, '离退休');
INSERT INTO Scope (scope_id, scope_name, scope_desc, login_var1, login_disp1, login_datatype1, scope_condition)
  VALUES (1, '单位', '本单位的人员', 'LimitedDeptID', '单位', 'int', 'dept_id=$1');
INSERT INTO ScopeEtype VALUES (1, 0, '*');
INSERT INTO fldConfig VALUES
  ('eua00', 1, 'y', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
  ('eua00', 2, 'y', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31'),
  ('dfa01', 0, 'y', '2000-01-01', '9999-12-31', '2000-01-01', '9999-12-31');
INSERT INTO FieldPurview VALUES ('eua00', 1, 1, 2, 1);
