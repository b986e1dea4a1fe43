// The host's part: makes a table in a fresh database, fills it through the wrapper and runs each of its jobs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using NetTopologySuite.IO;
using Oracle.DataAccess.Client;
using OracleApiWrapper;
using ThinkGeo.MapSuite.Core;
using Wrapper = OracleApiWrapper.OracleApiWrapper;

// Deletes the database file named by the connection string, creates CITIES and registers its GEOM
// column in USER_SDO_GEOM_METADATA over a direct OracleConnection, then drives the later steps
// through one wrapper on the same connection string. Two TransactionBuffers carry the writes: the
// first adds three features, after which Open is called again, and the second mixes an edit, a
// delete and an add. Between them the wrapper's reads and raw SQL calls print their results. Last,
// an arc is turned into WKT by OracleFeatureParser alone, with no database. FromWkt, Print and
// PrintResult convert between WKT and the wrapper's features and results.
string connectionString = args.Length > 0 ? args[0] : "Data Source=example.db;User Id=SCOTT";
// The file must go before CREATE TABLE, which would fail on a CITIES table left by an earlier run;
// File.Delete does nothing when the file does not exist.
File.Delete((string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]);
using (OracleConnection connection = new OracleConnection(connectionString))
{
	connection.Open();
	new OracleCommand("CREATE TABLE CITIES (ID NUMBER, NAME VARCHAR2(50), GEOM MDSYS.SDO_GEOMETRY)", connection).ExecuteNonQuery();
	// Registers the column's bounds, X from -180 to 180 and Y from -90 to 90, each with tolerance
	// 0.005, and SRID 4326.
	OracleCommand metadata = new OracleCommand("INSERT INTO USER_SDO_GEOM_METADATA VALUES (:tableName, :columnName, " +
		"MDSYS.SDO_DIM_ARRAY(MDSYS.SDO_DIM_ELEMENT('X', :minX, :maxX, 0.005), MDSYS.SDO_DIM_ELEMENT('Y', :minY, :maxY, 0.005)), :srid)", connection);
	// The parameters have no names, so they bind by position: this array's order must match the
	// placeholders, from tableName through srid.
	foreach (object value in new object[] { "CITIES", "GEOM", -180, 180, -90, 90, 4326 })
	{
		metadata.Parameters.Add(new OracleParameter(null, value));
	}

	metadata.ExecuteNonQuery();
}

Wrapper wrapper = new Wrapper(connectionString, "CITIES", "ID", DatabaseConnectionMode.Default);
wrapper.ExecutingSqlStatement += (sender, e) => Console.WriteLine("  [" + e.ExecutingSqlStatementType + "] " + e.SqlStatement);
wrapper.Open();
TransactionBuffer adds = new TransactionBuffer();
// Each buffer entry is keyed by the feature's id, the same text that FromWkt puts in its ID
// column.
adds.AddBuffer.Add("1", FromWkt("1", "NAME", "Point", "POINT (1 1)"));
adds.AddBuffer.Add("2", FromWkt("2", "NAME", "Line", "LINESTRING (10 10, 20 20)"));
// An outer square from 30 to 40 with a triangular hole at (32 32), (32 34), (34 34).
adds.AddBuffer.Add("3", FromWkt("3", "NAME", "Polygon", "POLYGON ((30 30, 40 30, 40 40, 30 40, 30 30), (32 32, 32 34, 34 34, 32 32))"));
PrintResult("Added a point, a line and a polygon with a hole", wrapper.CommitTransaction(adds));
// Now that the table holds data, Open finds its geometry column.
wrapper.Open();

