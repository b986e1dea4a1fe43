using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using NetTopologySuite.IO;
using Oracle.DataAccess.Client;
using ThinkGeo.MapSuite.Core;
using Xunit;

namespace OracleApiWrapper.Tests
{
	/// <summary>
	/// Each test runs on a fresh SQLite file through the Oracle stand-in: CITIES holds a point (1), a line (2) and a
	/// rectangle (3), and its metadata spans -180 to 180 and -90 to 90.
	/// </summary>
	public class OracleApiWrapperTests : IDisposable
	{
		/// <summary>
		/// Seven positional values follow: table, column, min X, max X, min Y, max Y and SRID. The
		/// tolerance stays at 0.005 for both dimensions.
		/// </summary>
		private const string InsertMetadata = "INSERT INTO USER_SDO_GEOM_METADATA VALUES (:tableName, :columnName, MDSYS.SDO_DIM_ARRAY(MDSYS.SDO_DIM_ELEMENT('X', :minX, :maxX, 0.005), MDSYS.SDO_DIM_ELEMENT('Y', :minY, :maxY, 0.005)), :srid)";
		/// <summary>
		/// Values in placeholder order: id, name, gtype, etype, interpretation, then two points.
		/// With etype 2 and interpretation 1 they make a straight line. With etype 1003 and
		/// interpretation 3 they make a rectangle given by two corners.
		/// </summary>
		private const string InsertCity = "INSERT INTO CITIES (ID, NAME, GEOM) VALUES (:id, :name, MDSYS.SDO_GEOMETRY(:gtype, 4326, NULL, MDSYS.SDO_ELEM_INFO_ARRAY(1, :etype, :interpretation), MDSYS.SDO_ORDINATE_ARRAY(:x1, :y1, :x2, :y2)))";
		/// <summary>
		/// Each test class instance gets a new GUID file name, so xUnit's per-test instances never
		/// share a database.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

		public OracleApiWrapperTests()
		{
			Execute("CREATE TABLE CITIES (ID NUMBER, NAME VARCHAR2(50), GEOM MDSYS.SDO_GEOMETRY)");
			Execute(InsertMetadata, "CITIES", "GEOM", -180, 180, -90, 90, 4326);
			// Row 1 is a 2D point at (1,1), held in the SDO_POINT member with NULL element info
			// and ordinates.
			Execute("INSERT INTO CITIES (ID, NAME, GEOM) VALUES (:id, :name, MDSYS.SDO_GEOMETRY(2001, 4326, MDSYS.SDO_POINT_TYPE(:x, :y, NULL), NULL, NULL))", 1, "a", 1, 1);
			// Row 2 is a line from (10,10) to (20,20).
			Execute(InsertCity, 2, "b", 2002, 2, 1, 10, 10, 20, 20);
			// Row 3 is an exterior ring rectangle with corners (30,30) and (40,40).
			Execute(InsertCity, 3, "c", 2003, 1003, 3, 30, 30, 40, 40);
		}

		private string ConnectionString
		{
			// The user scott comes back upper-cased as SCOTT, both from GetCurrentUserId and as
			// the schema prefix in the wrapper's SQL (see the ExecutingSqlStatement tests).
			get { return "Data Source=" + file + ";User Id=scott;Password=tiger"; }
		}

		public void Dispose()
		{
			File.Delete(file);
		}

		/// <summary>
		/// Opens and disposes a connection for each statement, so seeding never shares a connection
		/// with the wrapper under test.
		/// </summary>
		private void Execute(string statement, params object[] values)
		{
			using (OracleConnection connection = new OracleConnection(ConnectionString))
			{
				connection.Open();
				Execute(connection, statement, values);
			}
		}

