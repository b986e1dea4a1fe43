// Stand-in for the Oracle client's command: it turns the Oracle forms of the statement that SQLite lacks into SQLite's
// and runs it on the SQLite file that stands in for the database. An anonymous PL/SQL block of SELECT ... INTO and :=
// assignments runs here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
	public class OracleCommand : IDisposable
	{
		/// <summary>
		/// The parameter that the next placeholder of the running statement takes.
		/// </summary>
		private int position;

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
			position = 0;
			string statement = ToSqlite(CommandText);
			if (Regex.IsMatch(statement, @"^\s*(DECLARE|BEGIN)\b", RegexOptions.IgnoreCase))
			{
				RunBlock(statement);
				return -1;
			}

			using (SqliteCommand command = CreateCommand(statement))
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
			position = 0;
			return Query(ToSqlite(CommandText), behavior);
		}

		public void Dispose()
		{
		}

		private OracleDataReader Query(string statement, CommandBehavior behavior)
		{
			using (SqliteCommand command = CreateCommand(statement))
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				return new OracleDataReader(reader, Connection, behavior.HasFlag(CommandBehavior.CloseConnection));
			}
		}

		/// <summary>
		/// Drops the MDSYS. and owner qualifiers, calls SDO_GTYPE and GET_WKB as functions of alias.column, turns a
		/// ROWNUM condition into LIMIT and drops the spatial index type.
		/// </summary>
		private string ToSqlite(string statement)
		{
			statement = Regex.Replace(statement, @"\b(MDSYS|" + Regex.Escape(Connection.UserId) + @")\.", string.Empty, RegexOptions.IgnoreCase);
			statement = Regex.Replace(statement, @"\b(\w+\.\w+)\.SDO_GTYPE\b", "SDO_GTYPE($1)", RegexOptions.IgnoreCase);
			statement = Regex.Replace(statement, @"\b(\w+\.\w+)\.GET_WKB\(\)", "GET_WKB($1)", RegexOptions.IgnoreCase);
			statement = Regex.Replace(statement, @"\s+INDEXTYPE\s+IS\s+SPATIAL_INDEX(\s+PARALLEL)?", string.Empty, RegexOptions.IgnoreCase);
			Match rownum = Regex.Match(statement, @"\s+(WHERE|AND)\s+ROWNUM\s*(<=|=)\s*(\d+)", RegexOptions.IgnoreCase);
			if (rownum.Success)
			{
				statement = statement.Remove(rownum.Index, rownum.Length) + " LIMIT " + rownum.Groups[3].Value;
			}

			return statement;
		}

		/// <summary>
		/// Each :name placeholder outside quotes takes the next parameter in order; a custom object goes in as the
		/// constructor text of its UDT, and an empty string as NULL, as Oracle keeps it.
		/// </summary>
		private SqliteCommand CreateCommand(string statement)
		{
			SqliteCommand command = Connection.Connection.CreateCommand();
			command.Transaction = Connection.ActiveTransaction;
			command.CommandText = Regex.Replace(statement, @"'(?:[^']|'')*'|""[^""]*""|(?<![:\w]):\w+", match =>
			{
				if (match.Value[0] != ':')
				{
					return match.Value;
				}

				OracleParameter parameter = Parameters[position];
				string name = "@p" + position++;
				object value = parameter.Value is IOracleCustomType customObject ? OracleUdt.ToText(Connection, parameter.UdtTypeName, customObject) : parameter.Value;
				command.Parameters.AddWithValue(name, value == null || "".Equals(value) ? DBNull.Value : value);
				return name;
			});
			return command;
		}

		/// <summary>
		/// Runs the statements between BEGIN and END: SELECT ... INTO variables of exactly one row, and assignments to
		/// variables or to output binds. Binds take the parameters in order; output binds come back as OracleDecimal.
		/// </summary>
		private void RunBlock(string block)
		{
			Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			string body = Regex.Match(block, @"\bBEGIN\b(.*)\bEND\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
			foreach (string statement in body.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
			{
				Match select = Regex.Match(statement, @"^SELECT\s+(.+?)\s+INTO\s+(.+?)\s+(FROM\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (select.Success)
				{
					using (OracleDataReader reader = Query("SELECT " + select.Groups[1].Value + " " + select.Groups[3].Value, CommandBehavior.Default))
					{
						if (!reader.Read())
						{
							throw new InvalidOperationException("ORA-01403: no data found");
						}

						string[] names = select.Groups[2].Value.Split(',');
						for (int i = 0; i < names.Length; i++)
						{
							variables[names[i].Trim()] = reader[i];
						}

						if (reader.Read())
						{
							throw new InvalidOperationException("ORA-01422: exact fetch returns more than requested number of rows");
						}
					}

					continue;
				}

				Match assignment = Regex.Match(statement, @"^(:?)(\w+)\s*:=\s*(.+)$", RegexOptions.Singleline);
				object value = Evaluate(assignment.Groups[3].Value.Trim(), variables);
				if (assignment.Groups[1].Length > 0)
				{
					Parameters[position++].Value = new OracleDecimal((decimal)value);
				}
				else
				{
					variables[assignment.Groups[2].Value] = value;
				}
			}
		}

		/// <summary>
		/// A variable, collection.FIRST, collection.NEXT(index) or collection(index).ATTRIBUTE.
		/// </summary>
		private static object Evaluate(string expression, Dictionary<string, object> variables)
		{
			Match match = Regex.Match(expression, @"^(\w+)(?:\((\w+)\))?(?:\.(\w+)(?:\((\w+)\))?)?$");
			object value = variables[match.Groups[1].Value];
			if (match.Groups[2].Success)
			{
				value = ((UdtValue)UdtValue.Parse((string)value)).Arguments[(int)(decimal)variables[match.Groups[2].Value] - 1];
			}

			switch (match.Groups[3].Value.ToUpperInvariant())
			{
				case "":
					return value;
				case "FIRST":
					return 1m;
				case "NEXT":
					return (decimal)variables[match.Groups[4].Value] + 1;
				default:
					return ((UdtValue)value)[match.Groups[3].Value.ToUpperInvariant()];
			}
		}
	}
}
