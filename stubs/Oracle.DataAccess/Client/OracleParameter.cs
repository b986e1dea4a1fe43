// Stand-in for the Oracle client's parameters. They are bound by position, ODP.NET's default, so a name need not match its placeholder.
using System.Collections.ObjectModel;
using System.Data;

namespace Oracle.DataAccess.Client
{
	public enum OracleDbType
	{
		Double,
		Object,
		Varchar2
	}

	public class OracleParameter
	{
		public OracleParameter()
		{
		}

		public OracleParameter(string parameterName, OracleDbType oracleDbType)
		{
			ParameterName = parameterName;
			OracleDbType = oracleDbType;
		}

		/// <summary>
		/// This stub leaves OracleDbType at its default, while ODP.NET infers the type from the
		/// value.
		/// </summary>
		public OracleParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public string ParameterName { get; set; }

		public OracleDbType OracleDbType { get; set; }

		public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public string UdtTypeName { get; set; }

		public object Value { get; set; }
	}

	public class OracleParameterCollection : Collection<OracleParameter>
	{
		public new OracleParameter Add(OracleParameter parameter)
		{
			base.Add(parameter);
			return parameter;
		}

		public OracleParameter Add(string parameterName, OracleDbType oracleDbType)
		{
			return Add(new OracleParameter(parameterName, oracleDbType));
		}
	}
}
