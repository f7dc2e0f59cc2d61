// Stand-in for Poly2Tri as bundled in the A* Pathfinding Project (Pathfinding.Poly2Tri). Plain: the input passes through, and
// Triangulate fans the polygon's own points from its first point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pathfinding.Poly2Tri
{
	public partial class TriangulationPoint
	{
		public double X, Y;
		public TriangulationPoint(double x, double y) { X = x; Y = y; }
	}

	public partial class PolygonPoint : TriangulationPoint
	{
		public PolygonPoint(double x, double y) : base(x, y) { }
	}

	public partial class DelaunayTriangle
	{
		public readonly TriangulationPoint[] Points;
		public DelaunayTriangle(TriangulationPoint p1, TriangulationPoint p2, TriangulationPoint p3) { Points = new[] { p1, p2, p3 }; }
	}

	public partial class Polygon
	{
		readonly List<TriangulationPoint> m_Points;
		public Polygon(IList<PolygonPoint> points) { m_Points = points.Cast<TriangulationPoint>().ToList(); }
		public IList<TriangulationPoint> Points => m_Points;
		public IList<DelaunayTriangle> Triangles { get; internal set; }
	}

	public static partial class P2T
	{
		public static void Triangulate(Polygon p)
		{
			var tris = new List<DelaunayTriangle>();
			for (int i = 1; i + 1 < p.Points.Count; i++) tris.Add(new DelaunayTriangle(p.Points[0], p.Points[i], p.Points[i + 1]));
			p.Triangles = tris;
		}
	}
}
