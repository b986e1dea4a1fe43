// Stand-in for the Oracle client's data reader: it holds the rows that SQLite gave, with numbers as decimal, as NUMBER reads.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Oracle.DataAccess.Client
{
	public class OracleDataReader : IDisposable
	{
		private readonly List<string> names = new List<string>();
		private readonly List<object[]> rows = new List<object[]>();
		private readonly OracleConnection connectionToClose;
		private int current = -1;

		internal OracleDataReader(SqliteDataReader reader, OracleConnection connectionToClose)
		{
			this.connectionToClose = connectionToClose;
			for (int i = 0; i < reader.FieldCount; i++)
			{
				names.Add(reader.GetName(i));
			}

			while (reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				for (int i = 0; i < row.Length; i++)
				{
					row[i] = ToOracleValue(reader.GetValue(i));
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
			connectionToClose?.Close();
		}

		public void Dispose()
		{
			Close();
		}

		private static object ToOracleValue(object value)
		{
			switch (value)
			{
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
