// Stand-in for the host GIS library's feature source types that the wrapper takes and returns.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ThinkGeo.MapSuite.Core
{
	public class FeatureSourceColumn
	{
		public FeatureSourceColumn(string columnName, string typeName, int maxLength)
		{
			ColumnName = columnName;
			TypeName = typeName;
			MaxLength = maxLength;
		}

		public string ColumnName { get; }

		public string TypeName { get; }

		public int MaxLength { get; }
	}

	public class TransactionBuffer
	{
		public Dictionary<string, Feature> AddBuffer { get; } = new Dictionary<string, Feature>();

		public Collection<string> DeleteBuffer { get; } = new Collection<string>();

		public Dictionary<string, Feature> EditBuffer { get; } = new Dictionary<string, Feature>();
	}

	public class TransactionResult
	{
		public int TotalSuccessCount { get; set; }

		public int TotalFailureCount { get; set; }

		public Dictionary<string, string> FailureReasons { get; } = new Dictionary<string, string>();
	}

	public class ExecutingSqlStatementOracleFeatureSourceEventArgs : EventArgs
	{
		public ExecutingSqlStatementOracleFeatureSourceEventArgs(string sqlStatement, ExecutingSqlStatementType executingSqlStatementType)
		{
			SqlStatement = sqlStatement;
			ExecutingSqlStatementType = executingSqlStatementType;
		}

		public string SqlStatement { get; set; }

		public ExecutingSqlStatementType ExecutingSqlStatementType { get; }
	}
}
