/*
 * Checks that OracleFeatureParser.GetOracleFeatureWkb turns an SdoGeometry into well-known binary,
 * by reading the result back with NetTopologySuite and comparing coordinates. Parse builds the
 * SdoGeometry from a gtype, element-info triplets (start offset from 1, etype, interpretation) and
 * flat ordinates. Points pairs a flat x,y list into coordinates, and AssertOnCircle checks each
 * distance from a centre to nine decimal places, because arcs come back as many straight vertices.
 * The cases cover points, straight and arc lines, compound lines, rectangles, circles, multi
 * geometries, three-dimensional ordinates and refused input.
 */
using System;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Xunit;

namespace OracleApiWrapper.Tests
{
	public class OracleFeatureParserTests
	{
		private static Geometry Parse(int gtype, decimal[] elements, params decimal[] ordinates)
		{
			// Sets no Point member, so every coordinate must come from the element info and the
			// ordinates.
			SdoGeometry geometry = new SdoGeometry { Sdo_Gtype = gtype, ElemArray = elements, OrdinatesArray = ordinates };
			return new WKBReader().Read(OracleFeatureParser.GetOracleFeatureWkb(geometry));
		}

		private static Coordinate[] Points(params double[] xy)
		{
			return Enumerable.Range(0, xy.Length / 2).Select(i => new Coordinate(xy[i * 2], xy[i * 2 + 1])).ToArray();
		}

		private static void AssertOnCircle(Coordinate[] points, double centerX, double centerY, double radius)
		{
			Assert.All(points, p => Assert.Equal(radius, Math.Sqrt(Math.Pow(p.X - centerX, 2) + Math.Pow(p.Y - centerY, 2)), 9));
		}

		[Fact]
		public void PointHeldInPointMember()
		{
			// A point held only in the Point member, with no element info or ordinates.
			SdoGeometry geometry = new SdoGeometry { Sdo_Gtype = 2001, Point = new SdoPoint { X = 3, Y = 4 } };
			byte[] wkb = OracleFeatureParser.GetOracleFeatureWkb(geometry);

			// The WKB starts with byte order 1 (little-endian), then type 1 (point).
			Assert.Equal(new byte[] { 1, 1, 0, 0, 0 }, wkb.Take(5));
			Assert.Equal(Points(3, 4), new WKBReader().Read(wkb).Coordinates);
		}

		[Fact]
		public void Line()
		{
			LineString line = (LineString)Parse(2002, new decimal[] { 1, 2, 1 }, 0, 0, 1, 1, 2, 0);

			Assert.Equal(Points(0, 0, 1, 1, 2, 0), line.Coordinates);
		}

		[Fact]
		public void PolygonWithInnerRing()
		{
			// The exterior ring 1003 starts at ordinate 1 with five points. The interior ring 2003
			// starts at ordinate 11.
			Polygon polygon = (Polygon)Parse(2003, new decimal[] { 1, 1003, 1, 11, 2003, 1 }, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0, 2, 2, 2, 4, 4, 4, 2, 2);

			Assert.Equal(Points(0, 0, 10, 0, 10, 10, 0, 10, 0, 0), polygon.Shell.Coordinates);
			Assert.Equal(Points(2, 2, 2, 4, 4, 4, 2, 2), Assert.Single(polygon.Holes).Coordinates);
		}

		[Fact]
		public void RectangleAsOuterAndInnerRingWalksCornersInOppositeOrders()
		{
			// Each ring is a rectangle given by two corners. The exterior ring (0,0)-(10,10) is
			// walked counterclockwise and the interior ring (2,2)-(4,4) clockwise, each closed on
			// its first corner.
			Polygon polygon = (Polygon)Parse(2003, new decimal[] { 1, 1003, 3, 5, 2003, 3 }, 0, 0, 10, 10, 2, 2, 4, 4);

			Assert.Equal(Points(0, 0, 10, 0, 10, 10, 0, 10, 0, 0), polygon.Shell.Coordinates);
			Assert.Equal(Points(2, 2, 2, 4, 4, 4, 4, 2, 2, 2), Assert.Single(polygon.Holes).Coordinates);
		}

