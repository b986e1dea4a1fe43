// Stand-in for the Oracle client's transaction, over a SQLite transaction.
using System;
using Microsoft.Data.Sqlite;

namespace Oracle.DataAccess.Client
{
	public class OracleTransaction : IDisposable
	{
		private readonly OracleConnection connection;
		private readonly SqliteTransaction transaction;

		internal OracleTransaction(OracleConnection connection, SqliteTransaction transaction)
		{
			this.connection = connection;
			this.transaction = transaction;
		}

		public void Commit()
		{
			transaction.Commit();
			connection.ActiveTransaction = null;
		}

		public void Rollback()
		{
			transaction.Rollback();
			connection.ActiveTransaction = null;
		}

		public void Dispose()
		{
			transaction.Dispose();
			connection.ActiveTransaction = null;
		}
	}
}