		/// <summary>
		/// Takes an open connection so that a caller can run many statements inside one
		/// transaction, as the 1002-row test does.
		/// </summary>
		private static void Execute(OracleConnection connection, string statement, params object[] values)
		{
			OracleCommand command = new OracleCommand(statement, connection);
			foreach (object value in values)
			{
				// Parameters carry no name, so the values must be passed in the order their
				// placeholders appear in the statement.
				command.Parameters.Add(new OracleParameter(null, value));
			}

			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Uses Default mode with ID as the key column and calls Open, which picks the geometry
		/// column that the reading methods use.
		/// </summary>
		private OracleApiWrapper Open()
		{
			OracleApiWrapper wrapper = new OracleApiWrapper(ConnectionString, "CITIES", "ID", DatabaseConnectionMode.Default);
			wrapper.Open();
			return wrapper;
		}

		private static Feature FromWkt(string wkt, string id, Dictionary<string, string> columnValues)
		{
			return new Feature(new WKBWriter().Write(new WKTReader().Read(wkt)), id, columnValues);
		}

		private static string[] Ids(IEnumerable<Feature> features)
		{
			// Ids are sorted as integers, so "10" comes after "9". String order would break the
			// 1002-id comparison, where "1000" would sort before "2".
			return features.Select(f => f.Id).OrderBy(id => int.Parse(id)).ToArray();
		}

		private static string[] IndexNames(OracleApiWrapper wrapper)
		{
			return wrapper.ExecuteQuery("SELECT INDEX_NAME FROM USER_SDO_INDEX_INFO WHERE TABLE_NAME = 'CITIES'").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
		}

		[Fact]
		public void OpenFindsTheFirstGeometryColumnHoldingDataAndItsSrid()
		{
			// OUTLINE comes first but stays empty. Only GEOM holds data and is registered, so Open
			// must pass over OUTLINE.
			Execute("CREATE TABLE ROADS (ID NUMBER, OUTLINE SDO_GEOMETRY, GEOM SDO_GEOMETRY)");
			// Only the table, column and SRID are given here. The dimension array is left out, and
			// the SRID 8307 is what the added feature should inherit.
			Execute("INSERT INTO USER_SDO_GEOM_METADATA (TABLE_NAME, COLUMN_NAME, SRID) VALUES (:tableName, :columnName, :srid)", "ROADS", "GEOM", 8307);
			Execute("INSERT INTO ROADS (ID, GEOM) VALUES (:id, SDO_GEOMETRY(2001, 8307, SDO_POINT_TYPE(:x, :y, NULL), NULL, NULL))", 1, 0, 0);
			OracleApiWrapper wrapper = new OracleApiWrapper(ConnectionString, "ROADS", "ID", DatabaseConnectionMode.Default);

			wrapper.Open();
			TransactionBuffer transaction = new TransactionBuffer();
			transaction.AddBuffer.Add("2", FromWkt("POINT (3 4)", "2", new Dictionary<string, string> { { "ID", "2" } }));
			wrapper.CommitTransaction(transaction);

			Assert.Equal("GEOM", wrapper.GetGeometryColumn());
			// The SRID of the inserted row is read back as a decimal, and the test expects the
			// registered 8307.
			SdoGeometry added = (SdoGeometry)wrapper.ExecuteScalar("SELECT GEOM FROM ROADS WHERE ID = 2");
			Assert.Equal(8307m, added.Sdo_Srid);
		}

		[Fact]
		public void GetCurrentUserIdGivesTheConnectionsUser()
		{
			// No Open is needed here. The user name is taken from the connection string and
			// upper-cased.
			Assert.Equal("SCOTT", new OracleApiWrapper(ConnectionString, "CITIES", "ID", DatabaseConnectionMode.Default).GetCurrentUserId());
		}

		[Fact]
		public void SetGeometryFieldNameChangesTheGeometryColumn()
		{
			OracleApiWrapper wrapper = Open();
			Assert.Equal("GEOM", wrapper.GetGeometryColumn());

			// SHAPE is not a column of CITIES. The test only checks that the new name replaces the
			// one Open found.
			wrapper.SetGeometryFieldName("SHAPE");

			Assert.Equal("SHAPE", wrapper.GetGeometryColumn());
		}

		[Fact]
		public void GetFirstGeometryTypeReadsTheFirstFeature()
		{
			// The first row, id 1, is the seeded point.
			Assert.Equal(WellKnownType.Point, Open().GetFirstGeometryType());
		}

		[Fact]
		public void CallersOwnSqlRuns()
		{
			OracleApiWrapper wrapper = Open();

			// ExecuteNonQuery returns the number of rows changed, one here.
			Assert.Equal(1, wrapper.ExecuteNonQuery("UPDATE CITIES SET NAME = 'z' WHERE ID = 2"));
			DataTable table = wrapper.ExecuteQuery("SELECT ID, NAME FROM CITIES ORDER BY ID");
			Assert.Equal(new object[] { "a", "z", "c" }, table.Rows.Cast<DataRow>().Select(r => r["NAME"]));
			// The count comes back as the decimal 3m, so a count of any other numeric type would
			// fail this equality.
			Assert.Equal(3m, wrapper.ExecuteScalar("SELECT COUNT(*) FROM CITIES"));
		}

		[Fact]
		public void PersistedOpenRunsTheCallersSqlOnOneConnection()
		{
			OracleApiWrapper wrapper = new OracleApiWrapper(ConnectionString, "CITIES", "ID", DatabaseConnectionMode.PersistedOpen);
			wrapper.Open();

			// A temporary table lives only as long as the connection that made it.
			wrapper.ExecuteNonQuery("CREATE TEMP TABLE NOTES (NOTE VARCHAR2(10))");
			wrapper.ExecuteNonQuery("INSERT INTO NOTES VALUES ('kept')");

			// Reading "kept" back shows that the create, the insert and this query all ran on one
			// connection.
			Assert.Equal("kept", wrapper.ExecuteScalar("SELECT NOTE FROM NOTES"));
		}

		[Fact]
		public void GetCountCountsTheRows()
		{
			// Three rows were seeded.
			Assert.Equal(3, Open().GetCount());
		}

		[Fact]
		public void GetAllFeaturesGivesIdsColumnsAndGeometries()
		{
			Collection<Feature> features = Open().GetAllFeatures(new[] { "NAME" });

			// Every seeded row is returned, including the point whose ordinates are NULL.
			Assert.Equal(new[] { "1", "2", "3" }, Ids(features));
			Assert.Equal(new[] { "a", "b", "c" }, features.OrderBy(f => f.Id).Select(f => f.ColumnValues["NAME"]));
			PointShape point = (PointShape)features.Single(f => f.Id == "1").GetShape();
			// The point comes from the SDO_POINT member alone.
			Assert.Equal(new[] { 1.0, 1.0 }, new[] { point.X, point.Y });
			// The rectangle row comes back as a polygon, not as a separate rectangle type.
			Assert.Equal(new[] { WellKnownType.Point, WellKnownType.Line, WellKnownType.Polygon }, features.OrderBy(f => f.Id).Select(f => f.GetWellKnownType()));
			// The two-corner rectangle expands to a closed ring: four corners plus the first
			// corner repeated, five vertices in all.
			Assert.Equal(5, ((PolygonShape)features.Single(f => f.Id == "3").GetShape()).OuterRing.Vertices.Count);
		}

		[Fact]
		public void GetFeaturesByIdsGivesTheAskedFeatures()
		{
			Collection<Feature> features = Open().GetFeaturesByIds(new[] { "1", "3" }, new[] { "NAME" });

			Assert.Equal(new[] { "1", "3" }, Ids(features));
			Assert.Equal("c", features.Single(f => f.Id == "3").ColumnValues["NAME"]);
		}

		[Fact]
		public void GetFeaturesByIdsGivesOverAThousandFeaturesWhole()
		{
			using (OracleConnection connection = new OracleConnection(ConnectionString))
			{
				connection.Open();
				using (OracleTransaction transaction = connection.BeginTransaction())
				{
					// Adds 999 lines, ids 4 to 1002, from (0,0) to (id,id), all in one transaction
					// on one connection.
					for (int id = 4; id <= 1002; id++)
					{
						Execute(connection, InsertCity, id, "n", 2002, 2, 1, 0, 0, id, id);
					}

					transaction.Commit();
				}
			}

			// Oracle refuses an IN list of more than 1000 expressions, so asking for 1002 ids
			// checks that none is dropped. A null column list is also accepted.
			Collection<Feature> features = Open().GetFeaturesByIds(Enumerable.Range(1, 1002).Select(id => id.ToString()), null);

			Assert.Equal(Enumerable.Range(1, 1002).Select(id => id.ToString()), Ids(features));
		}

		[Fact]
		public void FeatureWithNullGeometryComesBackEmpty()
		{
			// Row 4 has no GEOM value.
			Execute("INSERT INTO CITIES (ID, NAME) VALUES (:id, :name)", 4, "d");

			Feature feature = Open().GetFeaturesByIds(new[] { "4" }, null).Single();

			// A null geometry becomes five bytes: the little-endian byte-order mark 1, then type
			// code 0.
			Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, feature.GetWellKnownBinary());
			// Feature maps the type code 0 to Invalid.
			Assert.Equal(WellKnownType.Invalid, feature.GetWellKnownType());
		}

