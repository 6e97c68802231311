/*
 * Checks the static geometry helpers in MathHelpers and the vector extension methods against small
 * hand-worked cases. Points are built with V and passed by ref. Results are compared exactly or to
 * five decimals, including points on boundaries, parallel inputs and polygon notches.
 */
using UnityEngine;
using Utils;
using Xunit;
using static Helpers;

public class MathTests
{
    [Fact]
    public void Circle2DContainsAndIntersectsSegments()
    {
        // The point (3, 1) lies exactly 2 from (1, 1), so the false result shows that a point on
        // the circle counts as outside.
        MathHelpers.Circle2D circle = new MathHelpers.Circle2D(1, 1, 2);
        Vector2 inside = V(2, 2), onCircle = V(3, 1);
        Assert.True(circle.Contains(ref inside));
        Assert.False(circle.Contains(ref onCircle));

        Vector2 a = V(-5, 2), b = V(5, 2), c = V(-5, 0), d = V(-2, 0);
        Assert.True(circle.IntersectsWithLineSegment(ref a, ref b));
        Assert.False(circle.IntersectsWithLineSegment(ref c, ref d)); // the line would cross, the segment stops short
    }

    [Fact]
    public void LineIntersectionsAndClosestPoints()
    {
        Vector2 a = V(0, 0), b = V(2, 0), c = V(1, -1), d = V(1, 3), e = V(0, 1), f = V(2, 1);
        // The crossing (1, 0) is halfway from a to b and a quarter of the way from c (1, -1) to d
        // (1, 3), giving 0.5 and 0.25; a-b and e-f are parallel, giving NaN.
        Assert.Equal(0.5f, MathHelpers.LineLineIntersection(ref a, ref b, ref c, ref d));
        Assert.True(float.IsNaN(MathHelpers.LineLineIntersection(ref a, ref b, ref e, ref f)));
        MathHelpers.LineLineIntersection(ref a, ref b, ref c, ref d, out float t1, out float t2);
        Assert.Equal((0.5f, 0.25f), (t1, t2));

        Vector2 p = V(3, 1);
        // Projecting (3, 1) onto the x axis gives (3, 0) at t = 1.5, past b; the segment version
        // clamps to t = 1, which is (2, 0), at squared distance 1 + 1 = 2.
        Assert.Equal(V(3, 0), MathHelpers.ClosestPointOnLine(ref a, ref b, ref p, out float t));
        Assert.Equal(1.5f, t);
        Assert.Equal(V(2, 0), MathHelpers.ClosestPointOnLineSegment(ref a, ref b, ref p, out t));
        Assert.Equal(1f, t);
        Assert.Equal(2f, MathHelpers.SqrDistanceToLineSegment(ref a, ref b, ref p));

        Vector3 s = new Vector3(0, 0, 0), end = new Vector3(0, 0, 2), q = new Vector3(1, 5, -1);
        // On the z axis of length 2, z = -1 projects to t = -0.5; after z is set to 2 the
        // projection is at t = 1 and the result turns true, though x and y still sit off the axis.
        Assert.Equal(new Vector3(0, 0, -1), MathHelpers.ClosestPointOnLine(ref s, ref end, ref q, out t));
        Assert.Equal(-0.5f, t);
        Assert.False(MathHelpers.IsPointOnLine(ref s, ref end, ref q));
        q.z = 2;
        Assert.True(MathHelpers.IsPointOnLine(ref s, ref end, ref q));
    }

    [Fact]
    public void PointsAgainstTrianglesAndPolygons()
    {
        // An L shape, counter-clockwise
        Vector2[] l = { V(0, 0), V(2, 0), V(2, 1), V(1, 1), V(1, 2), V(0, 2) };
        Vector2 inside = V(0.5f, 1.5f), notch = V(1.5f, 1.5f), far = V(5, 0);
        Assert.True(MathHelpers.IsPointInPolygon(ref inside, l));
        Assert.False(MathHelpers.IsPointInPolygon(ref notch, l));
        // Distances are squared and signed, positive inside: (0.5, 1.5) is 0.5 from an edge,
        // giving 0.25, the notch point gives -0.25, and (5, 0) is 3 from (2, 0), giving -9.
        Assert.Equal(0.25f, MathHelpers.SignedSqrDistanceToPoly(ref inside, l));
        Assert.Equal(-0.25f, MathHelpers.SignedSqrDistanceToPoly(ref notch, l));
        Assert.Equal(-9f, MathHelpers.SignedSqrDistanceToPoly(ref far, l));

        Vector2 a = V(0, 0), b = V(2, 0), c = V(0, 2), edge = V(1, 1);
        // (1, 1) lies on the edge from b to c; the CCW check accepts it only in counter-clockwise
        // order, while IsPointInTriangle takes either winding.
        Assert.True(MathHelpers.IsPointInTriangleCCW(ref edge, ref a, ref b, ref c));
        Assert.False(MathHelpers.IsPointInTriangleCCW(ref edge, ref a, ref c, ref b));
        Assert.True(MathHelpers.IsPointInTriangle(ref edge, ref a, ref c, ref b));
        Assert.False(MathHelpers.IsPointInTriangle(ref notch, ref a, ref c, ref b));
    }

    [Fact]
    public void ParallelCollinearNormalsAndLocalSpace()
    {
        Vector2 a = V(0, 0), b = V(1, 1), c = V(2, 2), d = V(3, 3), e = V(0, 1), f = V(1, 2);
        Assert.True(MathHelpers.AreLinesParallel(ref a, ref b, ref e, ref f));
        Assert.False(MathHelpers.AreLinesParallel(ref a, ref b, ref a, ref e));
        Assert.True(MathHelpers.ArePointsCollinear(ref a, ref b, ref d));
        Assert.True(MathHelpers.AreLinesCollinear(ref a, ref b, ref c, ref d));
        Assert.False(MathHelpers.AreLinesCollinear(ref a, ref b, ref e, ref f));

        // 0.8 is the square root of 1 - 0.6² - 0².
        Assert.Equal(0.8f, MathHelpers.ReconstructNormal3rdComponent(0.6f, 0), 5);

        // A quarter turn about y, child two units behind the parent
        Quaternion turn = new Quaternion(0, 0.70710678f, 0, 0.70710678f);
        // The point's offset (0, 3, -2) from the parent at (1, 0, 0), with the quarter turn
        // undone, becomes (2, 3, 0).
        Vector3 local = MathHelpers.ConvertToLocalSpace(new Vector3(1, 0, 0), turn, new Vector3(1, 3, -2));
        Assert.Equal(2f, local.x, 5);
        Assert.Equal(3f, local.y, 5);
        Assert.Equal(0f, local.z, 5);
    }

    [Fact]
    public void VectorExtensionsConvertAndBound()
    {
        Assert.Equal(V(1, 3), new Vector3(1, 2, 3).XZ());
        Assert.Equal(new Vector3(1, 5, 2), V(1, 2).ToVector3XZ(5));
        Assert.Equal(1f, V(1, 0).Cross2D(V(0, 1)));
        Assert.Equal(-1f, V(0, 1).Cross2D(V(1, 0)));

        Vector2 min = V(0, 0), max = V(0, 0);
        VectorExtensions.EncapsulateInBounds(V(-1, 2), ref min, ref max);
        VectorExtensions.EncapsulateInBounds(V(3, -4), ref min, ref max);
        Assert.Equal((V(-1, -4), V(3, 2)), (min, max));
    }
}
