// Stand-in for the host GIS library's enumerations that the wrapper names.
namespace ThinkGeo.MapSuite.Core
{
	/// <summary>
	/// Invalid, then the well-known binary type codes.
	/// </summary>
	public enum WellKnownType
	{
		Invalid = 0,
		Point = 1,
		Line = 2,
		Polygon = 3,
		Multipoint = 4,
		Multiline = 5,
		Multipolygon = 6,
		GeometryCollection = 7
	}

	public enum BuildIndexMode
	{
		DoNotRebuild,
		Rebuild
	}

	public enum DatabaseConnectionMode
	{
		Default,
		PersistedOpen
	}

	public enum ExecutingSqlStatementType
	{
		GetFeaturesInsideBoundingBoxEx,
		GetFeaturesOutsideBoundingBoxEx,
		GetFeaturesForDrawing,
		GetAllFeatures,
		GetCount,
		GetColumns,
		GetFirstGeometryType,
		GetBoundingBox,
		BuildIndex,
		CommitTransaction,
		ExecuteNonQuery,
		ExecuteQuery,
		ExecuteScalar
	}
}
