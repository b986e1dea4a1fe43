/*
 * Carries an MDSYS.SDO_GEOMETRY between the Oracle client and .NET: the client makes an empty
 * instance through CreateObject, fills it with ToCustomObject when a value is read, and reads it
 * with FromCustomObject when the object is bound as a parameter.
 */
using System;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;

namespace OracleApiWrapper
{
	/// <summary>
	/// Oracle custom type for MDSYS.SDO_GEOMETRY.
	/// </summary>
	[OracleCustomTypeMapping("MDSYS.SDO_GEOMETRY")]
	public class SdoGeometry : IOracleCustomType, IOracleCustomTypeFactory
	{
		public decimal? Sdo_Gtype { get; set; }

		public decimal? Sdo_Srid { get; set; }

		public SdoPoint Point { get; set; }

		/// <summary>
		/// Triples of starting ordinate (counted from 1), element type and interpretation, which
		/// index into OrdinatesArray.
		/// </summary>
		public decimal[] ElemArray { get; set; }

		public decimal[] OrdinatesArray { get; set; }

		public IOracleCustomType CreateObject()
		{
			return new SdoGeometry();
		}

		public void FromCustomObject(OracleConnection con, IntPtr pUdt)
		{
			// These attribute names must match those of the Oracle type exactly.
			OracleUdt.SetValue(con, pUdt, "SDO_GTYPE", Sdo_Gtype);
			OracleUdt.SetValue(con, pUdt, "SDO_SRID", Sdo_Srid);
			OracleUdt.SetValue(con, pUdt, "SDO_POINT", Point);
			OracleUdt.SetValue(con, pUdt, "SDO_ELEM_INFO", ElemArray);
			OracleUdt.SetValue(con, pUdt, "SDO_ORDINATES", OrdinatesArray);
		}

		public void ToCustomObject(OracleConnection con, IntPtr pUdt)
		{
			Sdo_Gtype = (decimal?)OracleUdt.GetValue(con, pUdt, "SDO_GTYPE");
			Sdo_Srid = (decimal?)OracleUdt.GetValue(con, pUdt, "SDO_SRID");
			Point = (SdoPoint)OracleUdt.GetValue(con, pUdt, "SDO_POINT");
			ElemArray = (decimal[])OracleUdt.GetValue(con, pUdt, "SDO_ELEM_INFO");
			OrdinatesArray = (decimal[])OracleUdt.GetValue(con, pUdt, "SDO_ORDINATES");
		}
	}
}