		[Fact]
		public void GetFeaturesInsideBoundingBoxGivesTheFeaturesThatMeetIt()
		{
			// Upper-left (0,15) and lower-right (15,0) span 0 to 15 on both axes. The point (1,1)
			// lies inside and the line (10,10)-(20,20) crosses the box, while the 30–40 rectangle
			// misses it.
			Collection<Feature> features = Open().GetFeaturesInsideBoundingBox(new RectangleShape(0, 15, 15, 0), new[] { "NAME" });

			Assert.Equal(new[] { "1", "2" }, Ids(features));
			Assert.Equal("b", features.Single(f => f.Id == "2").ColumnValues["NAME"]);
		}

		[Fact]
		public void GetFeaturesOutsideBoundingBoxGivesTheFeaturesWhoseExtentMissesIt()
		{
			Collection<Feature> features = Open().GetFeaturesOutsideBoundingBox(new RectangleShape(0, 15, 15, 0), new[] { "NAME" });

			// Only the rectangle's extent, 30 to 40, lies wholly clear of the box. The line that
			// crosses the box counts as inside.
			Assert.Equal(new[] { "3" }, Ids(features));
		}

		[Fact]
		public void GetColumnsGivesNamesTypesAndLengths()
		{
			Collection<FeatureSourceColumn> columns = Open().GetColumns();

			// Type names come without their length, so VARCHAR2(50) is reported as VARCHAR2.
			Assert.Equal(new[] { "ID NUMBER", "NAME VARCHAR2", "GEOM SDO_GEOMETRY" }, columns.Select(c => c.ColumnName + " " + c.TypeName));
			// The length 50 is taken from NAME's VARCHAR2(50).
			Assert.Equal(50, columns[1].MaxLength);
		}

