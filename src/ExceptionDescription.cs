namespace OracleApiWrapper
{
	/// <summary>
	/// Messages of the errors that OracleFeatureParser raises for geometries it cannot read.
	/// </summary>
	public static class ExceptionDescription
	{
		public const string NotValidGtype = "The SDO_GTYPE is not a valid geometry type.";
		public const string NotSupportShape = "The geometry type or shape is not supported.";
		public const string NotValidInterpretation = "The element's interpretation is not valid for its type.";
		public const string NotValidEtype = "The element type in SDO_ELEM_INFO is not valid.";
	}
}
