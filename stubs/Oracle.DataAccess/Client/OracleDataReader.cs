// Stand-in for the Oracle client's data reader: it holds the rows that SQLite gave, with numbers as decimal, as NUMBER
// reads, and a stored object, such as a geometry, as the class mapped to its type. As in Oracle, it fetches no row once
// its connection is closed.
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
	public class OracleDataReader : IDisposable
	{
		private readonly List<string> names = new List<string>();
		private readonly List<object[]> rows = new List<object[]>();
		private readonly OracleConnection connection;
		private readonly bool closeConnection;
		private int current = -1;

		internal OracleDataReader(SqliteDataReader reader, OracleConnection connection, bool closeConnection)
		{
			this.connection = connection;
			this.closeConnection = closeConnection;
			for (int i = 0; i < reader.FieldCount; i++)
			{
				names.Add(reader.GetName(i));
			}

			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				for (int i = 0; i < row.Length; i++)
				{
					row[i] = ToOracleValue(reader.GetValue(i), reader.GetDataTypeName(i));
				}

				rows.Add(row);
			}
		}

		public int FieldCount
		{
			get { return names.Count; }
		}

		public object this[int i]
		{
			get { return rows[current][i]; }
		}

		public object this[string name]
		{
			get { return this[names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))]; }
		}

		public bool Read()
		{
			if (connection.State != ConnectionState.Open)
			{
				throw new InvalidOperationException("Connection must be open for this operation");
			}

			return ++current < rows.Count;
		}

		public object GetValue(int i)
		{
			return this[i];
		}

		public string GetName(int i)
		{
			return names[i];
		}

		public bool IsDBNull(int i)
		{
			return this[i] == DBNull.Value;
		}

		public void Close()
		{
			if (closeConnection)
			{
				connection.Close();
			}
		}

		public void Dispose()
		{
			Close();
		}

		private object ToOracleValue(object value, string declaredType)
		{
			switch (value)
			{
				case string text when UdtValue.ObjectTypes.ContainsKey(declaredType.ToUpperInvariant()):
					return OracleUdt.FromText(connection, text);
				case long integer:
					return (decimal)integer;
				case double real:
					return (decimal)real;
				default:
					return value;
			}
		}
	}
}
