/*
 * Gives map code read and write access to one Oracle Spatial table, turning SDO_GEOMETRY values
 * into WKB-backed Feature objects and turning Feature shapes back into SDO_GEOMETRY objects for
 * inserts and updates. Open must run first, because it fills ownerId, srid and both geometry
 * column names, and nearly every later statement is built from them. Most SQL passes through
 * GetOracleCommand, which may append the filter in whereClause, raises ExecutingSqlStatement so
 * handlers see the text, and binds the command to a connection from GetConnection. In
 * PersistedOpen mode one connection is kept across calls and the cleanup blocks leave it open; in
 * other modes each command's connection is closed after use. CommitTransaction applies a
 * TransactionBuffer as adds, then deletes, then edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Reflection;
using Oracle.DataAccess.Types;
using ThinkGeo.MapSuite.Core;
using Oracle.DataAccess.Client;
using System.Collections.Generic;

namespace OracleApiWrapper
{
	/// <summary>
	/// Wrapper class for Oracle Spatial and Oracle Client API
	/// </summary>
	[Serializable]
	public class OracleApiWrapper
	{
		/// <summary>
		/// Bind name given to the geometry parameter in UpdateFeature, so it matches the
		/// ":geometry" placeholder written into the SET clause.
		/// </summary>
		private const string parameterName = "geometry";
		/// <summary>
		/// Used as a SQL table alias, not as a table: the geometry column is always selected as
		/// alias.column, for example "tableName.GEOM", so it resolves against the feature table
		/// even when the metadata view is joined in.
		/// </summary>
		private const string tableAliasName = "tableName";
		/// <summary>
		/// Alias of mdsys.ALL_SDO_GEOM_METADATA in the bounding box query, whose WHERE clause
		/// filters it by TABLE_NAME.
		/// </summary>
		private const string tableMetaData = "tableMetaData";
		/// <summary>
		/// Selector passed to GetFeaturesByBoundingBox: queryInside picks the SDO_RELATE
		/// ANYINTERACT test, and any other value, such as queryOutside, picks the negated
		/// SDO_FILTER test.
		/// </summary>
		private const int queryInside = 1;
		private const int queryOutside = 2;
		/// <summary>
		/// Geometry column used by bounding box queries, UpdateFeature and GetGeometryColumn, which
		/// GetFeature uses to spot the geometry field. Open sets it along with geometryFieldName,
		/// but SetGeometryFieldName changes only this one.
		/// </summary>
		private string queryGeometryFieldName;

		/// <summary>
		/// Command timeout in seconds, applied to every command GetOracleCommand creates and set
		/// again on some commands before they run.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private int commandTimeout;

		[Obfuscation(Exclude = true)]
		private string connectionString;

		[Obfuscation(Exclude = true)]
		private string featureIdColumn;

		/// <summary>
		/// Geometry column that Open finds holding data. It drives the select lists,
		/// GetFirstGeometryType, the bounding box metadata lookup, inserts and index creation. It
		/// stays empty if Open finds no column whose first row has a geometry.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string geometryFieldName;

		/// <summary>
		/// SRID text read from the spatial metadata. When empty it is sent as SQL NULL in window
		/// queries and left unset on inserts; inserts parse it with int.Parse and updates with
		/// decimal.Parse, so it must hold digits.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string srid;

		[Obfuscation(Exclude = true)]
		private string tableName;

		[Obfuscation(Exclude = true)]
		private string userId;

		/// <summary>
		/// Extra filter appended by GetOracleCommand; its WHERE keyword becomes AND when the
		/// statement already has a WHERE. The constructor sets it to empty, which turns the filter
		/// off.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string whereClause;

		[Obfuscation(Exclude = true)]
		private DatabaseConnectionMode databaseConnectionMode;

		/// <summary>
		/// Schema that owns the table, found by Open. Queries name the table as ownerId + "." +
		/// tableName, so it must be set before they run.
		/// </summary>
		[Obfuscation(Exclude = true)]
		private string ownerId;

		/// <summary>
		/// Connection reused across calls in PersistedOpen mode. It is not serialized, so a
		/// deserialized wrapper starts with null here and GetConnection opens a new one.
		/// </summary>
		[NonSerialized]
		private OracleConnection persistedConnection;

		/// <summary>
		/// Initializes a new instance of the OracleApiWrapper class based on connection parameters.
		/// </summary>
		/// <param name="connectionString">Connection string</param>
		/// <param name="tableName">Table name</param>
		/// <param name="featureIdColumn">FeatureID column</param>
		/// <param name="databaseConnectionMode">Database connection mode</param>
		public OracleApiWrapper(string connectionString, string tableName, string featureIdColumn, DatabaseConnectionMode databaseConnectionMode)
		{
			this.connectionString = connectionString;
			this.tableName = tableName;
			this.featureIdColumn = featureIdColumn;
			// OracleCommand.CommandTimeout counts seconds, so 30000 lets a single command run for
			// more than eight hours before it is cancelled.
			commandTimeout = 30000;
			geometryFieldName = string.Empty;
			whereClause = string.Empty;
			this.databaseConnectionMode = databaseConnectionMode;
		}

		/// <summary>
		/// Occurs when the SQL containing statements for the Oracle regular expressions is being executed.
		/// </summary>
		public event EventHandler<ExecutingSqlStatementOracleFeatureSourceEventArgs> ExecutingSqlStatement;

		/// <summary>
		/// Gets the current user id.
		/// </summary>
		/// <returns>Database's current user ID</returns>
		public string GetCurrentUserId()
		{
			// Uses its own connection rather than GetOracleCommand, so no filter is appended and
			// no ExecutingSqlStatement event is raised. The DUAL query returns one row holding the
			// session's user name.
			string getUserIdStatement = "select user from dual";
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			string userIdResult = string.Empty;

			try
			{
				using (OracleConnection connection = new OracleConnection(connectionString))
				{
					if (connection.State == ConnectionState.Closed)
					{
						connection.Open();
					}

					command = new OracleCommand(getUserIdStatement, connection);
					// CloseConnection ties the connection's lifetime to the reader, so closing the
					// reader also closes the connection.
					dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);

					while (dataReader.Read())
					{
						// Only the first row is read; the result stays an empty string if the
						// query returns no row.
						userIdResult = (string)dataReader[0];
						break;
					}

					dataReader.Close();
					dataReader.Dispose();
					command.Dispose();
					connection.Close();
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}

			return userIdResult;
		}

		/// <summary>
		/// Opens the database underneath this FeatureSource and prepares it for read/write.
		/// </summary>
		public void Open()
		{
			try
			{
				// With an empty connection string the user lookup is skipped, and the next steps
				// are left to fail when they try to connect.
				if (!string.IsNullOrEmpty(connectionString))
				{
					userId = GetCurrentUserId();
				}
			}
			catch (System.IO.FileLoadException ex)
			{
				//If the Oracle.Dataccess gets a wrong version of Oracle.Dataccess.Dll, such as old version, it will throw a FileLoadException.
				throw new Exception("The Oracle Client is not up to date, please install 11.2.0 or later", ex);
			}

			// The owner must be known before the queries below, which filter the dictionary views
			// by it and qualify the table as owner.table.
			ownerId = GetTableOwnerName();
			//the first common geometry column found by SELECT...
			//Notice: we don't parameterize the tableName parameters as we need a valid table name
			//in the FROM clause of the SELECT statement.
			string statement = "SELECT allColumns.COLUMN_NAME, geomMetaData.SRID " +
				"FROM ALL_TAB_COLUMNS allColumns, mdsys.ALL_SDO_GEOM_METADATA geomMetaData " +
				"WHERE allColumns.TABLE_NAME='" + tableName + "' " +
				"AND allColumns.DATA_TYPE='SDO_GEOMETRY' AND allColumns.TABLE_NAME= geomMetaData.TABLE_NAME " +
				"AND allColumns.owner='" + ownerId + "'";

			OracleCommand command = null;
			OracleDataReader dataReader = null;
			try
			{
				command = GetOracleCommand(statement, ExecutingSqlStatementType.GetColumns);
			
				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);

				// The join matches only on TABLE_NAME, so one column can come back once for each
				// metadata row. The list keeps each column once, and srid is taken from the row
				// where a column first appears; with columns A and B, srid ends up holding B's
				// value.
				List<string> columnNameList = new List<string>();
				while (dataReader.Read())
				{
					string columnName = dataReader.GetValue(0).ToString();
					if (!columnNameList.Contains(columnName))
					{
						columnNameList.Add(columnName);
						srid = dataReader.GetValue(1).ToString();
					}
				}
				dataReader.Close();
				// The loop below reassigns command, so the finally block only reaches the last
				// command; this releases the first command's connection before the loop starts.
				command.Connection.Dispose();
		

				//ensure the geometryFieldName column contains geometry data
				foreach (string columnName in columnNameList)
				{
					// For column GEOM in table T owned by U this gives "select
					// tableName.GEOM.SDO_GTYPE from U.T tableName WHERE ROWNUM <= 1". Attribute
					// access on an object column needs a table alias, which is why tableAliasName
					// is used.
					statement = string.Format(CultureInfo.InvariantCulture, "select {2}.{0}.SDO_GTYPE from {1} {2} WHERE ROWNUM <= 1",
						columnName, ownerId + "." + tableName, tableAliasName);
					command = GetOracleCommand(statement, ExecutingSqlStatementType.GetFirstGeometryType);
					command.Prepare();
					dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
					// Only the first row is examined. The first column with a non-null type wins,
					// and both geometry names are set to it; if no column qualifies, both names
					// keep their earlier values.
					if ((dataReader.Read()) && (!dataReader.IsDBNull(0)))
					{
						geometryFieldName = columnName;
						queryGeometryFieldName = columnName;
						break;
					}
					// Reached only when the column is rejected; on a match the loop breaks early
					// and the finally block disposes that reader.
					dataReader.Close();
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets the geometry column name for API 
		/// </summary>
		/// <returns>Geometry column name.</returns>
		public string GetGeometryColumn()
		{
			return GetGeometryColumnCore();
		}

		/// <summary>
		/// Gets the geometry column of the table.
		/// </summary>
		/// <returns>Geometry column name.</returns>
		protected virtual string GetGeometryColumnCore()
		{
			// Subclasses can override this to choose which column GetFeature treats as the
			// geometry; the default returns the name from Open or SetGeometryFieldName.
			return queryGeometryFieldName;
		}

		/// <summary>
		/// Takes the user specific geometry fieldname.
		/// </summary>
		/// <param name="geometryColumnName">The prospective geometry fieldname.</param>
		public void SetGeometryFieldName(string geometryColumnName)
		{
			// Only queryGeometryFieldName changes, so bounding box queries, updates and GetFeature
			// use the new name, while select lists, inserts, index creation and the bounding box
			// metadata lookup keep the column found by Open.
			queryGeometryFieldName = geometryColumnName;
		}

		/// <summary>
		/// Gets the geometry type of the first feature in this featuresource.
		/// </summary>
		/// <returns>Geometry type.</returns>
		public WellKnownType GetFirstGeometryType()
		{
			WellKnownType retval = default(WellKnownType);
			// GET_WKB() makes Oracle return the first row's geometry as well-known binary, so the
			// map library can parse it without going through SdoGeometry.
			string statement = string.Format(CultureInfo.InvariantCulture, "select {2}.{0}.GET_WKB() from {1} {2} WHERE ROWNUM <= 1", geometryFieldName,
				ownerId + "." + tableName, tableAliasName);
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			try
			{
				command = GetOracleCommand(statement, ExecutingSqlStatementType.GetFirstGeometryType);
				command.CommandTimeout = commandTimeout;
				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				// An empty table, a NULL geometry, or a value that is not a byte array leaves the
				// result at default(WellKnownType).
				if ((dataReader.Read()) && (dataReader[0] != DBNull.Value))
				{
					byte[] wkb = dataReader[0] as byte[];

					if (wkb != null)
					{
						// The type is found by building a Feature from the WKB and asking it for
						// its well-known type.
						retval = new Feature(wkb).GetWellKnownType();
					}
				}
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Dispose();
				}
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}
			}

			return retval;
		}

		/// <summary>
		/// Executes an Oracle non-query statement.
		/// </summary>
		/// <param name="sqlStatement">A valid Oracle SQL statement. This statement must be a non-query statement.</param>
		/// <returns>Returns the number of rows affected.</returns>
		public int ExecuteNonQuery(string sqlStatement)
		{
			int retval = 0;
			OracleCommand middleTierCommand = null;

			try
			{
				middleTierCommand = GetOracleCommand(sqlStatement, ExecutingSqlStatementType.ExecuteNonQuery);
				// The text goes through GetOracleCommand, so whereClause may be appended and
				// ExecutingSqlStatement handlers see it before it runs; the return value is
				// Oracle's count of affected rows.
				retval = middleTierCommand.ExecuteNonQuery();
			}
			finally
			{
				if (middleTierCommand != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						middleTierCommand.Connection.Close();
					}
					middleTierCommand.Dispose();
				}
			}

			return retval;
		}

		/// <summary>
		/// Executes an Oracle query.
		/// </summary>
		/// <param name="sqlStatement">A valid Oracle SQL statement. This statement must be a query statement.</param>
		/// <returns>DataTable object containing the results of the query.</returns>
		public DataTable ExecuteQuery(string sqlStatement)
		{
			DataTable retval = new DataTable();
			// The invariant locale keeps the table's string comparisons and formatting the same on
			// every machine.
			retval.Locale = CultureInfo.InvariantCulture;

			OracleDataAdapter middleTierDataAdapter = null;
			OracleCommand middleTierCommand = null;

			try
			{
				middleTierCommand = GetOracleCommand(sqlStatement, ExecutingSqlStatementType.ExecuteQuery);
				middleTierDataAdapter = new OracleDataAdapter(middleTierCommand);
				// The command's connection is already open from GetConnection, so Fill runs on it
				// and the finally block decides whether to close it.
				middleTierDataAdapter.Fill(retval);
			}
			finally
			{
				if (middleTierCommand != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						middleTierCommand.Connection.Close();
					}
					middleTierCommand.Dispose();
				}

				if (middleTierDataAdapter != null)
				{
					middleTierDataAdapter.Dispose();
				}
			}

			return retval;
		}

		/// <summary>
		/// Executes an Oracle query that returns a single expected value.
		/// </summary>
		/// <param name="sqlStatement">A valid Oracle SQL statement.</param>
		/// <returns>An Object with the expected value.</returns>
		public object ExecuteScalar(string sqlStatement)
		{
			object retval = null;
			OracleCommand scalarCommand = null;
			try
			{
				scalarCommand = GetOracleCommand(sqlStatement, ExecutingSqlStatementType.ExecuteScalar);
				// ExecuteScalar returns the first column of the first row, or null when the query
				// returns no rows.
				retval = scalarCommand.ExecuteScalar();
			}
			finally
			{
				if (scalarCommand != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						scalarCommand.Connection.Close();
					}
					scalarCommand.Dispose();
				}
			}

			return retval;
		}

		/// <summary>
		/// Get records count.
		/// </summary>
		/// <returns>Count.</returns>
		public int GetCount()
		{
			int retVal = 0;
			// Passes through GetOracleCommand with no WHERE of its own, so a non-empty whereClause
			// is appended whole and the count covers only rows that match it.
			string statement = "SELECT COUNT(*) FROM " + ownerId + "." + tableName;
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			try
			{
				command = GetOracleCommand(statement, ExecutingSqlStatementType.GetCount);
				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				if (dataReader.Read())
				{
					// Convert.ToInt32 handles the Oracle numeric type that COUNT(*) returns; a
					// count above Int32.MaxValue would throw an OverflowException.
					retVal = Convert.ToInt32(dataReader[0], CultureInfo.InvariantCulture);
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}
				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets the features inside given bounding box.
		/// </summary>
		/// <param name="boundingBox">Bounding box to search within.</param>
		/// <param name="returningColumnNames">Column names to return.</param>
		/// <returns>Features inside of the bounding box.</returns>
		public Collection<Feature> GetFeaturesInsideBoundingBox(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
		{
			// ANYINTERACT matches any feature that touches the box, including features that only
			// cross or share its edge.
			return GetFeaturesByBoundingBox(boundingBox, queryInside, returningColumnNames);
		}

		/// <summary>
		/// Gets the features outside bounding box.
		/// </summary>
		/// <param name="boundingBox">The bounding box.</param>
		/// <param name="returningColumnNames">The returning column names.</param>
		/// <returns>Features outside of the bounding box.</returns>
		public Collection<Feature> GetFeaturesOutsideBoundingBox(RectangleShape boundingBox, IEnumerable<string> returningColumnNames)
		{
			// Uses the negated primary filter, so a feature is left out whenever its index
			// approximation touches the box, even if its exact shape does not.
			return GetFeaturesByBoundingBox(boundingBox, queryOutside, returningColumnNames);
		}

		/// <summary>
		/// Commit the transactions using batch mode.
		/// </summary>
		/// <param name="transactions">Buffer of transactions to commit.</param>
		/// <returns>TransactionResult object containing results from transactions committed.</returns>
		public TransactionResult CommitTransaction(TransactionBuffer transactions)
		{
			TransactionResult retval = new TransactionResult();
			// Each add and edit runs in its own transaction and records its own failure. Deletes
			// run as one statement with no catch, so a failed delete throws out of this method
			// before any edit runs.
			ProcessAddBuffer(transactions.AddBuffer, retval);
			ProcessDeleteBuffer(transactions.DeleteBuffer, retval);
			ProcessEditBuffer(transactions.EditBuffer, retval);

			return retval;
		}

		/// <summary>
		/// Gets all features in this featuresource.
		/// </summary>
		/// <param name="returningColumnNames">Column names to return to Features.</param>
		/// <returns>Collection of features.</returns>
		public Collection<Feature> GetAllFeatures(IEnumerable<string> returningColumnNames)
		{
			//do not add geometryFieldName twice
			string statement = "SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + ownerId + "." + tableName + " " + tableAliasName;
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			Collection<Feature> features = new Collection<Feature>();

			try
			{
				// The select list comes from BuildSelectColumnsString, so the geometry and id
				// columns are always present even when returningColumnNames is null or empty.
				command = GetOracleCommand(statement, ExecutingSqlStatementType.GetAllFeatures);
				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				while (dataReader.Read())
				{
					// The overload taking column names maps reader fields back to the caller's
					// names by position, which relies on BuildSelectColumnsString keeping the
					// requested columns first and in order.
					features.Add(GetFeature(dataReader, returningColumnNames));
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}

			return features;
		}

		/// <summary>
		/// Gets the collection of FeatureSourceColumns for this FeatureSource.
		/// </summary>
		/// <returns>Collection of columns.</returns>
		public Collection<FeatureSourceColumn> GetColumns()
		{
			// GetColumns is one of the types GetOracleCommand exempts from whereClause, so the
			// dictionary query is never filtered. The table name is compared exactly, so it must
			// match the case stored in the dictionary.
			string statement = "SELECT COLUMN_NAME,DATA_TYPE,DATA_LENGTH FROM ALL_TAB_COLUMNS WHERE TABLE_NAME='" + tableName + "' AND owner='" + ownerId + "'";
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			Collection<FeatureSourceColumn> retval = new Collection<FeatureSourceColumn>();

			try
			{
				command = GetOracleCommand(statement, ExecutingSqlStatementType.GetColumns);
				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);

				//add all columns from the table
				while (dataReader.Read())
				{
					string columnName = dataReader[0].ToString();
					string columnTypeName = dataReader[1].ToString();
					// DATA_LENGTH is the byte length Oracle stores for each column, including the
					// geometry column, which is returned like any other column.
					int columnLength = Convert.ToInt32(dataReader[2], CultureInfo.InvariantCulture);

					FeatureSourceColumn column = new FeatureSourceColumn(columnName, columnTypeName, columnLength);
					retval.Add(column);
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}

			return retval;
		}

		/// <summary>
		/// Gets bounding box for this featuresource.
		/// </summary>
		/// <returns>The bounding box.</returns>
		public RectangleShape GetBoundingBox()
		{
			// Runs an anonymous PL/SQL block that reads the extent declared in the spatial
			// metadata rather than scanning the geometries, and returns it through four output
			// parameters.
			StringBuilder statement = new StringBuilder();
			statement.Append("DECLARE ");
			statement.Append("v_outer PLS_INTEGER;");
			statement.Append("boundingBox VARCHAR(200);");
			statement.Append("point01_X NUMBER;");
			statement.Append("point01_Y NUMBER;");
			statement.Append("point02_X NUMBER;");
			statement.Append("point02_Y NUMBER;");
			statement.Append("metaData mdsys.ALL_SDO_GEOM_METADATA.DIMINFO%TYPE;");

			statement.Append("BEGIN ");
			//the layer of the table's owner and geometry column; an empty column name, as Open leaves it for a table
			//without features, is NULL to Oracle and takes the table's one layer.
			statement.Append("SELECT DIMINFO INTO metaData FROM mdsys.ALL_SDO_GEOM_METADATA WHERE TABLE_NAME='" + tableName + "' " +
				"AND OWNER=:owner AND COLUMN_NAME=COALESCE(:geometryColumn, COLUMN_NAME);");
			// DIMINFO holds one entry per dimension: the first gives the X range and the next
			// gives the Y range, each as SDO_LB to SDO_UB.
			statement.Append("v_outer := metaData.FIRST;");
			statement.Append("point01_X := metaData(v_outer).SDO_LB;");
			statement.Append("point02_X := metaData(v_outer).SDO_UB;");
			statement.Append("v_outer := metaData.NEXT(v_outer);");
			// The Y bounds are swapped on purpose: point01 gets the upper Y and point02 the lower
			// Y, so point01 is the upper-left corner and point02 the lower-right corner.
			statement.Append("point02_Y := metaData(v_outer).SDO_LB;");
			statement.Append("point01_Y := metaData(v_outer).SDO_UB;");

			// With X from -180 to 180 and Y from -90 to 90 this returns X1=-180, Y1=90, X2=180,
			// Y2=-90, which becomes RectangleShape(-180, 90, 180, -90).
			statement.Append(":X1 := point01_X;");
			statement.Append(":Y1 := point01_Y;");
			statement.Append(":X2 := point02_X;");
			statement.Append(":Y2 := point02_Y;");
			statement.Append("END;");

			OracleTransaction oracleTransaction = null;
			OracleCommand command = null;
			OracleDataReader dataReader = null;
			RectangleShape boundingBox = null;
			try
			{
				command = GetOracleCommand(statement.ToString(), ExecutingSqlStatementType.GetBoundingBox);
				// The block only reads, and the transaction is disposed in the finally block
				// without a commit.
				oracleTransaction = command.Connection.BeginTransaction();
				command.Transaction = oracleTransaction;

				// By default ODP.NET binds parameters by position rather than by name, so they are
				// added in the order their placeholders appear: owner, geometryColumn, then X1,
				// Y1, X2, Y2.
				command.Parameters.Add(new OracleParameter("owner", ownerId));
				command.Parameters.Add(new OracleParameter("geometryColumn", geometryFieldName));
				command.Parameters.Add(new OracleParameter("X1", OracleDbType.Double)).Direction = ParameterDirection.Output;
				command.Parameters.Add(new OracleParameter("Y1", OracleDbType.Double)).Direction = ParameterDirection.Output;
				command.Parameters.Add(new OracleParameter("X2", OracleDbType.Double)).Direction = ParameterDirection.Output;
				command.Parameters.Add(new OracleParameter("Y2", OracleDbType.Double)).Direction = ParameterDirection.Output;

				command.CommandTimeout = commandTimeout;
				command.Prepare();
				command.ExecuteNonQuery();

				// The outputs sit at indexes 2 to 5 because the two inputs take 0 and 1. If SELECT
				// INTO finds no metadata row, or more than one, PL/SQL raises an error and
				// ExecuteNonQuery throws before this point.
				double x1 = (double)((OracleDecimal)command.Parameters[2].Value).Value;
				double y1 = (double)((OracleDecimal)command.Parameters[3].Value).Value;
				double x2 = (double)((OracleDecimal)command.Parameters[4].Value).Value;
				double y2 = (double)((OracleDecimal)command.Parameters[5].Value).Value;

				// RectangleShape takes the upper-left X and Y followed by the lower-right X and Y,
				// which matches the corners the block assigned.
				boundingBox = new RectangleShape(x1, y1, x2, y2);
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}

				if (oracleTransaction != null)
				{
					oracleTransaction.Dispose();
				}
			}

			return boundingBox;
		}

		/// <summary>
		/// Gets features by ids,
		/// Notice: If you set commandTimeout too small, the operation may fail when you have a big data;
		/// </summary>
		/// <param name="ids">Feature IDs to return.</param>
		/// <param name="returningColumnNames">Columns to return.</param>
		/// <returns>Collection of features.</returns>
		public Collection<Feature> GetFeaturesByIds(IEnumerable<string> ids, IEnumerable<string> returningColumnNames)
		{
			List<string> idList = new List<string>(ids);
			Collection<Feature> features = new Collection<Feature>();
			// An empty id list returns at once, because the builder below needs at least one id to
			// open the IN list.
			if (idList.Count == 0)
			{
				return features;
			}

			Collection<string> sqlList = new Collection<string>();

			StringBuilder statement = new StringBuilder();
			//Notice: two methods to reduce the number of placeholder: 
			//1.using the IN clause: "WHERE FeatureId IN (...)"
			//2. Split a huge number of feature id into several parts by 1000 ID
			statement.Append("SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + ownerId + "." + tableName + " " + tableAliasName + " WHERE ");
			// The id column is double-quoted, which makes Oracle match its name case-sensitively.
			// Single quotes inside each id are doubled, so O'Brien is sent as 'O''Brien'.
			statement.Append("\"" + featureIdColumn + "\" IN ('" + EscapeSqlLiteral(idList[0]) + "'");

			//add the value
			for (int valueIndex = 1; valueIndex < idList.Count; valueIndex++)
			{
				//only 1000 ID allowed no matter Oranle 10 or 11.
				if (valueIndex % 1000 == 0)
				{
					// Oracle accepts at most 1000 values in one IN list, so every 1000th id closes
					// the current statement and starts a new one. For 2500 ids the statements hold
					// ids 0–999, 1000–1999 and 2000–2499.
					statement.Append(")");
					sqlList.Add(statement.ToString());
					statement.Clear();

					statement.Append("SELECT " + BuildSelectColumnsString(returningColumnNames) + " FROM " + ownerId + "." + tableName + " " + tableAliasName + " WHERE ");
					statement.Append("\"" + featureIdColumn + "\" IN ('" + EscapeSqlLiteral(idList[valueIndex]) + "'");
				}
				else
				{
					// All other ids are added to the open list as quoted, escaped literals.
					statement.AppendFormat(",'{0}'", EscapeSqlLiteral(idList[valueIndex]));
				}
			}

			// Closes the last IN list, which the loop leaves open.
			if (statement[statement.Length - 1] != ')')
			{
				statement.Append(")");
			}

			if (statement.Length > 0)
			{
				sqlList.Add(statement.ToString());
			}

			// These statements use a private connection instead of GetOracleCommand, so
			// whereClause is not appended, ExecutingSqlStatement is not raised and the persisted
			// connection is not used.
			using (OracleConnection Connection = new OracleConnection(connectionString))
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				Collection<OracleDataReader> sqlReaderList = new Collection<OracleDataReader>();

				//use transaction to enhance the performance of selecting data.
				using (OracleTransaction oracTransaction = Connection.BeginTransaction())
				{
					try
					{
						foreach (string s in sqlList)
						{
							// Every batch's reader is opened before any is read, all in one
							// transaction on the same connection.
							OracleCommand oraCommand = new OracleCommand(s, Connection);
							oraCommand.Transaction = oracTransaction;
							OracleDataReader oraReader = oraCommand.ExecuteReader(CommandBehavior.Default);
							sqlReaderList.Add(oraReader);
						}
						// The commit happens before the readers are consumed; reading the open
						// readers afterwards still returns their rows.
						oracTransaction.Commit();

						// Features come back grouped by batch in database row order, not in the
						// order the ids were given.
						foreach (OracleDataReader oraReader in sqlReaderList)
						{
							while (oraReader.Read())
							{
								features.Add(GetFeature(oraReader, returningColumnNames));
							}
							oraReader.Close();
							oraReader.Dispose();
						}
					}
					catch (Exception ex)
					{
						oracTransaction.Rollback();
						throw ex;
					}
				}

				sqlReaderList.Clear();

				Connection.Close();
			}

			return features;
		}

		/// <summary>
		/// Builds the index for this featuresource.
		/// </summary>
		/// <param name="mode">Building mode indicates overwritting or not.</param>
		public void BuildIndex(BuildIndexMode mode)
		{
			// DoNotRebuild only creates an index when none exists; every other mode drops any
			// existing index and then creates a new one.
			if (mode == BuildIndexMode.DoNotRebuild)
			{
				if (!IndexExists())
				{
					BuildNewIndex();
				}
			}
			else
			{
				if (IndexExists())
				{
					DropIndex();
				}

				BuildNewIndex();
			}
		}

		/// <summary>
		/// Builds the select column list for <paramref name="columnNames"/>, always including the geometry and feature id columns.
		/// </summary>
		/// <param name="columnNames">Iterate all columns.</param>
		/// <returns>All select string.</returns>
		private string BuildSelectColumnsString(IEnumerable<string> columnNames)
		{
			// For requested ["NAME","POP"] with geometry GEOM and id FID the result is
			// "NAME,POP,tableName.GEOM,FID": requested columns keep their order, and the geometry
			// and id columns are added at the end only if they were not requested.
			bool idColumnExists = false;
			bool mulitColumnSeprator = false;
			bool geometryColumnExists = false;
			StringBuilder statement = new StringBuilder();

			// A null or empty request selects only the geometry column and the id column.
			if (!IsEmptyOrNull(columnNames))
			{
				foreach (string column in columnNames)
				{
					if (mulitColumnSeprator) statement.Append(",");

					if (column.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
					{
						idColumnExists = true;
						statement.Append(column);
					}
					else if (column.Equals(geometryFieldName, StringComparison.CurrentCultureIgnoreCase))
					{
						geometryColumnExists = true;
						// A requested geometry column is replaced in place by its alias-qualified
						// form, so it does not shift the positions of later columns.
						statement.Append(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", tableAliasName, geometryFieldName));
					}
					else
					{
						statement.Append(column);
					}

					mulitColumnSeprator = true;
				}
			}

			//Always return the geometry field.
			if (!geometryColumnExists)
			{
				// A comma is needed only if something has already been written, which keeps the
				// list from starting with a separator.
				if (statement.Length != 0) statement.Append(",");

				statement.Append(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", tableAliasName, geometryFieldName));
			}

			// The id column is appended unquoted and only when one is configured, so with no id
			// column the features carry no id.
			if (!idColumnExists && !string.IsNullOrEmpty(featureIdColumn))
			{
				if (statement.Length != 0) statement.Append(",");

				statement.Append(featureIdColumn);
			}

			return statement.ToString();
		}

		/// <summary>
		/// Builds a Feature from the current row. The id column becomes the feature id and is also
		/// kept as an attribute, the geometry column becomes WKB, and every other field is stored
		/// under the caller's column name at the same position.
		/// </summary>
		private Feature GetFeature(OracleDataReader dataReader, IEnumerable<string> columnNames)
		{
			string featureId = null;
			byte[] featureWkb = null;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// A null column list becomes an empty list, so any attribute field read through this
			// overload would index past its end; only the id and geometry fields are safe without
			// names.
			List<string> columnNameList = columnNames == null ? new List<string>() : new List<string>(columnNames);

			for (int i = 0; i < dataReader.FieldCount; i++)
			{
				//ignore case
				string columnName = dataReader.GetName(i);

				// Field names are compared ignoring case, so "fid" and "FID" both count as the id
				// column.
				if (columnName.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
				{
					string id = dataReader[i].ToString();
					featureId = id;
					dictionary.Add(columnName, id);
				}
				else if (!columnName.Equals(GetGeometryColumn(), StringComparison.CurrentCultureIgnoreCase))
				{
					// The key is columnNameList[i], the caller's spelling at the reader's field
					// index, not the name the reader reports. This only lines up when the select
					// list follows the caller's order, as BuildSelectColumnsString makes it do.
					dictionary.Add(columnNameList[i], dataReader[i].ToString());
				}
				else if (columnName.Equals(GetGeometryColumn(), StringComparison.CurrentCultureIgnoreCase))
				{
					if (!dataReader.IsDBNull(i))
					{
						// The column is read as the ODP.NET SdoGeometry type, and
						// OracleFeatureParser converts it to WKB for the Feature.
						featureWkb = OracleFeatureParser.GetOracleFeatureWkb((SdoGeometry)dataReader[i]);
					}
					else
					{
						//Empty Geometry
						featureWkb = new byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
					}
				}
			}

			return new Feature(featureWkb, featureId, dictionary);
		}

		/// <summary>
		/// Same as the overload above, except that attribute keys are the field names the reader
		/// reports; bounding box queries use this form, so their attribute keys follow Oracle's
		/// column names.
		/// </summary>
		private Feature GetFeature(OracleDataReader dataReader)
		{
			string featureId = null;
			byte[] featureWkb = null;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();

			for (int i = 0; i < dataReader.FieldCount; i++)
			{
				//ignore case
				string columnName = dataReader.GetName(i);

				if (columnName.Equals(featureIdColumn, StringComparison.CurrentCultureIgnoreCase))
				{
					string id = dataReader[i].ToString();
					featureId = id;
					dictionary.Add(columnName, id);
				}
				else if (!columnName.Equals(GetGeometryColumn(), StringComparison.CurrentCultureIgnoreCase))
				{
					// This branch has no position mapping, so it works for any select list.
					dictionary.Add(columnName, dataReader[i].ToString());
				}
				else if (columnName.Equals(GetGeometryColumn(), StringComparison.CurrentCultureIgnoreCase))
				{
					if (!dataReader.IsDBNull(i))
					{
						featureWkb = OracleFeatureParser.GetOracleFeatureWkb((SdoGeometry)dataReader[i]);
					}
					else
					{
						//Empty Geometry
						featureWkb = new byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
					}
				}
			}

			return new Feature(featureWkb, featureId, dictionary);
		}

		/// <summary>
		/// Each feature is inserted on its own, so one failure is recorded under that feature's id
		/// and the rest of the buffer still runs.
		/// </summary>
		private void ProcessAddBuffer(Dictionary<string, Feature> addBuffer, TransactionResult result)
		{
			foreach (Feature feature in addBuffer.Values)
			{
				try
				{
					InsertFeature(feature);
					result.TotalSuccessCount++;
				}
				catch (Exception ex)
				{
					// Only the exception message is kept; the exception itself is not rethrown.
					result.FailureReasons.Add(feature.Id, ex.Message);
					result.TotalFailureCount++;
				}
			}
		}

		/// <summary>
		/// Fallback lookup used only by InsertFeature when Open found no geometry column. It
		/// searches the current user's own tables (User_Tab_Cols) for the upper-cased table name
		/// and returns the first SDO_GEOMETRY column, or null if there is none.
		/// </summary>
		private string GetGeometryColumnName(string tableName)
		{
			string name = null;

			using (OracleConnection connection = new OracleConnection(connectionString))
			{
				if (connection.State == ConnectionState.Closed)
				{
					connection.Open();
				}
				OracleCommand command = new OracleCommand(
					string.Format(CultureInfo.InstalledUICulture, "SELECT * FROM User_Tab_Cols s WHERE s.table_name='{0}'", tableName.ToUpper()), connection);
				OracleDataReader dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				while (dataReader.Read())
				{
					// DATA_TYPE is compared ignoring case, and the loop stops at the first match.
					if (string.Compare(dataReader["DATA_TYPE"] as string, "SDO_GEOMETRY", true) == 0)
					{
						name = dataReader["COLUMN_NAME"] as string;
						break;
					}
				}

				dataReader.Close();
				dataReader.Dispose();
				command.Dispose();
				connection.Close();
			}

			return name;
		}

		/// <summary>
		/// Inserts one feature in its own transaction. For columns NAME and POP the statement is
		/// "INSERT INTO U.T (GEOM,NAME,POP) VALUES(:geometry,:p0,:p1)", with the geometry built as
		/// an SdoGeometry object and each attribute bound as a Varchar2 string that Oracle
		/// converts.
		/// </summary>
		private void InsertFeature(Feature feature)
		{
			const int point = 2001;
			List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();
			StringBuilder statement = new StringBuilder();
			// When Open found no geometry column, one is looked up here and stored in
			// geometryFieldName, so later calls reuse it.
			if (string.IsNullOrEmpty(geometryFieldName))
			{
				//try to get via sql
				geometryFieldName = GetGeometryColumnName(tableName);
			}

			statement.Append(string.Format(CultureInfo.InvariantCulture, "INSERT INTO {0} ({1}", ownerId + "." + tableName, geometryFieldName));

			if (feature.ColumnValues != null)
			{
				// Every attribute name is checked against the table's real columns before it is
				// written into the statement; an unknown name throws an ArgumentException, which
				// ProcessAddBuffer records as a failure.
				Collection<FeatureSourceColumn> tableColumns = GetColumns();
				//Joint columns
				foreach (string columnName in feature.ColumnValues.Keys)
				{
					//ignore case
					if (string.Compare(columnName, geometryFieldName, true, CultureInfo.InvariantCulture) != 0)
					{
						// Keys equal to the geometry column, ignoring case, are skipped in both
						// loops, so the geometry is written only once, through :geometry.
						EnsureColumnExists(columnName, tableColumns);
						statement.Append("," + columnName);
					}
				}
			}

			// Both loops walk the same keys with the same skip test, so the nth column name pairs
			// with bind variable p(n-1) and the column list stays aligned with the values.
			statement.Append(") VALUES(:geometry");

			if (feature.ColumnValues != null)
			{
				//Joint columns
				foreach (string columnName in feature.ColumnValues.Keys)
				{
					//ignore case
					if (string.Compare(columnName, geometryFieldName, true, CultureInfo.InvariantCulture) != 0)
					{
						string value = null;
						// Both branches take the value from ColumnValues, so the id column is
						// inserted with the attribute value, not with feature.Id.
						if (string.Compare(columnName, featureIdColumn, true, CultureInfo.InvariantCulture) == 0)
						{
							value = feature.ColumnValues[columnName];
						}
						else
						{
							value = feature.ColumnValues[columnName];
						}

						// Bind names are p0, p1 and so on, taken from the list's current count, so
						// they stay unique and in the same order as the placeholders.
						string bindName = "p" + paramList.Count.ToString(CultureInfo.InvariantCulture);
						paramList.Add(new KeyValuePair<string, string>(bindName, value));
						statement.Append(",:" + bindName);
					}
				}
			}

			statement.Append(")");

			string statementStr = statement.ToString();
			feature.GetWellKnownBinary();//You can call the function to check the integrity of Wkb data, because it will throw a exception when using mis-matched types.

			OracleCommand command = null;
			OracleTransaction oracleTransaction = null;

			try
			{
				command = GetOracleCommand(statementStr, ExecutingSqlStatementType.CommitTransaction);
				oracleTransaction = command.Connection.BeginTransaction();
				command.Transaction = oracleTransaction;

				// Point features go into SDO_POINT with null element and ordinate arrays; every
				// other type fills SDO_ELEM_INFO and SDO_ORDINATES and leaves Point null.
				SdoGeometry sdoGeometry = new SdoGeometry();
				sdoGeometry.Point = GetGeometryPoint(feature);

				sdoGeometry.Sdo_Gtype = GetSdoGtype(feature);
				// With no known SRID, Sdo_Srid is left unset on the new object.
				if (!string.IsNullOrEmpty(srid))
				{
					sdoGeometry.Sdo_Srid = int.Parse(srid);
				}
				// 2001 is the two-dimensional point type code produced by GetSdoGtype.
				if (sdoGeometry.Sdo_Gtype == point)
				{
					sdoGeometry.ElemArray = null;
					sdoGeometry.OrdinatesArray = null;
				}
				else
				{
					sdoGeometry.ElemArray = GetElemArray(feature);
					sdoGeometry.OrdinatesArray = GetOrinatesArray(feature);
				}

				// The parameter has no name and is added first; positional binding matches it to
				// :geometry, the first placeholder in VALUES.
				OracleParameter sdoParameter = new OracleParameter();
				sdoParameter.OracleDbType = OracleDbType.Object;
				sdoParameter.Direction = ParameterDirection.InputOutput;
				sdoParameter.UdtTypeName = "MDSYS.SDO_GEOMETRY";
				sdoParameter.Value = sdoGeometry;
				command.Parameters.Add(sdoParameter);

				// Attribute parameters follow in p0, p1 order so positional binding lines them up
				// with their placeholders.
				foreach (KeyValuePair<string, string> param in paramList)
				{
					command.Parameters.Add(param.Key, OracleDbType.Varchar2).Value = param.Value;
				}

				command.CommandTimeout = commandTimeout;
				command.ExecuteNonQuery();

				// Each feature commits on its own, so features inserted earlier in the buffer stay
				// written even if a later one fails.
				oracleTransaction.Commit();
			}
			catch (Exception ex)
			{
				// On failure the insert is rolled back and the exception is rethrown, so
				// ProcessAddBuffer can record its message.
				if (oracleTransaction != null)
				{
					oracleTransaction.Rollback();
				}

				throw ex;
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (oracleTransaction != null)
				{
					oracleTransaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Builds SDO_ELEM_INFO as triplets of starting offset, element type and interpretation 1.
		/// Offsets are 1-based positions in the ordinate array, and each vertex takes two
		/// ordinates, so they line up with what GetOrinatesArray writes.
		/// </summary>
		private decimal[] GetElemArray(Feature feature)
		{
			List<decimal> elemArray = new List<decimal>();

			feature.GetWellKnownType();

			WellKnownType wellKnownType = feature.GetWellKnownType();
			switch (wellKnownType)
			{
				case WellKnownType.Point:
					elemArray.AddRange(GetOneElemArray(1, 1));
					break;
				case WellKnownType.Line:
					elemArray.AddRange(GetOneElemArray(1, 2));
					break;
				case WellKnownType.Polygon:
					// A single polygon writes its outer ring and then its inner rings, through
					// GetElemForOnePolygon.
					elemArray.AddRange(GetElemForOnePolygon(1, feature.GetShape() as PolygonShape));
					break;
				case WellKnownType.Multipoint:
					MultipointShape multipointShape = (feature.GetShape() as MultipointShape);
					for (int i = 0; i < multipointShape.Points.Count; i++)
					{
						// Each point takes two ordinates, so point i starts at offset 2i+1: three
						// points give [1,1,1, 3,1,1, 5,1,1].
						elemArray.AddRange(GetOneElemArray((i * 2) + 1, 1));
					}
					break;
				case WellKnownType.Multiline:
					MultilineShape multilineShape = (feature.GetShape() as MultilineShape);
					// Each line starts where the previous one ends: lines with 3 and 4 vertices
					// give [1,2,1, 7,2,1].
					int sdoStartingOffset = 1;
					foreach (LineShape lineShape in multilineShape.Lines)
					{
						elemArray.AddRange(GetOneElemArray(sdoStartingOffset, 2));
						// Offset advances by two ordinates per vertex of the line just written.
						sdoStartingOffset = sdoStartingOffset + (lineShape.Vertices.Count * 2);
					}
					break;
				case WellKnownType.Multipolygon:
					MultipolygonShape multipolygonShape = (feature.GetShape() as MultipolygonShape);
					// The next polygon's offset must skip the outer ring and every inner ring of
					// the current one, matching how GetOrinatesArray writes each polygon's rings
					// one after another.
					int eachPolygonStartingOffset = 1;
					foreach (PolygonShape polygon in multipolygonShape.Polygons)
					{
						elemArray.AddRange(GetElemForOnePolygon(eachPolygonStartingOffset, polygon));
						eachPolygonStartingOffset = eachPolygonStartingOffset + (polygon.OuterRing.Vertices.Count * 2);
						foreach (RingShape innerRing in polygon.InnerRings)
						{
							eachPolygonStartingOffset = eachPolygonStartingOffset + (innerRing.Vertices.Count * 2);
						}
					}
					break;
			}

			return elemArray.ToArray();
		}

		/// <summary>
		/// Returns the triplets for one polygon: an exterior ring (1003) at the given offset, then
		/// one interior ring (2003) for each hole.
		/// </summary>
		private List<decimal> GetElemForOnePolygon(int SDOStartingOffsetForPolygon, PolygonShape polygon)
		{
			List<decimal> elemList = new List<decimal>();
			elemList.AddRange(GetOneElemArray(SDOStartingOffsetForPolygon, 1003));
			// The first hole starts after the outer ring's ordinates: an outer ring of 5 vertices
			// at offset 1 puts the first hole at 11, giving [1,1003,1, 11,2003,1].
			int SDOStartingOffsetForInnerRing = SDOStartingOffsetForPolygon + (polygon.OuterRing.Vertices.Count * 2);
			foreach (RingShape innerRingShape in polygon.InnerRings)
			{
				elemList.AddRange(GetOneElemArray(SDOStartingOffsetForInnerRing, 2003));
				SDOStartingOffsetForInnerRing = SDOStartingOffsetForInnerRing + (innerRingShape.Vertices.Count * 2);
			}
			return elemList;
		}

		/// <summary>
		/// Interpretation 1 means straight line segments between vertices, for both lines and
		/// polygon rings.
		/// </summary>
		private decimal[] GetOneElemArray(int SDOStartingOffset, int SDOEType)
		{
			return new decimal[] { SDOStartingOffset, SDOEType, 1 };
		}

		/// <summary>
		/// Writes X,Y pairs in the same order GetElemArray counts them, so each element's offset
		/// points to its first vertex. Z values are dropped, and the casts to decimal throw
		/// OverflowException for NaN, infinity or values outside decimal's range.
		/// </summary>
		private decimal[] GetOrinatesArray(Feature feature)
		{
			List<decimal> orinatesArray = new List<decimal>();

			WellKnownType wellKnownType = feature.GetWellKnownType();
			switch (wellKnownType)
			{
				case WellKnownType.Point:
					PointShape pointShape = feature.GetShape() as PointShape;
					// This branch is reached only through GetOrinatesArray, which InsertFeature
					// and UpdateFeature skip for point features.
					orinatesArray.Add((decimal)pointShape.X);
					orinatesArray.Add((decimal)pointShape.Y);
					break;
				case WellKnownType.Line:
					LineShape lineShape = feature.GetShape() as LineShape;
					foreach (Vertex v in lineShape.Vertices)
					{
						orinatesArray.Add((decimal)v.X);
						orinatesArray.Add((decimal)v.Y);
					}
					break;
				case WellKnownType.Polygon:
					orinatesArray.AddRange(GetOrdinatesArrayForOnePolygon(feature.GetShape() as PolygonShape));
					break;
				case WellKnownType.Multipoint:
					MultipointShape multipointShape = feature.GetShape() as MultipointShape;
					foreach (PointShape p in multipointShape.Points)
					{
						orinatesArray.Add((decimal)p.X);
						orinatesArray.Add((decimal)p.Y);
					}
					break;
				case WellKnownType.Multiline:
					MultilineShape multilineShape = feature.GetShape() as MultilineShape;
					foreach (LineShape l in multilineShape.Lines)
					{
						foreach (Vertex v in l.Vertices)
						{
							orinatesArray.Add((decimal)v.X);
							orinatesArray.Add((decimal)v.Y);
						}
					}
					break;
				case WellKnownType.Multipolygon:
					MultipolygonShape multipolygonShape = feature.GetShape() as MultipolygonShape;
					foreach (PolygonShape p in multipolygonShape.Polygons)
					{
						orinatesArray.AddRange(GetOrdinatesArrayForOnePolygon(p));
					}
					break;
			}

			return orinatesArray.ToArray();
		}

		/// <summary>
		/// Writes the outer ring's vertices, then each inner ring's in order, matching the offsets
		/// from GetElemForOnePolygon.
		/// </summary>
		private List<decimal> GetOrdinatesArrayForOnePolygon(PolygonShape polygonShape)
		{
			List<decimal> polygonOrinatesArray = new List<decimal>();
			foreach (Vertex v in polygonShape.OuterRing.Vertices)
			{
				polygonOrinatesArray.Add((decimal)v.X);
				polygonOrinatesArray.Add((decimal)v.Y);
			}

			foreach (RingShape ring in polygonShape.InnerRings)
			{
				foreach (Vertex v in ring.Vertices)
				{
					polygonOrinatesArray.Add((decimal)v.X);
					polygonOrinatesArray.Add((decimal)v.Y);
				}
			}
			return polygonOrinatesArray;
		}

		/// <summary>
		/// Maps the shape to a two-dimensional SDO_GTYPE: 2 for the dimension followed by the
		/// geometry type code, for example 2003 for a polygon.
		/// </summary>
		private int GetSdoGtype(Feature feature)
		{
			// Types not listed keep 2000, which marks an unknown geometry type.
			int sdoType = 2000;

			WellKnownType wellKnownType = feature.GetWellKnownType();
			switch (wellKnownType)
			{
				case WellKnownType.Point:
					sdoType = 2001;
					break;
				case WellKnownType.Line:
					sdoType = 2002;
					break;
				case WellKnownType.Polygon:
					sdoType = 2003;
					break;
				case WellKnownType.Multipoint:
					sdoType = 2005;
					break;
				case WellKnownType.Multiline:
					sdoType = 2006;
					break;
				case WellKnownType.Multipolygon:
					sdoType = 2007;
					break;
				case WellKnownType.GeometryCollection:
					sdoType = 2004;
					break;
			}

			return sdoType;
		}

		private void ProcessDeleteBuffer(Collection<string> deleteBuffer, TransactionResult transactionResult)
		{
			// Every id is counted as a success before the statement runs, so a failed delete still
			// leaves the counts raised and then throws out of CommitTransaction.
			transactionResult.TotalSuccessCount += deleteBuffer.Count;

			if (deleteBuffer.Count == 0) return;

			StringBuilder statement = new StringBuilder();

			// All ids are removed by one statement, for example DELETE FROM U.T WHERE "FID"='a' OR
			// "FID"='b', built from escaped literals.
			statement.Append("DELETE FROM " + ownerId + "." + tableName + " WHERE ");

			//first condition
			statement.Append("\"" + featureIdColumn + "\"='" + EscapeSqlLiteral(deleteBuffer[0]) + "'");
			// The first id opens the condition, and each further id adds an OR.
			for (int i = 1; i < deleteBuffer.Count; i++)
			{
				statement.Append(" OR \"" + featureIdColumn + "\"='" + EscapeSqlLiteral(deleteBuffer[i]) + "'");
			}

			string statementStr = statement.ToString();
			OracleCommand command = null;
			try
			{
				// No explicit transaction is used; the statement relies on the connection's own
				// commit behaviour.
				command = GetOracleCommand(statementStr, ExecutingSqlStatementType.CommitTransaction);
				command.Prepare();
				command.ExecuteNonQuery();
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}
			}
		}

		/// <summary>
		/// Each edit runs on its own; failures are recorded under the buffer key and do not stop
		/// the remaining edits.
		/// </summary>
		private void ProcessEditBuffer(Dictionary<string, Feature> editBuffer, TransactionResult transactionResult)
		{
			foreach (string id in editBuffer.Keys)
			{
				try
				{
					UpdateFeature(id, editBuffer[id]);
					transactionResult.TotalSuccessCount++;
				}
				catch (Exception ex)
				{
					transactionResult.FailureReasons.Add(id, ex.Message);
					transactionResult.TotalFailureCount++;
				}
			}
		}

		/// <summary>
		/// Fills SDO_POINT only for single points, copying Z as well; every other type returns null
		/// so the geometry uses its element and ordinate arrays.
		/// </summary>
		private SdoPoint GetGeometryPoint(Feature feature)
		{
			SdoPoint point = null;

			if (feature.GetWellKnownType() == WellKnownType.Point)
			{
				point = new SdoPoint();
				PointShape pointShape = (PointShape)feature.GetShape();
				point.X = (decimal)pointShape.X;
				point.Y = (decimal)pointShape.Y;
				point.Z = (decimal)pointShape.Z;
			}

			return point;
		}

		/// <summary>
		/// Updates the row whose id column equals the buffer key, writing the geometry through
		/// :geometry and each attribute as a Varchar2 bind in SET.
		/// </summary>
		private void UpdateFeature(string id, Feature feature)
		{
			const int point = 2001;//Represents single point geometry type.
			List<KeyValuePair<string, string>> paramList = new List<KeyValuePair<string, string>>();

			StringBuilder statement = new StringBuilder();

			SdoGeometry sdoGeometry = new SdoGeometry();
			sdoGeometry.Point = GetGeometryPoint(feature);

			sdoGeometry.Sdo_Gtype = GetSdoGtype(feature);
			if (sdoGeometry.Sdo_Gtype == point)
			{
				sdoGeometry.ElemArray = null;
				sdoGeometry.OrdinatesArray = null;
			}
			else
			{
				sdoGeometry.ElemArray = GetElemArray(feature);
				sdoGeometry.OrdinatesArray = GetOrinatesArray(feature);
			}

			// Unlike InsertFeature, this parses the SRID as decimal and sets it to null explicitly
			// when the SRID is unknown.
			if (!string.IsNullOrEmpty(srid))
			{
				sdoGeometry.Sdo_Srid = decimal.Parse(srid);
			}
			else
			{
				sdoGeometry.Sdo_Srid = null;
			}


			// This parameter is named, but it is still added first, so it also lines up with
			// :geometry by position.
			OracleParameter oraParam = new OracleParameter();
			oraParam.ParameterName = parameterName;
			oraParam.OracleDbType = OracleDbType.Object;
			oraParam.Direction = ParameterDirection.InputOutput;
			oraParam.UdtTypeName = "MDSYS.SDO_GEOMETRY";
			oraParam.Value = sdoGeometry;

			// The SET target is queryGeometryFieldName, so updates follow a name set through
			// SetGeometryFieldName, while inserts use geometryFieldName.
			statement.Append("UPDATE " + ownerId + "." + tableName + " SET ");
			statement.Append(queryGeometryFieldName + "=:geometry");

			if (feature.ColumnValues != null)
			{
				Collection<FeatureSourceColumn> tableColumns = GetColumns();
				//Joint columns
				foreach (string columnName in feature.ColumnValues.Keys)
				{
					//ignore case
					if (string.Compare(columnName, queryGeometryFieldName, true, CultureInfo.InvariantCulture) != 0)
					{
						EnsureColumnExists(columnName, tableColumns);
						string value = null;
						if (string.Compare(columnName, featureIdColumn, true, CultureInfo.InvariantCulture) == 0)
						{
							// For the id column the value written is feature.Id, not the attribute
							// value, so the row keyed by the buffer key is given the feature's id.
							value = feature.Id;
						}
						else
						{
							value = feature.ColumnValues[columnName];
						}

						string bindName = "p" + paramList.Count.ToString(CultureInfo.InvariantCulture);
						paramList.Add(new KeyValuePair<string, string>(bindName, value));
						statement.Append("," + columnName + "=:" + bindName);
					}
				}
			}

			// The row is chosen by the buffer key, quoted and escaped as in ProcessDeleteBuffer.
			statement.Append(" WHERE \"" + featureIdColumn + "\"='" + EscapeSqlLiteral(id) + "'");

			string statementStr = statement.ToString();
			feature.GetWellKnownBinary();//You can call the function to check the integrity of Wkb data, because it will throw a exception when using mis-matched types.

			OracleCommand command = null;
			OracleTransaction oracleTransaction = null;

			try
			{
				command = GetOracleCommand(statementStr, ExecutingSqlStatementType.CommitTransaction);
				oracleTransaction = command.Connection.BeginTransaction();
				command.Transaction = oracleTransaction;

				command.Parameters.Clear();
				// Resetting CommandText means the update runs exactly as built here, without the
				// appended filter or any change made by ExecutingSqlStatement handlers.
				command.CommandText = statementStr;
				command.Parameters.Add(oraParam);

				foreach (KeyValuePair<string, string> param in paramList)
				{
					command.Parameters.Add(param.Key, OracleDbType.Varchar2).Value = param.Value;
				}

				command.CommandTimeout = commandTimeout;
				// There is no catch: an exception goes to ProcessEditBuffer, and the transaction
				// is disposed without a commit.
				command.ExecuteNonQuery();

				oracleTransaction.Commit();
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (oracleTransaction != null)
				{
					oracleTransaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the owner of the first ALL_TAB_COLUMNS row with this exact table name, or an
		/// empty string if there is none. When several visible schemas have a table of that name,
		/// whichever row Oracle returns first decides the owner.
		/// </summary>
		private string GetTableOwnerName()
		{
			string owerName = string.Empty;
			using (OracleConnection connection = new OracleConnection(connectionString))
			{
				if (connection.State == ConnectionState.Closed)
				{
					connection.Open();
				}
				OracleCommand command = new OracleCommand(
					string.Format(CultureInfo.InvariantCulture, "SELECT OWNER FROM ALL_TAB_COLUMNS WHERE TABLE_NAME='{0}' and rownum = 1", tableName), connection);
				OracleDataReader dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				// ROWNUM = 1 limits the result to one row, so this loop runs at most once.
				while (dataReader.Read())
				{
					owerName = dataReader["OWNER"] as string;
				}

				dataReader.Close();
				dataReader.Dispose();
				command.Dispose();
				connection.Close();
			}
			return owerName;
		}

		/// <summary>
		/// Builds an optimized-rectangle SDO_GEOMETRY for the box and joins the feature table with
		/// the metadata view filtered by table name. SDO_RELATE and SDO_FILTER depend on a spatial
		/// index such as the one BuildNewIndex creates.
		/// </summary>
		private Collection<Feature> GetFeaturesByBoundingBox(RectangleShape targetShape, int queryType, IEnumerable<string> returningColumnNames)
		{
			Collection<Feature> features = new Collection<Feature>();

			string sridStr = srid;
			// Without a known SRID the window is sent with a literal NULL SRID.
			if (string.IsNullOrEmpty(srid))
			{
				sridStr = "NULL";
			}

			//the right condition, table MDSys.SDO_GEOMETRY
			string sdoGeometrySyntax = "MDSYS.SDO_GEOMETRY(" + "2003" + "," + sridStr + "," + "NULL" + ",";

			//table MDSys.SDO_ELEM_INFO_ARRAY
			sdoGeometrySyntax += "MDSYS.SDO_ELEM_INFO_ARRAY(1,1003,3),";

			//table MDSys.SDO_ORDINATE_ARRAY
			sdoGeometrySyntax += "MDSYS.SDO_ORDINATE_ARRAY(";
			// An element info of (1,1003,3) is a rectangle given by two corners, lower-left then
			// upper-right. An upper-left of (0,10) and lower-right of (20,0) become
			// SDO_ORDINATE_ARRAY(0,0,20,10).
			sdoGeometrySyntax += targetShape.UpperLeftPoint.X.ToString(CultureInfo.InvariantCulture) + ",";
			sdoGeometrySyntax += targetShape.LowerRightPoint.Y.ToString(CultureInfo.InvariantCulture) + ",";
			sdoGeometrySyntax += targetShape.LowerRightPoint.X.ToString(CultureInfo.InvariantCulture) + ",";
			sdoGeometrySyntax += targetShape.UpperLeftPoint.Y.ToString(CultureInfo.InvariantCulture) + "))";

			//where condition
			//Notice: We do not parameterize the tableName in the where clause, we did not check
			//with Oracle what the default behavior for table names as parameters, but we assume
			//if we parameterize the table name, Oracle will try to dynamically create a Table with
			//the parameter of  "tableName" instead of the actual value.
			string whereClauseOfBbSql = " WHERE " + tableMetaData + ".TABLE_NAME='" + tableName;
			if (queryType == queryInside)
			{
				// ANYINTERACT finds exact interaction, which includes geometries that only touch
				// the window.
				whereClauseOfBbSql += "' " + "AND " + "SDO_RELATE(" + queryGeometryFieldName + "," + sdoGeometrySyntax + ",'" + "MASK=ANYINTERACT')='TRUE'";
			}
			else
			{
				// SDO_FILTER with querytype=window compares index approximations only, so negating
				// it keeps just the features whose approximation misses the window entirely.
				whereClauseOfBbSql += "' " + "AND " + "NOT (SDO_FILTER(" + queryGeometryFieldName + "," + sdoGeometrySyntax + "," + "'" + "querytype=window')" + " = 'TRUE')";
			}
			List<string> columnNameList = returningColumnNames == null ? new List<string>() : new List<string>(returningColumnNames);
			// The geometry column is added to the requested columns; BuildSelectColumnsString
			// turns it into the alias-qualified form and does not add it twice when it equals
			// geometryFieldName.
			columnNameList.Add(queryGeometryFieldName);
			//Notice: we do not return all columns with *
			string statementStr = "SELECT " + BuildSelectColumnsString(columnNameList);

			// Columns are listed in the select rather than using *, so the metadata view's columns
			// do not appear in the result.
			statementStr += " FROM " + ownerId + "." + tableName + " " + tableAliasName + "," + "mdsys.ALL_SDO_GEOM_METADATA " + tableMetaData;

			statementStr += whereClauseOfBbSql;

			OracleCommand command = null;
			OracleDataReader dataReader = null;

			try
			{
				// Both statement types fall into GetOracleCommand's default branch, so a
				// whereClause is appended as AND after the spatial condition.
				if (queryType == queryInside)
				{
					command = GetOracleCommand(statementStr, ExecutingSqlStatementType.GetFeaturesForDrawing);
				}
				else
				{
					command = GetOracleCommand(statementStr, ExecutingSqlStatementType.GetFeaturesOutsideBoundingBoxEx);
				}

				command.Prepare();
				dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
				while (dataReader.Read())
				{
					features.Add(GetFeature(dataReader));
				}
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}

				if (dataReader != null)
				{
					dataReader.Dispose();
				}
			}

			return features;
		}

		/// <summary>
		/// An index counts as present when GetIndexName finds any spatial index on the table in the
		/// current user's schema.
		/// </summary>
		private bool IndexExists()
		{
			if (GetIndexName() != null)
			{
				return true;
			}

			return false;
		}

		private string GetIndexName()
		{
			// USER_SDO_INDEX_INFO lists only the current user's spatial indexes, and the table
			// name is matched exactly; the first index name read is returned, or null if none.
			string statementStr = "select index_name from USER_SDO_INDEX_INFO where table_name ='" + tableName + "'";
			string retval = null;
			// Opens its own connection instead of going through GetOracleCommand, so this lookup
			// is neither filtered nor reported to ExecutingSqlStatement.
			OracleConnection conn = new OracleConnection(connectionString);
			conn.Open();
			OracleCommand cmd = new OracleCommand(statementStr, conn);
			cmd.Prepare();
			OracleDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			try
			{
				if (reader.Read())
				{
					retval = (string)reader[0];
				}
			}
			finally
			{
				if (cmd != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						cmd.Connection.Close();
					}
					cmd.Dispose();
				}

				if (reader != null)
				{
					reader.Dispose();
				}
			}
			return retval;
		}

		private void DropIndex()
		{
			// The name is read fresh here, so DropIndex drops whichever index GetIndexName
			// currently returns.
			string indexName = GetIndexName();
			string statementStr = "Drop index " + indexName;
			// Uses GetConnection directly, so in PersistedOpen mode the drop runs on the shared
			// connection but is not reported to ExecutingSqlStatement.
			OracleConnection conn = GetConnection();
			OracleCommand cmd = new OracleCommand(statementStr, conn);
			cmd.Prepare();
			try
			{
				cmd.ExecuteNonQuery();
			}
			finally
			{
				if (cmd != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						cmd.Connection.Close();
					}
					cmd.Dispose();
				}
			}
		}

		private void BuildNewIndex()
		{
			//Builds the spatial index with the specified name for this feature source.
			string statement = "CREATE INDEX " + tableName + "_Index ON " + tableName + "(" + geometryFieldName + ") INDEXTYPE IS MDSYS.SPATIAL_INDEX PARALLEL";
			// The statement has no owner prefix, so the index named tableName_Index is created in
			// the current user's schema; BuildIndex is one of the types GetOracleCommand leaves
			// without the appended filter.
			OracleCommand command = GetOracleCommand(statement, ExecutingSqlStatementType.BuildIndex);
			try
			{
				command.Prepare();
				command.ExecuteNonQuery();
			}
			finally
			{
				if (command != null)
				{
					if (databaseConnectionMode != DatabaseConnectionMode.PersistedOpen)
					{
						command.Connection.Close();
					}
					command.Dispose();
				}
			}
		}

		/// <summary>
		/// Central step for most statements: it may append whereClause, raises
		/// ExecutingSqlStatement, and returns a command on a connection from GetConnection; the
		/// caller must dispose the command and, outside PersistedOpen mode, close its connection.
		/// </summary>
		private OracleCommand GetOracleCommand(string sqlStatement, ExecutingSqlStatementType sqlStatementType)
		{
			// GetFeaturesInsideBoundingBoxEx and GetColumns skip the filter entirely; the default
			// branch also leaves out BuildIndex and GetBoundingBox.
			switch (sqlStatementType)
			{
				case ExecutingSqlStatementType.GetFeaturesInsideBoundingBoxEx:
					break;
				case ExecutingSqlStatementType.GetColumns:
					break;
				default:
					// GetBoundingBox is left out because blanking semicolons would break its
					// PL/SQL block, and BuildIndex because DDL takes no WHERE clause.
					if ((sqlStatementType != ExecutingSqlStatementType.BuildIndex) && (sqlStatementType != ExecutingSqlStatementType.GetBoundingBox))
					{
						if (!string.IsNullOrEmpty(whereClause))
						{
							// Semicolons in the statement are blanked before the filter is added,
							// so the combined text forms one statement.
							sqlStatement = sqlStatement.Replace(';', ' ');
							if (sqlStatement.ToUpper(CultureInfo.InvariantCulture).Contains("WHERE"))
							{
								// whereClause must contain WHERE in some case, or Substring(-1)
								// throws. With statement "SELECT ... WHERE y=2" and whereClause
								// "WHERE x=1" the result is "SELECT ... WHERE y=2 AND x=1".
								sqlStatement = sqlStatement + " " + whereClause.Replace(whereClause.Substring(whereClause.ToUpper(CultureInfo.InvariantCulture).IndexOf("WHERE"), 5), "AND");
							}
							else
							{
								sqlStatement = sqlStatement + " " + whereClause;
							}
						}
					}

					break;
			}

			// The command is built from args.SqlStatement after handlers run, so any change they
			// make to it takes effect.
			ExecutingSqlStatementOracleFeatureSourceEventArgs args = new ExecutingSqlStatementOracleFeatureSourceEventArgs(sqlStatement, sqlStatementType);
			OnExecutingSqlStatement(args);

			// The connection is already open, whether it is new or the persisted one.
			return new OracleCommand(args.SqlStatement, GetConnection()) { CommandTimeout = commandTimeout };
		}

		/// <summary>
		/// Opens a new connection, but in PersistedOpen mode gives the one kept from an earlier call while it is open.
		/// </summary>
		private OracleConnection GetConnection()
		{
			// Reuses the stored connection while it is open; a null or closed one is replaced by a
			// newly opened connection.
			OracleConnection connection = persistedConnection;
			if (connection == null || connection.State == ConnectionState.Closed)
			{
				connection = new OracleConnection(connectionString);
				connection.Open();
				// Only PersistedOpen mode stores the new connection; in other modes each call
				// opens a separate connection that its caller must close.
				if (databaseConnectionMode == DatabaseConnectionMode.PersistedOpen)
				{
					persistedConnection = connection;
				}
			}

			return connection;
		}

		/// <summary>
		/// True for null or for a sequence with no items; enumeration stops at the first item, so
		/// only one element is read.
		/// </summary>
		private static bool IsEmptyOrNull(IEnumerable<string> values)
		{
			bool retval = true;
			if (values != null)
			{
				foreach (string s in values)
				{
					retval = false;
					break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Doubling single quotes keeps a value inside the SQL string literal it is concatenated
		/// into; null passes through as null.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Column names are compared ignoring case without regard to culture; a name not found
		/// throws an ArgumentException that names both the column and the table.
		/// </summary>
		private void EnsureColumnExists(string columnName, Collection<FeatureSourceColumn> tableColumns)
		{
			foreach (FeatureSourceColumn column in tableColumns)
			{
				if (string.Equals(column.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
			}

			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The column '{0}' does not exist in table '{1}'.", columnName, tableName));
		}

		private void OnExecutingSqlStatement(ExecutingSqlStatementOracleFeatureSourceEventArgs e)
		{
			// The delegate is copied to a local first, so a handler removed between the null check
			// and the call cannot cause a NullReferenceException.
			EventHandler<ExecutingSqlStatementOracleFeatureSourceEventArgs> handler = ExecutingSqlStatement;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