Console.WriteLine("User: " + wrapper.GetCurrentUserId());
Console.WriteLine("Geometry column: " + wrapper.GetGeometryColumn());
Console.WriteLine("First geometry type: " + wrapper.GetFirstGeometryType());
Console.WriteLine("Count: " + wrapper.GetCount());
Console.WriteLine("Columns: " + string.Join(", ", wrapper.GetColumns().Select(c => c.ColumnName + " " + c.TypeName + "(" + c.MaxLength + ")")));
RectangleShape box = wrapper.GetBoundingBox();
Console.WriteLine("Bounding box: upper left " + box.UpperLeftPoint.X + " " + box.UpperLeftPoint.Y + ", lower right " + box.LowerRightPoint.X + " " + box.LowerRightPoint.Y);
Print("All features", wrapper.GetAllFeatures(new[] { "NAME" }));
Print("Features 1 and 3", wrapper.GetFeaturesByIds(new[] { "1", "3" }, new[] { "NAME" }));
// The window spans x and y from 0 to 15: the point (1 1) lies inside it, the line from (10 10) to
// (20 20) crosses its edge, and the polygon lies wholly outside.
RectangleShape window = new RectangleShape(0, 15, 15, 0);
Print("Inside the box (0 15, 15 0)", wrapper.GetFeaturesInsideBoundingBox(window, new[] { "NAME" }));
Print("Outside the box (0 15, 15 0)", wrapper.GetFeaturesOutsideBoundingBox(window, new[] { "NAME" }));
// Renames feature 2, the line, to Road; the printed count is the number of rows the UPDATE
// changed.
Console.WriteLine("ExecuteNonQuery, rows renamed: " + wrapper.ExecuteNonQuery("UPDATE CITIES SET NAME = 'Road' WHERE ID = 2"));
// r[0] is NAME, the only selected column, listed in ID order.
Console.WriteLine("ExecuteQuery, names: " + string.Join(", ", wrapper.ExecuteQuery("SELECT NAME FROM CITIES ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0])));
Console.WriteLine("ExecuteScalar, name of 2: " + wrapper.ExecuteScalar("SELECT NAME FROM CITIES WHERE ID = 2"));

TransactionBuffer changes = new TransactionBuffer();
changes.EditBuffer.Add("1", FromWkt("1", "NAME", "Moved point", "POINT (5 6)"));
changes.DeleteBuffer.Add("2");
// CITIES has only ID, NAME and GEOM, so this feature's POPULATION column shows how a failing add
// appears in the result.
changes.AddBuffer.Add("4", FromWkt("4", "POPULATION", "100", "POINT (7 8)"));
PrintResult("Edited 1, deleted 2, added 4 naming a missing column", wrapper.CommitTransaction(changes));
Print("All features", wrapper.GetAllFeatures(new[] { "NAME" }));
wrapper.BuildIndex(BuildIndexMode.Rebuild);
// Reads back the name of the spatial index that BuildIndex left on CITIES.
Console.WriteLine("Index built: " + wrapper.ExecuteScalar("SELECT INDEX_NAME FROM USER_SDO_INDEX_INFO WHERE TABLE_NAME = 'CITIES'"));

// Gtype 2002 is a two-dimensional line; the element triple (1, 2, 2) starts at the first ordinate
// with etype 2 and interpretation 2, a circular arc through the three given points.
SdoGeometry arc = new SdoGeometry { Sdo_Gtype = 2002, ElemArray = new decimal[] { 1, 2, 2 }, OrdinatesArray = new decimal[] { 0, 0, 1, 1, 2, 0 } };
Console.WriteLine("Arc through (0 0), (1 1), (2 0): " + new WKBReader().Read(OracleFeatureParser.GetOracleFeatureWkb(arc)).AsText());

// Goes from WKT to a geometry to WKB, the form Feature takes; column must not be "ID", since the
// initializer's Add throws on a duplicate key.
static Feature FromWkt(string id, string column, string value, string wkt)
{
	return new Feature(new WKBWriter().Write(new WKTReader().Read(wkt)), id, new Dictionary<string, string> { { "ID", id }, { column, value } });
}

static void Print(string title, IEnumerable<Feature> features)
{
	Console.WriteLine(title + ":");
	foreach (Feature feature in features)
	{
		string columns = string.Join(" ", feature.ColumnValues.Select(c => c.Key + "=" + c.Value));
		// The WKB that each feature holds is read back and printed as WKT.
		Console.WriteLine("  " + feature.Id + ": " + columns + " " + new WKBReader().Read(feature.GetWellKnownBinary()).AsText());
	}
}

static void PrintResult(string title, TransactionResult result)
{
	Console.WriteLine(title + ": " + result.TotalSuccessCount + " succeeded, " + result.TotalFailureCount + " failed");
	// Each failure reason is printed under its key, one line apiece.
	foreach (KeyValuePair<string, string> reason in result.FailureReasons)
	{
		Console.WriteLine("  " + reason.Key + ": " + reason.Value);
	}
}
