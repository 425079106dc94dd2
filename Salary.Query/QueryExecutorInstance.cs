/*
 * Turns a stored QueryInstance into one SQL statement, runs it and wraps the rows in a
 * QueryResult. GetSql assembles the select, from, where, group, having and order pieces,
 * registering clauses with a TableClause that works out tables, joins and time and version
 * conditions. It builds nothing when PurviewManager reports unreadable fields, and leaves their
 * descriptions in PurviewLack instead. Built SQL is cached in a field, so changes to Distinct or
 * the items after the first successful call have no effect. ExecuteSingle loads item details if
 * needed, resolves enum data through SetEnum and fills a DataSet whole or by page. An optional
 * extension table joins in as the derived table ext, whose rows ExtTableString chooses.
 */
using System;
using System.Text.RegularExpressions;
using System.Data;

using Fetch.Common;

using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.Expression;
using Salary.Common.DataSqlHelper;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.Common.Enum;

using Salary.Purview;

using Salary.DataAccess;
using Salary.DataConfig.Field;

using Salary.Query.DataAccess;

namespace Salary.Query
{
	[Serializable]
	public class QueryExecutorInstance : IQueryObject
	{
		/// <summary>
		/// Set by GetSql only when some fields may not be read; holds the formatted list of those
		/// fields.
		/// </summary>
		private string[] _PurviewLack;
		public string[] PurviewLack 
		{
			get { return _PurviewLack; }
			set { _PurviewLack = value; }
		}

		private QueryInstance queryInstance;
		public QueryInstance QueryInstance { get { return queryInstance; } }
		private RuntimeInfo runtimeInfo;
		public RuntimeInfo _RuntimeInfo
		{
			get { return runtimeInfo; }
			set { runtimeInfo = value; }
		}

