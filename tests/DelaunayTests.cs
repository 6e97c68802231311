/*
 * Checks DCELUtils.ConstrainDelaunayTriangulation on fans of triangles: it must make a given
 * vertex pair an edge while every triangle stays counter-clockwise, Delaunay on each side of that
 * edge and covering the same hull. Fan builds the input, AssertValidTriangulation holds the shared
 * checks, and the facts cover a square, a pair already joined, a list without siblings and a
 * constraint crossing three diagonals.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Utils.DCEL;
using Xunit;
using static Helpers;

public class DelaunayTests
{
    /// <summary>Triangles fanned from the first point, over shared vertices with linked siblings.</summary>
    static DoublyConnectedEdgeList Fan(params Vector2[] hull)
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        foreach (Vector2 p in hull)
        {
            new Vertex(dcel, p);
        }
        List<Vertex> v = dcel.vertices;
        // Each triangle joins v[0] with two neighbours on the hull, so n points give n - 2
        // triangles and every fan diagonal meets v[0].
        for (int i = 1; i < v.Count - 1; i++)
        {
            dcel.CreatePolygon(new[] { v[0], v[i], v[i + 1] });
        }
        LinkSiblings(dcel);
        return dcel;
    }

    static void AssertValidTriangulation(DoublyConnectedEdgeList dcel, Vertex v0, Vertex v1, int triangles)
    {
        HalfEdge constrained = dcel.GetEdgeBetween(v0, v1);
        Assert.NotNull(constrained);
        Assert.NotNull(constrained.sibling);
        Assert.Equal("", Errors(dcel.SanityCheck));
        Assert.Equal(triangles, dcel.polygons.Count);
        // Three edges per triangle means no edge is left outside a triangle.
        Assert.Equal(triangles * 3, dcel.edges.Count);
        Vector2 constraint = v1.position - v0.position;
        foreach (Polygon p in dcel.polygons)
        {
            HalfEdge e = p.firstEdge;
            // Each loop closes after three edges, and turning from b - a to c - a must be
            // counter-clockwise.
            Assert.Same(e, e.next.next.next);
            Vector2 a = e.vertex.position, b = e.next.vertex.position, c = e.next.next.vertex.position;
            Assert.True((b - a).Cross2D(c - a) > 0);

            // Delaunay on each side of the constraint: no vertex of that side inside the circumcircle
            float side = constraint.Cross2D(a + b + c - 3 * v0.position);
            foreach (Vertex w in dcel.vertices)
            {
                Vector2 d = w.position;
                if (constraint.Cross2D(d - v0.position) * side <= 0) continue;
                Vector2 ad = a - d, bd = b - d, cd = c - d;
                // The in-circle determinant, positive when d lies inside the circumcircle of the
                // counter-clockwise triangle; 1e-3 allows for rounding and for points on the
                // circle, as with the square's four corners.
                float det = ad.sqrMagnitude * bd.Cross2D(cd) - bd.sqrMagnitude * ad.Cross2D(cd) + cd.sqrMagnitude * ad.Cross2D(bd);
                Assert.True(det < 1e-3f, $"vertex {dcel.vertices.IndexOf(w)} inside a circumcircle");
            }
        }
        // A 0.5 grid from -0.9 over the hulls' range: a point must be in some triangle exactly
        // when it is inside the vertex list read in order as the hull.
        for (float x = -0.9f; x < 9; x += 0.5f)
        {
            for (float y = -0.9f; y < 9; y += 0.5f)
            {
                Vector2 point = V(x, y);
                bool inHull = MathHelpers.IsPointInPolygon(ref point, dcel.vertices.ConvertAll(v => v.position).ToArray());
                Assert.Equal(inHull, dcel.FindPolygonForPoint(ref point) != null);
            }
        }
    }

    [Fact]
    public void ConstrainedPairBecomesAnEdge()
    {
        DoublyConnectedEdgeList dcel = Fan(Square(4));
        List<Vertex> v = dcel.vertices;
        List<Polygon> before = new List<Polygon>(dcel.polygons);

        // A pair joined already leaves the list as it was
        DCELUtils.ConstrainDelaunayTriangulation(new[] { v[0], v[2] });
        Assert.Equal(before, dcel.polygons);

        // v[1] to v[3] crosses that diagonal, which must give way, leaving two triangles.
        DCELUtils.ConstrainDelaunayTriangulation(new[] { v[1], v[3] });
        AssertValidTriangulation(dcel, v[1], v[3], 2);
        Assert.Null(dcel.GetEdgeBetween(v[0], v[2]));

        // Without siblings the walk cannot cross: it logs and skips
        dcel = Fan(Square(4));
        // With the links cleared there is no neighbour to cross into, so the call reports and
        // changes no polygon.
        dcel.edges.ForEach(e => e.sibling = null);
        before = new List<Polygon>(dcel.polygons);
        string errors = Errors(() => DCELUtils.ConstrainDelaunayTriangulation(new[] { dcel.vertices[1], dcel.vertices[3] }));
        Assert.Contains("with no sibling", errors);
        Assert.Equal(before, dcel.polygons);
    }

    [Fact]
    public void ConstrainedPairCrossingSeveralTriangles()
    {
        DoublyConnectedEdgeList dcel = Fan(V(0, 0), V(4, -1), V(9, 0), V(5, 5), V(0, 9), V(-1, 4));
        List<Vertex> v = dcel.vertices;
        // v[0] is the only vertex with x + y below 3, the line from (4, -1) to (-1, 4), so all
        // three fan diagonals cross it and four triangles remain without the diagonal from v[0] to
        // v[3].
        DCELUtils.ConstrainDelaunayTriangulation(new[] { v[1], v[5] });
        AssertValidTriangulation(dcel, v[1], v[5], 4);
        Assert.Null(dcel.GetEdgeBetween(v[0], v[3]));
    }
}
