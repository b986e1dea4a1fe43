// Stand-in for the Oracle client's data adapter: it fills a table from its command's rows.
using System;
using System.Data;

namespace Oracle.DataAccess.Client
{
	public class OracleDataAdapter : IDisposable
	{
		private readonly OracleCommand selectCommand;

		public OracleDataAdapter(OracleCommand selectCommand)
		{
			this.selectCommand = selectCommand;
		}

		public int Fill(DataTable dataTable)
		{
			using (OracleDataReader reader = selectCommand.ExecuteReader(CommandBehavior.Default))
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					// Every column is typed object here, unlike ADO.NET's Fill, which takes each
					// column's type from the reader.
					dataTable.Columns.Add(reader.GetName(i), typeof(object));
				}

				int count = 0;
				for (; reader.Read(); count++)
				{
					object[] values = new object[reader.FieldCount];
					for (int i = 0; i < values.Length; i++)
					{
						values[i] = reader[i];
					}

					dataTable.Rows.Add(values);
				}

				return count;
			}
		}

		public void Dispose()
		{
		}
	}
}