		/// <summary>
		/// Etype selection used both in the read permission check and as an etype_id filter in the
		/// where clause.
		/// </summary>
		private EtypeSelection ES;
		/// <summary>
		/// Adds distinct to the select list, but is read only while the SQL is first built.
		/// </summary>
		public bool Distinct = false;
		public QueryExecutorInstance( QueryInstance qi, RuntimeInfo rif, string queryName, EtypeSelection es )
		{
			queryInstance = qi;
			runtimeInfo = rif;
			ES = es;
			// The query name is written onto the passed QueryInstance itself.
			qi.QueryName = queryName;
		}
		/// <summary>
		/// Cache of the built statement; a non-empty value is returned as is by later GetSql calls.
		/// </summary>
		private string sql;
		public string GetSql( Context _Context )
		{
			ExtTable extTable = null;
			// The ExtTable is built before the cache check, so every call constructs it even when
			// cached SQL is returned. Its name is added to the fields checked for read permission.
			if( queryInstance.ExtTable != "" )
				extTable = new ExtTable( queryInstance.ExtTable, _Context );

			if ( sql != "" && sql != null )
				return sql;

			string select	= "";
			string from		= "";
			WhereBuilder where = new WhereBuilder();
			string having	= "";
			string order	= "";
			string group	= "";
			
			TableClause fullTable = new TableClause();

			select += "select ";
			if(Distinct)
				select += "distinct ";
			for( int i=0; i<queryInstance.Items.Count; i++ )
			{
				if ( i>0 )
					select += ',';
				select += queryInstance.Items[i].Expression.ToSql( _Context );
			}
			// The select, where and having text is registered with fullTable before
			// FromTableString runs, so tables named in those clauses reach the from list.
			fullTable.AddTable( select );
			DataFieldCollection dfc = FieldFilter.RelatedFields( select );

			if( queryInstance.ExtTable != "" )
				dfc.Add( new DataField( extTable.TableName, "" ) );

			// CanRead returns the fields in dfc that the runtime scope may not read for the
			// combined etypes; any entry stops the build.
			FieldPurview[] fp = PurviewManager.CanRead( runtimeInfo.Scope, dfc, runtimeInfo.EC.And( ES.AllEtypes ), _Context );

			if ( fp.Length >0 )
			{
				TimeScope ts =new TimeScope(_Context);
				// Copies each field's description onto its purview entry before FieldPurviewString
				// formats the list.
				for( int i=0; i<fp.Length; i++ )
				{
					Field f = FieldDictionary.GetField( fp[i].Field, fp[i].Etype, ts, _Context );
					if ( f!=null )
						fp[i].Field.FieldDesc = f.FieldDesc;
				}
				PurviewLack = PurviewManager.FieldPurviewString( fp, 'r' );
				// Returns null, not an empty string, and leaves sql uncached.
				return null;
			}

			where.AddAnd( queryInstance.Where.ToSql( _Context ) );
			where.AddAnd( runtimeInfo.Clause(_Context) );

			// The "*0" selection is compared through its string form; only a different selection
			// adds an etype_id in (...) condition.
			if ( ES.AllEtypes.ToString() != new EtypeSelection( "*0" ).AllEtypes.ToString() )
				where.AddAnd( DataField.EtypeID.FieldName+" in ("+ES.AllEtypes.ToString()+")" );

			if( queryInstance.ExtTable != "" )
				where.AddAnd( "ext.emp_id = emp_id" );

			fullTable.AddTable( where.ToString() );

			if ( queryInstance.Having!=null && queryInstance.Having.Exp.Trim()!="" )
			{
				having += " having ";
				having += queryInstance.Having.Exp;
			}
			fullTable.AddTable( having );
			
			from += " from ";
			from += fullTable.FromTableString( _RuntimeInfo.Time, _Context );

			string extString = ExtTableString( _Context );
			if ( extString!="" )
				from += ","+extString;

			// When no group expression is stored, GetGroup is asked to produce one before it is
			// read.
			if ( queryInstance.Group==null || queryInstance.Group.Exp=="" )
				queryInstance.GetGroup( _Context );

			if ( queryInstance.Group!=null && queryInstance.Group.Exp!="" )
				group = queryInstance.Group.Exp;

			if ( group != "" )
				group = " group by "+group;

			if ( queryInstance.Order!=null && queryInstance.Order!=null && queryInstance.Order.Trim()!="" )
			{
				order += " order by ";
				order += queryInstance.Order;
			}

			// Join, time and version conditions are appended to where after the from list is
			// built; they are not registered through fullTable.AddTable.
			string join = fullTable.BuildRelationSql();
			where.AddAnd( join );
			where.AddAnd( fullTable.BuildTimeSql( runtimeInfo.Time, _Context ) );
			where.AddAnd( fullTable.BuildVersionSql( runtimeInfo.Time, _Context ) );

			sql=select+from+where.EndString()+group+having+order;

			// AttechFieldPrefix runs over the whole assembled statement before it is cached and
			// returned.
			sql = fullTable.AttechFieldPrefix( sql );
			return sql;
		}

