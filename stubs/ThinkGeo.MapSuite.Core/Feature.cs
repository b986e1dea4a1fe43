// Stand-in for the host GIS library's Feature: it keeps its well-known binary and reads it with NetTopologySuite.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace ThinkGeo.MapSuite.Core
{
	public class Feature
	{
		private readonly byte[] wellKnownBinary;

		public Feature(byte[] wellKnownBinary)
			: this(wellKnownBinary, null, new Dictionary<string, string>())
		{
		}

		public Feature(byte[] wellKnownBinary, string id, Dictionary<string, string> columnValues)
		{
			this.wellKnownBinary = wellKnownBinary;
			Id = id;
			ColumnValues = columnValues;
		}

		public string Id { get; }

		public Dictionary<string, string> ColumnValues { get; }

		public byte[] GetWellKnownBinary()
		{
			return wellKnownBinary;
		}

		/// <summary>
		/// Reads the type code after the byte-order mark; a code outside 1 to 7, such as the empty geometry's 0, is Invalid.
		/// </summary>
		public WellKnownType GetWellKnownType()
		{
			ReadOnlySpan<byte> code = wellKnownBinary.AsSpan(1, 4);
			int type = wellKnownBinary[0] == 0 ? BinaryPrimitives.ReadInt32BigEndian(code) : BinaryPrimitives.ReadInt32LittleEndian(code);
			return type >= 1 && type <= 7 ? (WellKnownType)type : WellKnownType.Invalid;
		}

		public BaseShape GetShape()
		{
			return ToShape(new WKBReader().Read(wellKnownBinary));
		}

		private static BaseShape ToShape(Geometry geometry)
		{
			switch (geometry)
			{
				case Point point:
					return new PointShape(point.X, point.Y);
				case LineString line:
					LineShape lineShape = new LineShape();
					AddVertices(lineShape.Vertices, line);
					return lineShape;
				case Polygon polygon:
					PolygonShape polygonShape = new PolygonShape();
					AddVertices(polygonShape.OuterRing.Vertices, polygon.Shell);
					foreach (LinearRing hole in polygon.Holes)
					{
						RingShape ring = new RingShape();
						AddVertices(ring.Vertices, hole);
						polygonShape.InnerRings.Add(ring);
					}
					return polygonShape;
				case MultiPoint multipoint:
					MultipointShape multipointShape = new MultipointShape();
					foreach (Geometry part in multipoint.Geometries)
					{
						multipointShape.Points.Add((PointShape)ToShape(part));
					}
					return multipointShape;
				case MultiLineString multiline:
					MultilineShape multilineShape = new MultilineShape();
					foreach (Geometry part in multiline.Geometries)
					{
						multilineShape.Lines.Add((LineShape)ToShape(part));
					}
					return multilineShape;
				case MultiPolygon multipolygon:
					MultipolygonShape multipolygonShape = new MultipolygonShape();
					foreach (Geometry part in multipolygon.Geometries)
					{
						multipolygonShape.Polygons.Add((PolygonShape)ToShape(part));
					}
					return multipolygonShape;
				default:
					throw new NotSupportedException(geometry.GeometryType);
			}
		}

		private static void AddVertices(ICollection<Vertex> vertices, LineString line)
		{
			foreach (Coordinate coordinate in line.Coordinates)
			{
				vertices.Add(new Vertex(coordinate.X, coordinate.Y));
			}
		}
	}
}
