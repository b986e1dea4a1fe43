// Stand-in for the Oracle client's command: it runs the statement on the SQLite file that stands in for the database.
using System;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.DataAccess.Client
{
	public class OracleCommand : IDisposable
	{
		public OracleCommand(string commandText, OracleConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public string CommandText { get; set; }

		public OracleConnection Connection { get; set; }

		/// <summary>
		/// Kept as given: the command runs in its connection's open transaction.
		/// </summary>
		public OracleTransaction Transaction { get; set; }

		public int CommandTimeout { get; set; }

		public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

		public void Prepare()
		{
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand command = CreateCommand())
			{
				return command.ExecuteNonQuery();
			}
		}

		public object ExecuteScalar()
		{
			using (OracleDataReader reader = ExecuteReader(CommandBehavior.Default))
			{
				return reader.Read() ? reader[0] : null;
			}
		}

		/// <summary>
		/// The reader holds all the rows, so the statement is done before the reader is read.
		/// </summary>
		public OracleDataReader ExecuteReader(CommandBehavior behavior)
		{
			using (SqliteCommand command = CreateCommand())
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				return new OracleDataReader(reader, behavior.HasFlag(CommandBehavior.CloseConnection) ? Connection : null);
			}
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Each :name placeholder outside quotes takes the next parameter in order.
		/// </summary>
		private SqliteCommand CreateCommand()
		{
			SqliteCommand command = Connection.Connection.CreateCommand();
			command.Transaction = Connection.ActiveTransaction;
			int position = 0;
			command.CommandText = Regex.Replace(CommandText, @"'(?:[^']|'')*'|""[^""]*""|(?<![:\w]):\w+", match =>
			{
				if (match.Value[0] != ':')
				{
					return match.Value;
				}

				string name = "@p" + position;
				command.Parameters.AddWithValue(name, Parameters[position++].Value ?? DBNull.Value);
				return name;
			});
			return command;
		}
	}
}