		public QueryResult ExecuteSingle( Context _Context )
		{
            // Items are loaded lazily; a query that still has no items after loading yields null.
            if (queryInstance.Items.Count == 0)
            {
                QueryInstanceDataAccess.LoadDetail(queryInstance, _Context);
                if (queryInstance.Items.Count == 0)
                    return null;
            }
			// SetEnum runs before the SQL is built so the items carry enum data when the
			// QueryResult is made.
			SetEnum( _Context );

            DataSet ds = new DataSet();

            IDbCommand dc = _Context.GetCommand();

			dc.CommandText = GetSql( _Context );
			// An empty statement returns null, and so does a Fill reporting zero, so callers get
			// null instead of an empty result.
			if ( dc.CommandText =="" )
				return null;

            // 执行操作
            if (_Context.db.Fill(dc, ds) == 0)
                return null;

            QueryResult qr = new QueryResult( queryInstance, ds.Tables[0] );

			return qr;
		}
		public QueryResult ExecuteSingle( Context _Context, int from, int count )
		{
			// A from value of -1 means no paging.
			if ( from == -1 )
				return	ExecuteSingle( _Context );

            if (queryInstance.Items.Count == 0)
            {
                QueryInstanceDataAccess.LoadDetail(queryInstance, _Context);
                if (queryInstance.Items.Count == 0)
                    return null;
            }
			SetEnum( _Context );

            DataSet ds = new DataSet();
            IDbCommand dc = _Context.GetCommand();

			dc.CommandText = GetSql( _Context );
			if ( dc.CommandText =="" )
				return null;

            // 执行操作
            if (_Context.db.Fill(dc, ds, from, count, "Result") == 0)
                return null;

            //  查询结果
            QueryResult qr = new QueryResult( queryInstance, ds.Tables[0] );

			return qr;
		}

		/// <summary>
		/// Returns "" when no extension table is set; otherwise a derived table aliased ext. Each
		/// version filters on the runtime time version for alias a and on ExtTableCondition.
		/// </summary>
		private string ExtTableString( Context context )
		{
			if ( queryInstance.ExtTable==null || queryInstance.ExtTable=="" )
				return "";

			string timeWhere = runtimeInfo.Time.TableVersionString( "a", context );
			string extString = "";

			// "all" keeps every extension row valid for the time version that also meets the
			// condition.
			if ( queryInstance.ExtTableDirector == "all" )
			{
				string cond = queryInstance.ExtTableCondition.ToSql( context );
				if ( cond!="" )
					cond = " and ( "+cond+" )";
				extString = " ( select * from Ext_"+
					queryInstance.ExtTable+
					" as a where "+timeWhere+cond+
					" ) as ext";
				return extString;
			}
			else
			{
				//最后一项的加减符号。
				string aggregate="max";
				string stepCompare="<";
				string rowCompare=">=";

				// "last" and "first" keep one row, "top" keeps the last N and "bottom" the first
				// N. Any other value keeps the defaults, which match "top".
				if ( queryInstance.ExtTableDirector == "last" )
				{
					aggregate = "max";
					stepCompare = "<";
					rowCompare = "=";
				}
				if ( queryInstance.ExtTableDirector == "first" )
				{
					aggregate = "min";
					stepCompare = ">";
					rowCompare = "=";
				}
				if ( queryInstance.ExtTableDirector == "top" )
				{
					aggregate = "max";
					stepCompare = "<";
					rowCompare = ">=";
				}
				if ( queryInstance.ExtTableDirector == "bottom" )
				{
					aggregate = "min";
					stepCompare = ">";
					rowCompare = "<=";
				}


				// The base subquery gives each employee's max (or min) sort_index, and each extra
				// pass takes the next lower (or higher) one. With sort_index 1 to 5, max and an
				// ExtTableRowCount of 3, p goes 5, 4, 3. "top" then keeps rows >= 3 (3, 4, 5),
				// while "last" keeps only 3. An employee with fewer than N rows has no p row and
				// gets no ext rows. A count of 1 or less uses the base subquery alone.
				string select = "( select a.emp_id , "+aggregate+"(a.sort_index) as sort_index from Ext_"+
					queryInstance.ExtTable
					+" a where "+timeWhere+" group by a.emp_id ) as p";

				for ( int i=1; i<queryInstance.ExtTableRowCount; i++ )
					select = "( select a.emp_id , "+aggregate+"(a.sort_index) as sort_index from Ext_"+
						queryInstance.ExtTable
						+" a ,"+select
						+" where "+timeWhere+" and a.emp_id = p.emp_id and a.sort_index "+stepCompare+" p.sort_index group by a.emp_id) as p";

				string cond = queryInstance.ExtTableCondition.ToSql( context );
				if ( cond!="" )
					cond = " and ( "+cond+" )";

				extString = " ( select a.* from "+
					"Ext_"+queryInstance.ExtTable
					+" as a,"+select
					+" where "+timeWhere+" and a.emp_id = p.emp_id and a.sort_index "+rowCompare+" p.sort_index "+cond+" ) as ext";

				return extString;
			}
		}