		[Fact]
		public void GetBoundingBoxReadsTheLayersExtent()
		{
			RectangleShape box = Open().GetBoundingBox();

			// The box comes from the metadata dimensions. The upper-left corner is (min X, max Y)
			// and the lower-right is (max X, min Y): -180, 90, 180 and -90.
			Assert.Equal(new[] { -180.0, 90, 180, -90 }, new[] { box.UpperLeftPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.X, box.LowerRightPoint.Y });
			// Open finds no geometry column in an empty table, and the table's one layer is taken.
			Execute("DELETE FROM CITIES");
			Assert.Equal(-180.0, Open().GetBoundingBox().UpperLeftPoint.X);
		}

		[Fact]
		public void GetBoundingBoxOfATableWithTwoRegisteredGeometryColumnsReadsTheOpenedOne()
		{
			Execute("ALTER TABLE CITIES ADD LABEL SDO_GEOMETRY");
			// LABEL is registered with a 0 to 1 extent but is null in every row, so Open picks
			// GEOM and the box must not be LABEL's.
			Execute(InsertMetadata, "CITIES", "LABEL", 0, 1, 0, 1, 4326);

			RectangleShape box = Open().GetBoundingBox();

			Assert.Equal(new[] { -180.0, 90, 180, -90 }, new[] { box.UpperLeftPoint.X, box.UpperLeftPoint.Y, box.LowerRightPoint.X, box.LowerRightPoint.Y });
		}

		[Fact]
		public void CommitTransactionAddsEditsAndDeletes()
		{
			OracleApiWrapper wrapper = Open();
			TransactionBuffer transaction = new TransactionBuffer();
			// The add carries its own ID and NAME values. Its polygon has one hole of four
			// vertices.
			transaction.AddBuffer.Add("4", FromWkt("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 2 4, 4 4, 2 2))", "4", new Dictionary<string, string> { { "ID", "4" }, { "NAME", "d" } }));
			// The edit changes both the NAME and the geometry of row 1. It gives no ID column and
			// is keyed by "1".
			transaction.EditBuffer.Add("1", FromWkt("POINT (5 6)", "1", new Dictionary<string, string> { { "NAME", "e" } }));
			transaction.DeleteBuffer.Add("2");

			TransactionResult result = wrapper.CommitTransaction(transaction);

			// One add, one edit and one delete each count as one success.
			Assert.Equal(3, result.TotalSuccessCount);
			Assert.Equal(0, result.TotalFailureCount);
			Collection<Feature> features = wrapper.GetAllFeatures(new[] { "NAME" });
			Assert.Equal(new[] { "1", "3", "4" }, Ids(features));
			Feature edited = features.Single(f => f.Id == "1");
			Assert.Equal("e", edited.ColumnValues["NAME"]);
			Assert.Equal(5, ((PointShape)edited.GetShape()).X);
			PolygonShape added = (PolygonShape)features.Single(f => f.Id == "4").GetShape();
			// The hole keeps all four of its vertices, the closing one included.
			Assert.Equal(4, Assert.Single(added.InnerRings).Vertices.Count);
		}