		[Fact]
		public void SingleArcLineFollowsTheCircleThroughItsThreePoints()
		{
			// Interpretation 2 is a circular arc. (0,0), (1,1) and (2,0) lie on the circle of
			// radius 1 centred at (1,0), and the arc goes over the top.
			Coordinate[] arc = Parse(2002, new decimal[] { 1, 2, 2 }, 0, 0, 1, 1, 2, 0).Coordinates;

			Assert.Equal(new Coordinate(0, 0), arc.First());
			Assert.Equal(new Coordinate(2, 0), arc.Last());
			AssertOnCircle(arc, 1, 0, 1);
			Assert.All(arc, p => Assert.True(p.Y >= -1e-9));
			// An arc comes back as its two end points plus 190 points between them.
			Assert.Equal(192, arc.Length);
		}

		[Fact]
		public void CompoundLineOfStraightPieceAndArc()
		{
			// Etype 4 is a compound line of two parts: a straight piece from ordinate 1, (-1,0) to
			// (0,0), then an arc from ordinate 3 that starts on the shared vertex (0,0).
			Coordinate[] line = Parse(2002, new decimal[] { 1, 4, 2, 1, 2, 1, 3, 2, 2 }, -1, 0, 0, 0, 1, 1, 2, 0).Coordinates;

			Assert.Equal(Points(-1, 0, 0, 0), line.Take(2));
			Assert.Single(line, p => p.Equals2D(new Coordinate(0, 0)));
			Assert.Equal(new Coordinate(2, 0), line.Last());
			AssertOnCircle(line.Skip(1).ToArray(), 1, 0, 1);
			// The arc's 192 points plus the leading (-1,0) make 193, so the shared vertex is not
			// repeated.
			Assert.Equal(193, line.Length);
		}

		[Fact]
		public void CircleRingIsAClosedFullTurnOnTheCircle()
		{
			// Interpretation 4 is a circle through three of its points. (5,0), (0,5) and (-5,0)
			// fix the centre at the origin and the radius at 5.
			Coordinate[] ring = ((Polygon)Parse(2003, new decimal[] { 1, 1003, 4 }, 5, 0, 0, 5, -5, 0)).Shell.Coordinates;

			Assert.Equal(384, ring.Length);
			Assert.Equal(new Coordinate(5, 0), ring.First());
			Assert.Equal(ring.First(), ring.Last());
			AssertOnCircle(ring, 0, 0, 5);
			// A point near (-5,0) shows that the ring goes all the way around, not just along the
			// arc through the three given points.
			Assert.Contains(ring, p => p.X < -4.9);
		}

		[Fact]
		public void LineOfTwoArcsKeepsTheirJunction()
		{
			// Five ordinate pairs make two arcs that share (2,0). The second arc, through (2,0),
			// (3,-1) and (4,0), has its centre at (3,0) and radius 1.
			Coordinate[] line = Parse(2002, new decimal[] { 1, 2, 2 }, 0, 0, 1, 1, 2, 0, 3, -1, 4, 0).Coordinates;

			// There are 190 points inside each arc plus the three distinct end points (0,0), (2,0)
			// and (4,0).
			Assert.Equal(190 * 2 + 2 + 1, line.Length);
			Assert.Single(line, p => p.Equals2D(new Coordinate(2, 0)));
			AssertOnCircle(line.TakeWhile(p => p.X <= 2).ToArray(), 1, 0, 1);
			AssertOnCircle(line.SkipWhile(p => p.X < 2).ToArray(), 3, 0, 1);
		}

		[Fact]
		public void CompoundLineWithArcBeforeStraightPieceHasTheSharedVertexOnce()
		{
			// The arc starts at ordinate 1. The straight piece starts at ordinate 5, which is its
			// shared start (2,0), and runs to (4,0).
			Coordinate[] line = Parse(2002, new decimal[] { 1, 4, 2, 1, 2, 2, 5, 2, 1 }, 0, 0, 1, 1, 2, 0, 4, 0).Coordinates;

			Assert.Equal(new Coordinate(0, 0), line.First());
			Assert.Single(line, p => p.Equals2D(new Coordinate(2, 0)));
			Assert.Equal(Points(2, 0, 4, 0), line.Skip(line.Length - 2));
			// The arc's 192 points plus the final (4,0) make 193.
			Assert.Equal(193, line.Length);
		}

