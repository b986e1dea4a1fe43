// Part of the Oracle stand-in: the SQL functions of Oracle Spatial that the wrapper's statements call, registered on
// each SQLite connection. Geometries are built with NetTopologySuite from their elements; arcs and circles are taken
// through their given points, and SDO_RELATE takes every mask as ANYINTERACT.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Oracle.DataAccess.Types;

namespace Oracle.DataAccess.Client
{
	internal static class OracleSpatial
	{
		private static readonly GeometryFactory Factory = new GeometryFactory();

		internal static void Register(SqliteConnection connection)
		{
			foreach (string constructor in UdtValue.Constructors)
			{
				connection.CreateFunction(constructor, (object[] arguments) => UdtValue.Construct(constructor, arguments), true);
			}

			connection.CreateFunction("SDO_GTYPE", (string geometry) => geometry == null ? null : (long?)(decimal)Parse(geometry)["SDO_GTYPE"], true);
			connection.CreateFunction("GET_WKB", (string geometry) => geometry == null ? null : new WKBWriter().Write(ToGeometry(Parse(geometry))), true);
			// The third argument is ignored here, while Oracle's SDO_FILTER reads options from it.
			connection.CreateFunction("SDO_FILTER", (string first, string second, string parameters) => Compare(first, second, (a, b) => a.EnvelopeInternal.Intersects(b.EnvelopeInternal)), true);
			connection.CreateFunction("SDO_RELATE", (string first, string second, string mask) => Compare(first, second, (a, b) => a.Intersects(b)), true);
		}

		private static UdtValue Parse(string geometry)
		{
			return (UdtValue)UdtValue.Parse(geometry);
		}

		private static string Compare(string first, string second, Func<Geometry, Geometry, bool> test)
		{
			if (first == null || second == null)
			{
				return null;
			}

			return test(ToGeometry(Parse(first)), ToGeometry(Parse(second))) ? "TRUE" : "FALSE";
		}

		private static Geometry ToGeometry(UdtValue geometry)
		{
			int gtype = (int)(decimal)geometry["SDO_GTYPE"];
			int dimension = gtype / 1000;
			UdtValue point = (UdtValue)geometry["SDO_POINT"];
			UdtValue elementInfo = (UdtValue)geometry["SDO_ELEM_INFO"];
			if (elementInfo == null)
			{
				return Factory.CreatePoint(new Coordinate((double)(decimal)point["X"], (double)(decimal)point["Y"]));
			}

			int[] elements = elementInfo.Arguments.Select(e => (int)(decimal)e).ToArray();
			double[] ordinates = ((UdtValue)geometry["SDO_ORDINATES"]).Arguments.Select(o => (double)(decimal)o).ToArray();
			List<KeyValuePair<int, Coordinate[]>> parts = new List<KeyValuePair<int, Coordinate[]>>();
			for (int i = 0; i < elements.Length;)
			{
				int elementType = elements[i + 1];
				int interpretation = elements[i + 2];
				int start = elements[i] - 1;
				// The pieces of a compound line or ring follow it, and are read with it.
				int next = i + 3 + (elementType % 1000 == 4 || elementType % 1000 == 5 ? interpretation * 3 : 0);
				int end = next < elements.Length ? elements[next] - 1 : ordinates.Length;
				Coordinate[] points = Enumerable.Range(0, (end - start) / dimension)
					.Select(k => new Coordinate(ordinates[start + k * dimension], ordinates[start + k * dimension + 1])).ToArray();
				if (elementType % 1000 == 3 && interpretation == 3)
				{
					points = new[] { points[0], new Coordinate(points[1].X, points[0].Y), points[1], new Coordinate(points[0].X, points[1].Y) };
				}

				if (elementType > 1000 && !points[0].Equals2D(points[points.Length - 1]))
				{
					points = points.Append(points[0]).ToArray();
				}

				parts.Add(new KeyValuePair<int, Coordinate[]>(elementType, points));
				i = next;
			}

			switch (gtype % 100)
			{
				case 1:
					return Factory.CreatePoint(parts[0].Value[0]);
				case 2:
					return Factory.CreateLineString(parts[0].Value);
				case 3:
					return ToPolygons(parts)[0];
				case 5:
					return Factory.CreateMultiPointFromCoords(parts.SelectMany(part => part.Value).ToArray());
				case 6:
					return Factory.CreateMultiLineString(parts.Select(part => Factory.CreateLineString(part.Value)).ToArray());
				case 7:
					return Factory.CreateMultiPolygon(ToPolygons(parts));
				// A collection, a gtype ending in 04, throws here, while Oracle Spatial accepts
				// collections.
				default:
					throw new NotSupportedException("SDO_GTYPE " + gtype);
			}
		}

		/// <summary>
		/// An exterior ring (1003, 1005) starts a polygon; an interior ring (2003, 2005) is a hole of the polygon before it.
		/// </summary>
		private static Polygon[] ToPolygons(List<KeyValuePair<int, Coordinate[]>> rings)
		{
			List<List<LinearRing>> polygons = new List<List<LinearRing>>();
			foreach (KeyValuePair<int, Coordinate[]> ring in rings)
			{
				if (ring.Key / 1000 == 1)
				{
					polygons.Add(new List<LinearRing>());
				}

				polygons[polygons.Count - 1].Add(Factory.CreateLinearRing(ring.Value));
			}

			return polygons.Select(polygon => Factory.CreatePolygon(polygon[0], polygon.Skip(1).ToArray())).ToArray();
		}
	}
}