		[Fact]
		public void CommitTransactionAddsToATableWithoutSpatialMetadata()
		{
			// ROADS gets no USER_SDO_GEOM_METADATA row.
			Execute("CREATE TABLE ROADS (ID NUMBER, GEOM SDO_GEOMETRY)");
			OracleApiWrapper wrapper = new OracleApiWrapper(ConnectionString, "ROADS", "ID", DatabaseConnectionMode.Default);
			wrapper.Open();
			TransactionBuffer transaction = new TransactionBuffer();
			transaction.AddBuffer.Add("1", FromWkt("POINT (3 4)", "1", new Dictionary<string, string> { { "ID", "1" } }));

			TransactionResult result = wrapper.CommitTransaction(transaction);

			Assert.Equal(1, result.TotalSuccessCount);
			// With no metadata row, the stored geometry's SRID is null rather than a default
			// value.
			Assert.Null(((SdoGeometry)wrapper.ExecuteScalar("SELECT GEOM FROM ROADS WHERE ID = 1")).Sdo_Srid);
		}

		[Fact]
		public void CommitTransactionReportsAnAddNamingAMissingColumnAndCommitsTheRest()
		{
			OracleApiWrapper wrapper = Open();
			TransactionBuffer transaction = new TransactionBuffer();
			// MISSING is not a column of CITIES.
			transaction.AddBuffer.Add("5", FromWkt("POINT (1 2)", "5", new Dictionary<string, string> { { "ID", "5" }, { "MISSING", "x" } }));
			transaction.AddBuffer.Add("6", FromWkt("POINT (1 2)", "6", new Dictionary<string, string> { { "ID", "6" } }));

			TransactionResult result = wrapper.CommitTransaction(transaction);

			Assert.Equal(1, result.TotalSuccessCount);
			Assert.Equal(1, result.TotalFailureCount);
			// The failure is recorded under the add's key "5", and its reason names the offending
			// column.
			Assert.Contains("MISSING", result.FailureReasons["5"]);
			// Row 6 was kept despite the failure of row 5, so each add succeeds or fails on its
			// own.
			Assert.Equal(new[] { "1", "2", "3", "6" }, Ids(wrapper.GetAllFeatures(null)));
		}

		[Fact]
		public void BuildIndexBuildsTheSpatialIndexAndRebuildsIt()
		{
			OracleApiWrapper wrapper = Open();

			wrapper.BuildIndex(BuildIndexMode.DoNotRebuild);
			// The new index is named after the table with the suffix _INDEX.
			Assert.Equal(new[] { "CITIES_INDEX" }, IndexNames(wrapper));
			wrapper.BuildIndex(BuildIndexMode.Rebuild);
			// A rebuild leaves exactly one index, still under the same name.
			Assert.Equal(new[] { "CITIES_INDEX" }, IndexNames(wrapper));
		}

		[Fact]
		public void BuildIndexDoNotRebuildLeavesAnExistingIndex()
		{
			// An existing spatial index under another name.
			Execute("CREATE INDEX CITIES_SPATIAL ON CITIES(GEOM) INDEXTYPE IS MDSYS.SPATIAL_INDEX");
			OracleApiWrapper wrapper = Open();

			wrapper.BuildIndex(BuildIndexMode.DoNotRebuild);

			// DoNotRebuild neither drops CITIES_SPATIAL nor adds CITIES_INDEX.
			Assert.Equal(new[] { "CITIES_SPATIAL" }, IndexNames(wrapper));
		}

		[Fact]
		public void ExecutingSqlStatementShowsEachStatement()
		{
			OracleApiWrapper wrapper = Open();
			List<ExecutingSqlStatementOracleFeatureSourceEventArgs> shown = new List<ExecutingSqlStatementOracleFeatureSourceEventArgs>();
			wrapper.ExecutingSqlStatement += (sender, e) => shown.Add(e);

			wrapper.GetCount();

			// GetCount raises the event once, for its one statement.
			Assert.Equal(ExecutingSqlStatementType.GetCount, Assert.Single(shown).ExecutingSqlStatementType);
			// The table name is qualified with the upper-cased user from the connection string.
			Assert.Equal("SELECT COUNT(*) FROM SCOTT.CITIES", shown[0].SqlStatement);
		}

		[Fact]
		public void ExecutingSqlStatementHandlerRewritesWhatRuns()
		{
			OracleApiWrapper wrapper = Open();
			// SqlStatement is settable, and the wrapper runs the text as the handler leaves it.
			// The added filter keeps ids 2 and 3, so the count is 2.
			wrapper.ExecutingSqlStatement += (sender, e) => e.SqlStatement += " WHERE ID > 1";

			Assert.Equal(2, wrapper.GetCount());
		}
	}
}
