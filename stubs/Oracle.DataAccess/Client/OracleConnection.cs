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
		public OracleConnection(string connectionString)
		{
			DbConnectionStringBuilder settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
			UserId = settings.TryGetValue("User Id", out object user) ? user.ToString().ToUpperInvariant() : string.Empty;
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

		public void Open()
		{
			Connection.Open();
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
