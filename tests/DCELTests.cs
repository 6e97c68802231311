/*
 * Exercises the doubly connected edge list through xUnit facts: polygons over shared vertices,
 * lookups, removal and cleanup, the sanity report, deep copies, subdivision, inward offsets,
 * Blender script text and edge spans. Each fact builds a fresh list from Square and V positions,
 * often links siblings, and checks counts, positions and object identity. Errors runs a call and
 * returns the text it reports, so an empty string means no complaint.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Utils;
using Utils.DCEL;
using Xunit;
using static Helpers;

public class DCELTests
{
    /// <summary>
    /// Start positions from firstEdge onward, so comparing with an expected array also checks which
    /// edge comes first.
    /// </summary>
    static List<Vector2> Positions(Polygon p)
    {
        List<Vector2> positions = new List<Vector2>();
        p.firstEdge.ForEachEdgeInLoop(e => { positions.Add(e.vertex.position); return true; });
        return positions;
    }

    [Fact]
    public void CreatePolygonRegistersVerticesEdgesAndPolygon()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon square = dcel.CreatePolygon(Square(1));
        // Square(1) runs counter-clockwise from the origin, and the loop starts at the first
        // position given.
        Assert.Equal(new[] { V(0, 0), V(1, 0), V(1, 1), V(0, 1) }, Positions(square));
        Assert.All(dcel.edges, e => Assert.Same(square, e.polygon));

        // A second polygon over shared vertices adds edges, not vertices
        Vertex top = new Vertex(dcel, V(0.5f, 2));
        Polygon roof = dcel.CreatePolygon(new[] { dcel.vertices[3], dcel.vertices[2], top });
        // The roof adds one vertex and three edges: 4 + 1 vertices, 4 + 3 edges, two polygons.
        Assert.Equal((5, 7, 2), (dcel.vertices.Count, dcel.edges.Count, dcel.polygons.Count));
        // (1,1) starts one square edge and then one roof edge, in the order they were made, so
        // edges[1] belongs to the roof.
        Assert.Equal(2, dcel.vertices[2].edges.Count);
        Assert.Same(roof, dcel.vertices[2].edges[1].polygon);
    }

    [Fact]
    public void FindPolygonForPointFindsTheContainingPolygon()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        dcel.CreatePolygon(Square(1));
        Polygon second = dcel.CreatePolygon(new[] { V(2, 0), V(3, 0), V(3, 1), V(2, 1) });
        // (1.5, 0.5) lies in the gap between the two unit squares, so it is in no polygon.
        Vector2 inside = V(2.5f, 0.5f), outside = V(1.5f, 0.5f);
        Assert.Same(second, dcel.FindPolygonForPoint(ref inside));
        Assert.Null(dcel.FindPolygonForPoint(ref outside));
    }

    [Fact]
    public void GetEdgeBetweenFindsEitherDirection()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        dcel.CreatePolygon(Square(1));
        List<Vertex> v = dcel.vertices;
        // edges[1] runs from (1,0) to (1,1) and has no sibling, yet the reversed query still finds
        // it; the diagonal from v[0] to v[2] is no edge.
        Assert.Same(dcel.edges[1], dcel.GetEdgeBetween(v[1], v[2]));
        Assert.Same(dcel.edges[1], dcel.GetEdgeBetween(v[2], v[1]));
        Assert.Null(dcel.GetEdgeBetween(v[0], v[2]));
    }

    [Fact]
    public void UnregisterAndClearRemoveRecords()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon p = dcel.CreatePolygon(Square(1));
        // The polygon's edges stay listed with a null polygon: the count of 7 below is 4 kept + 4
        // new - 1 removed.
        dcel.Unregister(p);
        Assert.Empty(dcel.polygons);
        Assert.False(p.IsValid());
        Assert.All(dcel.edges, e => Assert.Null(e.polygon));

        // Removing one edge drops the polygon it belonged to
        p = dcel.CreatePolygon(Square(2));
        HalfEdge edge = p.firstEdge;
        // vertices[4] is the new square's (0,0); it stays listed though no edge starts there any
        // more, otherwise index 4 would be (2,0), which still starts an edge.
        dcel.Unregister(edge);
        Assert.Empty(dcel.polygons);
        Assert.Equal(7, dcel.edges.Count);
        Assert.Empty(dcel.vertices[4].edges);

        dcel.Clear();
        Assert.Equal((0, 0, 0), (dcel.vertices.Count, dcel.edges.Count, dcel.polygons.Count));

        // Removing a vertex removes the edges leaving it, their siblings and their polygons
        dcel.CreatePolygon(Square(1));
        dcel.CreatePolygon(new[] { dcel.vertices[1], new Vertex(dcel, V(2, 0)), new Vertex(dcel, V(2, 1)), dcel.vertices[2] });
        LinkSiblings(dcel);
        Vertex shared = dcel.vertices[1];
        // (1,0) starts two edges, one per square, and the first has the right square's edge as
        // sibling: 3 edges go, leaving 8 - 3 = 5, with 6 - 1 vertices and neither polygon.
        dcel.Unregister(shared);
        Assert.False(shared.IsValid());
        Assert.Equal((5, 5, 0), (dcel.vertices.Count, dcel.edges.Count, dcel.polygons.Count));
        Assert.DoesNotContain(dcel.edges, e => e.vertex == shared);

        Vertex kept = dcel.vertices[0];
        // With true the lists are emptied but the records are left valid.
        dcel.Clear(true);
        Assert.Empty(dcel.vertices);
        Assert.True(kept.IsValid());
    }

    [Fact]
    public void CleanupDropsLooseRecordsAndJoinsCollinearEdges()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon p = dcel.CreatePolygon(Square(3));
        // The int 3 cuts the bottom into three pieces and 1f cuts the left side into pieces of
        // length 1; each adds two vertices, 4 + 2 + 2 = 8.
        DCELUtils.Subdivide(p.firstEdge, 3);
        DCELUtils.Subdivide(p.firstEdge.FindPredecessor(), 1f);
        Assert.Equal(8, dcel.vertices.Count);
        // Cleanup joins the collinear pieces back, leaving the square's four corners and four
        // edges.
        dcel.Cleanup();
        Assert.Equal(Square(3), Positions(p));
        Assert.Equal((4, 4), (dcel.vertices.Count, dcel.edges.Count));

        // The polygon's first edge may be the one that goes
        Polygon q = dcel.CreatePolygon(new[] { V(1, 5), V(2, 5), V(2, 6), V(0, 6), V(0, 5) });
        // (1,5) lies on the straight run from (0,5) to (2,5) and starts the polygon's first edge,
        // so joining it moves firstEdge on to the edge from (2,5).
        dcel.Cleanup();
        Assert.Equal(new[] { V(2, 5), V(2, 6), V(0, 6), V(0, 5) }, Positions(q));

        // Subdivided between two polygons with linked siblings, one Join mends both sides
        dcel = new DoublyConnectedEdgeList();
        Polygon left = dcel.CreatePolygon(Square(1));
        Polygon right = dcel.CreatePolygon(new[] { dcel.vertices[1], new Vertex(dcel, V(2, 0)), new Vertex(dcel, V(2, 1)), dcel.vertices[2] });
        LinkSiblings(dcel);
        HalfEdge shared = dcel.GetEdgeBetween(dcel.vertices[1], dcel.vertices[2]);
        // Splitting the shared edge also splits its sibling, so the middle vertex (1, 0.5) starts
        // one piece on each side.
        Vertex middle = DCELUtils.Subdivide(shared, 2)[0];
        Assert.Equal(2, middle.edges.Count);
        // Each sibling link is mutual and the sibling starts where the edge ends, on both sides of
        // the split.
        Assert.All(dcel.edges, e => Assert.True(e.sibling == null || e.sibling.sibling == e && e.sibling.vertex == e.next.vertex));
        dcel.Cleanup();
        Assert.False(middle.IsValid());
        Assert.Equal((6, 8), (dcel.vertices.Count, dcel.edges.Count));
        // Whichever direction the lookup returns, its sibling's sibling is shared, so the original
        // record outlives the join and the pieces are what is dropped.
        Assert.Same(shared, dcel.GetEdgeBetween(dcel.vertices[1], dcel.vertices[2]).sibling.sibling);
        Assert.Equal(Square(1), Positions(left));
        Assert.Equal(4, Positions(right).Count);

        // Edges without a polygon go, then vertices with no edges
        dcel.Unregister(right);
        // The right square's four edges lose their polygon and go; (2,0) and (2,1) then start no
        // edge and go too, and the left edges' sibling links are cleared.
        dcel.Cleanup();
        Assert.Equal((4, 4), (dcel.vertices.Count, dcel.edges.Count));
        Assert.All(dcel.edges, e => Assert.Null(e.sibling));
    }

    [Fact]
    public void SanityCheckReportsBrokenRecords()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon p = dcel.CreatePolygon(Square(1));
        Assert.Equal("", Errors(dcel.SanityCheck));

        dcel.edges[2].next = null;
        dcel.edges[3].polygon = null;
        new Polygon(dcel);
        // Three separate faults, each counted once: a loop cut open at edges[2], an edge with no
        // polygon and a polygon with no edge.
        string errors = Errors(dcel.SanityCheck);
        Assert.Contains("Found 1 polygon(s) with no edge", errors);
        Assert.Contains("Found 1 edges with no next edge", errors);
        Assert.Contains("Found 1 edges with no polygon", errors);

        dcel = new DoublyConnectedEdgeList();
        dcel.CreatePolygon(Square(1));
        dcel.edges[0].polygon = dcel.CreatePolygon(Square(2));
        // Edge 0 still sits in the unit square's loop but names the other polygon; that is the
        // only fault, reported on one line.
        Assert.Equal("Found 1 edges with wrong polygon assigned\n", Errors(dcel.SanityCheck));
    }

    [Fact]
    public void DeepCopyCopiesEveryRecordAndLink()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        dcel.CreatePolygon(Square(1)).userData = "a";
        dcel.CreatePolygon(new[] { dcel.vertices[2], dcel.vertices[1], new Vertex(dcel, V(2, 0.5f)) });
        LinkSiblings(dcel);

        DoublyConnectedEdgeList copy = dcel.DeepCopy();
        // The triangle runs from v[2] to v[1], the reverse of square edge 1, so LinkSiblings pairs
        // edges[1] and edges[4]; the copy keeps list order, so links compare by index.
        Assert.Equal((5, 7, 2), (copy.vertices.Count, copy.edges.Count, copy.polygons.Count));
        for (int i = 0; i < dcel.edges.Count; i++)
        {
            HalfEdge a = dcel.edges[i], b = copy.edges[i];
            Assert.NotSame(a, b);
            Assert.Same(copy.vertices[dcel.vertices.IndexOf(a.vertex)], b.vertex);
            Assert.Same(copy.edges[dcel.edges.IndexOf(a.next)], b.next);
            Assert.Same(copy.polygons[dcel.polygons.IndexOf(a.polygon)], b.polygon);
            Assert.Equal(a.sibling == null, b.sibling == null);
        }
        Assert.Same(copy.edges[1], copy.edges[4].sibling);
        Assert.Equal("a", copy.polygons[0].userData);
        // v[1] starts square edge 1 and triangle edge 5, so its copy lists two edges.
        Assert.Equal(2, copy.vertices[1].edges.Count);
    }

    [Fact]
    public void SubdivideSplitsIntoEqualPieces()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon p = dcel.CreatePolygon(Square(3));
        // A side of 3 with 1.2 gives three pieces of length 1, so the new vertices sit at x = 1
        // and 2.
        List<Vertex> added = DCELUtils.Subdivide(p.firstEdge, 1.2f);
        Assert.Equal(new[] { V(1, 0), V(2, 0) }, added.Select(v => v.position));
        Assert.Equal(new[] { V(0, 0), V(1, 0), V(2, 0), V(3, 0), V(3, 3), V(0, 3) }, Positions(p));
        // Splitting the left side into 3 adds as many vertices as before, making 6 + 2 = 8
        // corners.
        Assert.Equal(added.Count, DCELUtils.Subdivide(p.firstEdge.FindPredecessor(), 3).Count);
        Assert.Equal(8, Positions(p).Count);
        // Every piece keeps the polygon of the edge it was cut from.
        Assert.All(dcel.edges, e => Assert.Same(p, e.polygon));
    }

    [Fact]
    public void OffsetEdgeLoopShrinksAndCutsFoldedEdges()
    {
        // The inner square left by an offset of 3 inside the 10 x 10 outline.
        Vector2[] inner = { V(3, 3), V(7, 3), V(7, 7), V(3, 7) };
        (Vector2[] shape, float amount, Vector2[] corners)[] cases = {
            // A corner cut by one short edge, by two, and a slanted side that ends in a short edge
            (new[] { V(0, 0), V(10, 0), V(10, 9), V(9, 10), V(0, 10) }, 3f, inner),
            (new[] { V(0, 0), V(10, 0), V(10, 8), V(9, 9.5f), V(8, 10), V(0, 10) }, 3f, inner),
            (new[] { V(0, 0), V(10, 0), V(10, 4), V(9, 9), V(9, 10), V(0, 10) }, 4f, new[] { V(4, 4), V(5.92078f, 4), V(5.52078f, 6), V(4, 6) }),
        };
        // The third case keeps its slanted side: the edge from (5.92078, 4) to (5.52078, 6) runs
        // along (-0.4, 2), parallel to the side from (10, 4) to (9, 9).
        foreach ((Vector2[] shape, float amount, Vector2[] expected) in cases)
        {
            // The folded edges sit at each place of the loop in turn, the loop's end included
            for (int start = 0; start < shape.Length; start++)
            {
                DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
                // Rotates the shape to begin at index start, which moves the loop's first edge.
                Polygon source = dcel.CreatePolygon(shape.Skip(start).Concat(shape.Take(start)).ToArray());
                // The offset comes back as a new list; the source list keeps all shape.Length
                // vertices, as the last check shows.
                DoublyConnectedEdgeList offset = DCELUtils.OffsetEdgeLoop(source.firstEdge, amount);

                Assert.Single(offset.polygons);
                // The short cut edges fold away in every case, leaving four corners and four
                // edges.
                Assert.Equal((4, 4), (offset.vertices.Count, offset.edges.Count));
                List<Vector2> corners = Positions(offset.polygons[0]);
                // Corners are matched within 1e-4 and in any order.
                Assert.All(expected, c => Assert.Contains(corners, p => (p - c).magnitude < 1e-4f));
                Assert.Equal("", Errors(offset.SanityCheck));
                // The script must hold exactly one face of four single-digit indices.
                Assert.Matches(@"faces = \[\n\t\(\d, \d, \d, \d\),\n\]", DCELUtils.CreateBlenderPyScript(offset));
                Assert.Equal(shape.Length, dcel.vertices.Count);
            }
        }

        // An offset past the middle folds every edge, so nothing is left
        DoublyConnectedEdgeList square = new DoublyConnectedEdgeList();
        // Half the width is 5, so an inward offset of 6 folds all four edges and the result is
        // empty.
        DoublyConnectedEdgeList gone = DCELUtils.OffsetEdgeLoop(square.CreatePolygon(Square(10)).firstEdge, 6f);
        Assert.Equal((0, 0, 0), (gone.polygons.Count, gone.edges.Count, gone.vertices.Count));

        // A zigzag whose cuts overlap: a later crossing's edge is already cut away
        DoublyConnectedEdgeList zigzag = new DoublyConnectedEdgeList();
        Polygon z = zigzag.CreatePolygon(new[] { V(2, 18), V(-11, 15), V(4, 0), V(5, 0), V(4, 4), V(5, 2), V(7, -1), V(9, 2) });
        DoublyConnectedEdgeList cut = DCELUtils.OffsetEdgeLoop(z.firstEdge, 1.5f);
        Assert.Equal((1, 5), (cut.polygons.Count, cut.edges.Count));
        Assert.Equal("", Errors(cut.SanityCheck));
    }

    [Fact]
    public void CreateBlenderPyScriptWritesVertsEdgesAndFaces()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        dcel.CreatePolygon(new[] { V(0, 0), V(1.5f, 0), V(0, 1) });
        dcel.CreatePolygon(new[] { dcel.vertices[1], new Vertex(dcel, V(1, 1)), dcel.vertices[2] });
        LinkSiblings(dcel);

        string script = DCELUtils.CreateBlenderPyScript(dcel, "tri", comment: "two");
        // Positions are written with the digits they need, 1.5 and 0, each with z = 0; the comment
        // line follows the import.
        Assert.StartsWith("import bpy\n\n# two\nverts = [\n\t(0, 0, 0),\n\t(1.5, 0, 0),\n\t(0, 1, 0),\n\t(1, 1, 0),\n]", script);
        // Edge 5 runs from index 2 to 1 and is the sibling of edge (1, 2), so it is left out by
        // default; faces list each loop's vertex indices.
        Assert.Contains("edges = [\n\t(0, 1),\n\t(1, 2),\n\t(2, 0),\n\t(1, 3),\n\t(3, 2),\n]\n\nfaces = [\n\t(0, 1, 2),\n\t(1, 3, 2),\n]", script);
        Assert.EndsWith("bpy.data.objects.new(\"tri\", mesh_data)\nbpy.context.collection.objects.link(mesh_obj)\n", script);

        // keepSiblings adds that edge as (2, 1); without the import the script begins with the
        // blank line before verts, and the object name defaults to mesh.
        string both = DCELUtils.CreateBlenderPyScript(dcel, keepSiblings: true, addBPYImport: false);
        Assert.StartsWith("\nverts", both);
        Assert.Contains("\t(3, 2),\n\t(2, 1),\n]", both);
        Assert.Contains("meshes.new(\"mesh\")", both);

        Assert.Equal("import bpy\n\n", BlenderScriptBuilder.GetBPYImport());
        // Python reads decimal points whatever the machine's culture writes
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture writes 2,5, yet the expected text still has 2.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // The Vector2 overload places the circle at z = 0.
            Assert.Equal("bpy.ops.mesh.primitive_circle_add(radius = 2.5, enter_editmode = False, align = 'WORLD', location = (1, 3.5, 0), scale = (1, 1, 1))",
                BlenderScriptBuilder.GetCircle(V(1, 3.5f), 2.5f));
            Assert.Contains("radius = 0.5, enter_editmode = False, align = 'WORLD', location = (1, 3, 4.5)", BlenderScriptBuilder.GetCircle(new Vector3(1, 3, 4.5f), 0.5f));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void EdgeSpanMeasuresAndWalksItsChain()
    {
        DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
        Polygon p = dcel.CreatePolygon(new[] { V(0, 0), V(2, 0), V(2, 3), V(0, 3) });
        List<Vertex> v = dcel.vertices;
        dcel.CreatePolygon(new[] { v[3], v[2], v[1], v[0] });
        LinkSiblings(dcel);
        HalfEdge ab = p.firstEdge, bc = ab.next, cd = bc.next;
        // The span runs from ab up to cd without cd: its length is 2 + 3 = 5 and it has two
        // segments.
        EdgeSpan span = new EdgeSpan(ab, cd);

        Assert.Equal(5f, span.GetLength());
        Assert.Equal(2, span.GetSegmentCount());
        // Counts segments from the span's start and to its end: v[1] has one on each side, v[2]
        // two before and none after; v[3] is not on the span, so it gives false with before 0.
        Assert.True(span.GetDistanceToEnds(v[1], out int before, out int after));
        Assert.Equal((1, 1), (before, after));
        Assert.True(span.GetDistanceToEnds(v[2], out before, out after));
        Assert.Equal((2, 0), (before, after));
        Assert.False(span.GetDistanceToEnds(v[3], out before, out after));
        Assert.Equal(0, before);
        // 0.5 is a share of the whole length: 2.5 passes the 2 of ab and goes 0.5 into bc, whose
        // length is 3, so t = 0.5 / 3.
        span.GetPositionOnEdgeAt(0.5f, out HalfEdge edge, out float t);
        Assert.Same(bc, edge);
        Assert.Equal(0.5f / 3f, t, 5);
        // The vertex list includes the end vertex v[2] unless false is passed, and
        // GetEdgeList(true) adds the end edge cd.
        Assert.Equal(new[] { v[0], v[1], v[2] }, span.GetVertexList());
        Assert.Equal(new[] { v[0], v[1] }, span.GetVertexList(false));
        Assert.Equal(new[] { ab, bc, cd }, span.GetEdgeList(true));
        int visited = 0;
        // The walk stops at the first false and passes it on, after one visit.
        Assert.False(span.ForEachEdge(e => ++visited < 1));
        Assert.Equal(1, visited);

        // The same chain walked along the siblings, from c back to a
        EdgeSpan reverse = new EdgeSpan(bc.sibling, ab.sibling.next);
        // Equals and GetHashCode take both spans as arguments and match a chain walked in either
        // direction; the span up to ab's predecessor also covers cd, so it differs.
        Assert.True(span.Equals(span, reverse));
        Assert.Equal(span.GetHashCode(span), span.GetHashCode(reverse));
        Assert.False(span.Equals(span, new EdgeSpan(bc, ab.FindPredecessor())));
    }
}
