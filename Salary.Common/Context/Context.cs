/*
 * Gives each access a context that pairs the logged-on account with a ContextDb. The ContextDb
 * runs positional-parameter SQL against the "Salary" connection string. Outside a transaction each
 * statement opens its own connection and closes it when done, and a reader closes its connection
 * when the reader is closed. BeginTrans opens one connection held by the context, and every
 * statement runs on it inside the transaction until Commit or Rollback. Close releases that
 * connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Web.UI;
using MySqlConnector;

namespace Salary.Common.Context
{
	/// <summary>
	/// 一次访问的上下文: 登录账户与数据库连接.
	/// </summary>
	public class Context
	{
		private LogonBase _Logon;
		/// <summary>
		/// Each Context creates its own ContextDb, so Clone gives separate connection, reader and
		/// transaction state.
		/// </summary>
		private ContextDb _db = new ContextDb();

		protected Context(LogonBase logon)
		{
			_Logon = logon;
		}

		public LogonBase Logon
		{
			get { return _Logon; }
		}

		public ContextDb db
		{
			get { return _db; }
		}

		/// <summary>
		/// 最后一次 ExecuteReader 打开的读取器.
		/// </summary>
		public IDataReader Reader
		{
			// Only one reader is tracked. A later ExecuteReader closes the previous one first.
			get { return _db.Reader; }
		}

		public IDbTransaction Transaction
		{
			get { return _db.Transaction; }
		}

		/// <summary>
		/// 执行 sql; values 依次为其参数 @0, @1, ...
		/// </summary>
		public object ExecuteScalar(string sql, params object[] values)
		{
			return _db.ExecuteScalar(sql, values);
		}

		public void ExecuteReader(string sql, params object[] values)
		{
			_db.ExecuteReader(sql, values);
		}

		public void ExecuteNonQuery(string sql, params object[] values)
		{
			_db.ExecuteNonQuery(sql, values);
		}

		public IDbCommand GetCommand()
		{
			return _db.GetCommand();
		}

		/// <summary>
		/// 同一登录账户的独立上下文, 有自己的连接.
		/// </summary>
		public Context Clone()
		{
			return new Context(_Logon);
		}

		public void Close()
		{
			_db.Close();
		}

		public void BeginTrans()
		{
			_db.BeginTrans();
		}

		public void Commit()
		{
			_db.Commit();
		}

		public void Rollback()
		{
			_db.Rollback();
		}
	}

	/// <summary>
	/// 系统自己的上下文, 没有登录账户.
	/// </summary>
	public class SystemContext : Context
	{
		public SystemContext(object owner) : base(null)
		{
		}

		public SystemContext(object owner, bool readOnly) : base(null)
		{
		}
	}

	/// <summary>
	/// 页面的上下文: 登录账户取自会话的 "Logon".
	/// </summary>
	public class WebContext : Context
	{
		public const string LogonKey = "Logon";

		/// <summary>
		/// A missing session entry gives a null account. A session value of another type makes the
		/// cast throw.
		/// </summary>
		public WebContext(Page page) : base((LogonBase)page.Session[LogonKey])
		{
		}

		public WebContext(Page page, bool readOnly) : this(page)
		{
		}
	}

	/// <summary>
	/// 给定登录账户的上下文.
	/// </summary>
	public class LogonContext : Context
	{
		public LogonContext(LogonBase logon, bool readOnly) : base(logon)
		{
		}
	}

	/// <summary>
	/// 数据库连接: connectionStrings 的 "Salary" (MariaDB).
	/// </summary>
	public class ContextDb
	{
		private MySqlConnection _Connection;
		private MySqlTransaction _Transaction;
		private IDataReader _Reader;

		public string DbConnectString
		{
			get { return ConfigurationManager.ConnectionStrings["Salary"].ConnectionString; }
		}

		internal IDataReader Reader
		{
			get { return _Reader; }
		}

		internal IDbTransaction Transaction
		{
			get { return _Transaction; }
		}

		private MySqlConnection Connection
		{
			get
			{
				// The connection is opened lazily on first use and kept until Close. Only
				// GetCommand and BeginTrans reach it.
				if (_Connection == null)
				{
					_Connection = new MySqlConnection(DbConnectString);
					_Connection.Open();
				}
				return _Connection;
			}
		}

		/// <summary>
		/// 本上下文连接上的命令 (事务中的读取器先关闭, 一个连接上同时只能有一个读取器).
		/// </summary>
		internal IDbCommand GetCommand()
		{
			// Outside a transaction, any open reader is on its own connection and is left open.
			if (_Transaction != null)
				CloseReader();
			MySqlCommand command = Connection.CreateCommand();
			command.Transaction = _Transaction;
			return command;
		}

		/// <summary>
		/// sql 的命令, values 依次为参数 @0, @1, ...: 在 connection 上, 没有时在本上下文 (事务) 的连接上.
		/// </summary>
		private MySqlCommand Command(string sql, object[] values, MySqlConnection connection = null)
		{
			MySqlCommand command = connection == null ? (MySqlCommand)GetCommand() : connection.CreateCommand();
			command.CommandText = sql;
			// Parameters are named by position: values {42, "x"} bind @0=42 and @1="x", so the SQL
			// must use those names.
			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@" + i, values[i]);
			return command;
		}

		/// <summary>
		/// 事务之外的语句各用连接池里的一个连接, 语句完成 (读取器关闭) 时交还, 不占住连接.
		/// </summary>
		private MySqlConnection Open()
		{
			MySqlConnection connection = new MySqlConnection(DbConnectString);
			connection.Open();
			return connection;
		}

		private void CloseReader()
		{
			if (_Reader != null && !_Reader.IsClosed)
				_Reader.Close();
		}

		internal object ExecuteScalar(string sql, object[] values)
		{
			if (_Transaction != null)
				return Command(sql, values).ExecuteScalar();
			// The using block closes this statement's connection as soon as the scalar has been
			// read.
			using (MySqlConnection connection = Open())
				return Command(sql, values, connection).ExecuteScalar();
		}

		internal void ExecuteReader(string sql, object[] values)
		{
			// Closing the previous reader here also closes the connection it was opened on,
			// because that reader used CloseConnection.
			CloseReader();
			if (_Transaction != null)
				_Reader = Command(sql, values).ExecuteReader();
			else
			{
				MySqlConnection connection = Open();
				try
				{
					// CloseConnection ties the connection to the reader, so the caller must close
					// Reader to release it.
					_Reader = Command(sql, values, connection).ExecuteReader(CommandBehavior.CloseConnection);
				}
				catch
				{
					// If the command fails, no reader owns the connection, so it is closed here
					// before the exception is rethrown.
					connection.Close();
					throw;
				}
			}
		}

		internal void ExecuteNonQuery(string sql, object[] values)
		{
			if (_Transaction != null)
			{
				Command(sql, values).ExecuteNonQuery();
				return;
			}
			using (MySqlConnection connection = Open())
				Command(sql, values, connection).ExecuteNonQuery();
		}

		public int Fill(IDbCommand command, DataSet dataSet)
		{
			// The command must be a MySqlCommand, such as one from GetCommand. Any other
			// IDbCommand makes the cast throw.
			return new MySqlDataAdapter((MySqlCommand)command).Fill(dataSet);
		}

		public int Fill(IDbCommand command, DataSet dataSet, int startRecord, int maxRecords, string srcTable)
		{
			return new MySqlDataAdapter((MySqlCommand)command).Fill(dataSet, startRecord, maxRecords, srcTable);
		}

		internal void BeginTrans()
		{
			// The transaction runs on the context's lasting connection, which is opened here if
			// needed.
			_Transaction = Connection.BeginTransaction();
		}

		internal void Commit()
		{
			// Commit and Rollback need a prior BeginTrans. Both clear the field, so later
			// statements go back to using a connection per statement.
			_Transaction.Commit();
			_Transaction = null;
		}

		internal void Rollback()
		{
			_Transaction.Rollback();
			_Transaction = null;
		}

		internal void Close()
		{
			CloseReader();
			if (_Connection != null)
				_Connection.Close();
			_Connection = null;
		}

		/// <summary>
		/// 值的 SQL 常量: 文本加引号并把 ' 双写, 数值原样, 布尔 1/0, 日期 'yyyy-MM-dd HH:mm:ss', null 为 null.
		/// </summary>
		public string DBString(object value)
		{
			if (value == null)
				return "null";
			// The checks run in order, so bool is handled before the IConvertible branch, which
			// would otherwise render it as True or False.
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
			// Numbers use the invariant culture, so 1234.5m gives 1234.5 whatever the server
			// culture is. Strings and chars fall through to quoting, so it's becomes 'it''s'.
			if (value is IConvertible && !(value is string) && !(value is char))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			return "'" + value.ToString().Replace("'", "''") + "'";
		}
	}
}
