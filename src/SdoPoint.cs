/*
 * Carries an MDSYS.SDO_POINT_TYPE, the value of SdoGeometry.Point, in the same way: it is read
 * through ToCustomObject and written through FromCustomObject.
 */
using System;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;

namespace OracleApiWrapper
{
	/// <summary>
	/// Oracle custom type for MDSYS.SDO_POINT_TYPE.
	/// </summary>
	[OracleCustomTypeMapping("MDSYS.SDO_POINT_TYPE")]
	public class SdoPoint : IOracleCustomType, IOracleCustomTypeFactory
	{
		/// <summary>
		/// Each ordinate is nullable because the type's attributes may be NULL.
		/// </summary>
		public decimal? X { get; set; }

		public decimal? Y { get; set; }

		/// <summary>
		/// Null for a two-dimensional point.
		/// </summary>
		public decimal? Z { get; set; }

		public IOracleCustomType CreateObject()
		{
			return new SdoPoint();
		}

		public void FromCustomObject(OracleConnection con, IntPtr pUdt)
		{
			OracleUdt.SetValue(con, pUdt, "X", X);
			OracleUdt.SetValue(con, pUdt, "Y", Y);
			OracleUdt.SetValue(con, pUdt, "Z", Z);
		}

		public void ToCustomObject(OracleConnection con, IntPtr pUdt)
		{
			X = (decimal?)OracleUdt.GetValue(con, pUdt, "X");
			Y = (decimal?)OracleUdt.GetValue(con, pUdt, "Y");
			Z = (decimal?)OracleUdt.GetValue(con, pUdt, "Z");
		}
	}
}
