// Stand-in for the Oracle client's connection: it opens the SQLite file that stands in for the database.
// Connection string: Data Source=<path of the SQLite file>;User Id=<user> (a Password is accepted and not checked).
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Oracle.DataAccess.Client
{
	public class OracleConnection : IDisposable
	{
		/// <summary>
		/// The data dictionary views that the wrapper reads, with names in upper case as Oracle keeps them, over the
		/// SQLite schema, and the USER_SDO_GEOM_METADATA table that the caller fills as in Oracle.
		/// </summary>
		private const string DataDictionary =
			"CREATE TABLE IF NOT EXISTS main.USER_SDO_GEOM_METADATA (TABLE_NAME VARCHAR2(32), COLUMN_NAME VARCHAR2(1024), DIMINFO SDO_DIM_ARRAY, SRID NUMBER);" +
			"CREATE TEMP VIEW DUAL AS SELECT ORACLE_USER() AS USER;" +
			"CREATE TEMP VIEW ALL_TAB_COLUMNS AS SELECT ORACLE_USER() AS OWNER, UPPER(t.name) AS TABLE_NAME, UPPER(c.name) AS COLUMN_NAME, " +
			"UPPER(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END) AS DATA_TYPE, " +
			"CASE WHEN instr(c.type, '(') > 0 THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) ELSE 0 END AS DATA_LENGTH " +
			"FROM main.sqlite_master t, pragma_table_info(t.name) c WHERE t.type = 'table';" +
			"CREATE TEMP VIEW USER_TAB_COLS AS SELECT * FROM ALL_TAB_COLUMNS;" +
			"CREATE TEMP VIEW ALL_SDO_GEOM_METADATA AS SELECT ORACLE_USER() AS OWNER, TABLE_NAME, COLUMN_NAME, DIMINFO, SRID FROM main.USER_SDO_GEOM_METADATA;" +
			"CREATE TEMP VIEW USER_SDO_INDEX_INFO AS SELECT UPPER(i.name) AS INDEX_NAME, UPPER(i.tbl_name) AS TABLE_NAME " +
			"FROM main.sqlite_master i, pragma_index_info(i.name) k, pragma_table_info(i.tbl_name) c " +
			"WHERE i.type = 'index' AND c.name = k.name AND UPPER(c.type) = 'SDO_GEOMETRY';";

		public OracleConnection(string connectionString)
		{
			DbConnectionStringBuilder settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
			UserId = ((string)settings["User Id"]).ToUpperInvariant();
			Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)settings["Data Source"], Pooling = false }.ToString());
		}

		public ConnectionState State
		{
			get { return Connection.State; }
		}

		internal string UserId { get; }

		internal SqliteConnection Connection { get; }

		/// <summary>
		/// As in Oracle, a command runs in its connection's open transaction.
		/// </summary>
		internal SqliteTransaction ActiveTransaction { get; set; }

		/// <summary>
		/// Opens the SQLite file and gives the connection the user, the data dictionary and the SQL functions of Oracle
		/// Spatial.
		/// </summary>
		public void Open()
		{
			Connection.Open();
			Connection.CreateFunction("ORACLE_USER", () => UserId);
			OracleSpatial.Register(Connection);
			using (SqliteCommand command = Connection.CreateCommand())
			{
				command.CommandText = DataDictionary;
				command.ExecuteNonQuery();
			}
		}

		public OracleTransaction BeginTransaction()
		{
			ActiveTransaction = Connection.BeginTransaction();
			return new OracleTransaction(this, ActiveTransaction);
		}

		public void Close()
		{
			Connection.Close();
		}

		public void Dispose()
		{
			Connection.Dispose();
		}
	}
}