		private void SetEnum( Context context )
		{
			// The default "*0" selection is replaced by the query's ES once the query is found by
			// its id.
			EtypeSelection qes = new EtypeSelection( "*0" );
			
			if ( queryInstance.Query == null )
				queryInstance.Query = QueryDataAccess.SearchById( queryInstance.QueryID, context );
			
			if ( queryInstance.Query != null )
				qes = queryInstance.Query.ES;

			for( int i=0; i<queryInstance.Items.Count; i++ )
			{
				QueryItem qi = queryInstance.Items[i];

				if ( qi.Enum != null )
					continue;

				DataField df = new DataField( qi.Expression.Exp, "" );
				if ( !df.IsExt && !df.IsFix )
				{
					// Dictionary and enum lookups use a cloned context, and the field is looked up
					// with the first etype of the selection.
					Context _context = context.Clone();
					Field field = FieldDictionary.GetField( df, qes.AllEtypes[0], new TimeScope(_context), _context );
					if ( field!=null )
					{
						qi.EnumID = field.EnumID;
						qi.EnumField = field.EnumField;
					}
					if ( qi.EnumID>0 && qi.Enum == null )
						qi.Enum = EnumDataAccess.GetEnumByID( qi.EnumID, _context ) ;

					// EnumID -1 builds a department enum and -2 a section enum from the time
					// scope. Sections are also keyed by dept_id.
					if ( qi.EnumID==-1 && qi.Enum == null )
						qi.Enum = new DepartmentEnum( new TimeScope(_context), _context );

					if ( qi.EnumID==-2 && qi.Enum == null )
					{
						qi.Enum = new SectionEnum( new TimeScope(_context), _context );
						qi.EnumField = "dept_id";
					}
				}

				// Extension items only get EnumID and EnumField, matched by name with or without
				// the "ext." prefix. There is no break, so the last matching field wins.
				if ( df.IsExt && queryInstance.ExtTable!="" && queryInstance.ExtTable!=null )
				{
					ExtTable et = new ExtTable( queryInstance.ExtTable, context );
					for ( int j=0; j<et.Fields.Count; j++ )
						if ( et.Fields[j].Name == qi.Expression.Exp || "ext."+et.Fields[j].Name == qi.Expression.Exp )
						{
							qi.EnumID = et.Fields[j].EnumID;
							qi.EnumField = et.Fields[j].EnumField;
						}
				}
			}
			// The second pass links each item to the index of the item holding its EnumField
			// value, matched with or without "ext."; the first match wins. Items already linked
			// are skipped, and those without a match keep their old index.
			for( int i=0; i<queryInstance.Items.Count; i++ )
			{
				if ( queryInstance.Items[i].EnumFieldIndex>=0 )
					continue;
				if ( queryInstance.Items[i].EnumField!="" )
				{
					for ( int j=0; j<queryInstance.Items.Count; j++ )
						if ( queryInstance.Items[j].Expression.Exp == queryInstance.Items[i].EnumField
							|| queryInstance.Items[j].Expression.Exp == "ext."+queryInstance.Items[i].EnumField )
						{
							queryInstance.Items[i].EnumFieldIndex = j;
							break;
						}
				}
			}
		}
		public QueryResultCollection Execute( Context _Context, int from, int count )
		{
			// The collection stays empty when ExecuteSingle returns null.
			QueryResultCollection qrc = new QueryResultCollection();

			QueryResult qr = ExecuteSingle( _Context, from, count );
			if( qr!=null )
			qrc.AddItem( qr );

			return qrc;
		}

	}

}