		[Fact]
		public void ThreeDimensionalMultipointKeepsXAndY()
		{
			// The leading 3 in gtype 3005 means three ordinates per point. Element {1,1,3} is a
			// cluster of three points, so the Z values 3, 6 and 9 are dropped.
			MultiPoint points = (MultiPoint)Parse(3005, new decimal[] { 1, 1, 3 }, 1, 2, 3, 4, 5, 6, 7, 8, 9);

			Assert.Equal(Points(1, 2, 4, 5, 7, 8), points.Coordinates);
		}

		[Fact]
		public void MultilineHoldingCompoundElement()
		{
			// A straight line starts at ordinate 1, and a compound element of two parts follows at
			// ordinate 5: a straight piece from (5,5) to (6,5), then from ordinate 7 an arc
			// through (6,5), (7,6) and (8,5) centred at (7,5).
			MultiLineString lines = (MultiLineString)Parse(2006, new decimal[] { 1, 2, 1, 5, 4, 2, 5, 2, 1, 7, 2, 2 }, 0, 0, 1, 0, 5, 5, 6, 5, 7, 6, 8, 5);

			Assert.Equal(2, lines.NumGeometries);
			Assert.Equal(Points(0, 0, 1, 0), lines.GetGeometryN(0).Coordinates);
			Coordinate[] compound = lines.GetGeometryN(1).Coordinates;
			Assert.Equal(Points(5, 5, 6, 5), compound.Take(2));
			Assert.Equal(new Coordinate(8, 5), compound.Last());
			AssertOnCircle(compound.Skip(1).ToArray(), 7, 5, 1);
		}

		[Fact]
		public void MultipolygonWithHole()
		{
			// Two exterior rings start at ordinates 1 and 11. The interior ring at 21 belongs to
			// the exterior ring before it, the second one.
			MultiPolygon polygons = (MultiPolygon)Parse(2007, new decimal[] { 1, 1003, 1, 11, 1003, 1, 21, 2003, 1 },
				0, 0, 1, 0, 1, 1, 0, 1, 0, 0, 10, 10, 20, 10, 20, 20, 10, 20, 10, 10, 12, 12, 12, 14, 14, 14, 14, 12, 12, 12);

			Assert.Equal(2, polygons.NumGeometries);
			Assert.Equal(Points(0, 0, 1, 0, 1, 1, 0, 1, 0, 0), ((Polygon)polygons.GetGeometryN(0)).Shell.Coordinates);
			Assert.Empty(((Polygon)polygons.GetGeometryN(0)).Holes);
			Polygon second = (Polygon)polygons.GetGeometryN(1);
			Assert.Equal(Points(10, 10, 20, 10, 20, 20, 10, 20, 10, 10), second.Shell.Coordinates);
			Assert.Equal(Points(12, 12, 12, 14, 14, 14, 14, 12, 12, 12), Assert.Single(second.Holes).Coordinates);
		}

		[Theory]
		[InlineData(200, 2, 1, ExceptionDescription.NotValidGtype)]
		[InlineData(2002, 3, 1, ExceptionDescription.NotValidEtype)]
		[InlineData(2002, 2, 5, ExceptionDescription.NotValidInterpretation)]
		[InlineData(2004, 2, 1, ExceptionDescription.NotSupportShape)]
		public void UnreadableGeometriesAreRefused(int gtype, int elementType, int interpretation, string message)
		{
			// Assert.Throws<Exception> needs exactly System.Exception, not a subclass. The cases
			// are a three-digit gtype, etype 3 on a line, interpretation 5, and gtype 2004, a
			// collection.
			Exception error = Assert.Throws<Exception>(() => Parse(gtype, new decimal[] { 1, elementType, interpretation }, 0, 0, 1, 1));

			Assert.Equal(message, error.Message);
		}
	}
}
