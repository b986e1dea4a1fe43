// Stand-in for the host GIS library's shapes: only the members that the wrapper, the example and the tests use.
using System.Collections.ObjectModel;

namespace ThinkGeo.MapSuite.Core
{
	public abstract class BaseShape
	{
	}

	public class PointShape : BaseShape
	{
		public PointShape(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }

		/// <summary>
		/// Z has no setter and no constructor assigns it, so it is always 0 in this stub, unlike
		/// the host library's PointShape, whose Z can be set.
		/// </summary>
		public double Z { get; }
	}

	public struct Vertex
	{
		public Vertex(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}

	public class LineShape : BaseShape
	{
		public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();
	}

	public class RingShape
	{
		public Collection<Vertex> Vertices { get; } = new Collection<Vertex>();
	}

	public class PolygonShape : BaseShape
	{
		public RingShape OuterRing { get; } = new RingShape();

		public Collection<RingShape> InnerRings { get; } = new Collection<RingShape>();
	}

	public class MultipointShape : BaseShape
	{
		public Collection<PointShape> Points { get; } = new Collection<PointShape>();
	}

	public class MultilineShape : BaseShape
	{
		public Collection<LineShape> Lines { get; } = new Collection<LineShape>();
	}

	public class MultipolygonShape : BaseShape
	{
		public Collection<PolygonShape> Polygons { get; } = new Collection<PolygonShape>();
	}

	public class RectangleShape : BaseShape
	{
		public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
		{
			UpperLeftPoint = new PointShape(upperLeftX, upperLeftY);
			LowerRightPoint = new PointShape(lowerRightX, lowerRightY);
		}

		public PointShape UpperLeftPoint { get; }

		public PointShape LowerRightPoint { get; }
	}
}
