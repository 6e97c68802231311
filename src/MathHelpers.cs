/*
 * Geometry helpers for 2D and some 3D work, built on a few shared steps: projecting a point onto a
 * line as a parameter t (0 at the first point, 1 at the second), clamping t to stay on a segment,
 * and the 2D cross product for side and winding tests. The intersection, parallel and collinear
 * checks use fixed absolute thresholds, so their tolerance does not scale with coordinate size.
 */
using System;
using UnityEngine;

namespace Utils
{
    public static class MathHelpers
    {
        /// <summary>
        /// Rim points count as outside, because both tests compare squared distances with a strict
        /// less-than.
        /// </summary>
        public struct Circle2D
        {
            public Vector2 center;
            public float radius;

            public float SqrRadius { get { return radius * radius; } }

            public Circle2D(float x, float y, float r)
            {
                center.x = x;
                center.y = y;
                radius = r;
            }

            public Circle2D(Vector2 center, float r)
            {
                this.center = center;
                this.radius = r;
            }

            public bool Contains(ref Vector2 point)
            {
                Vector2 v = center - point;
                return Vector2.Dot(v,v) < Square(radius);
            }

            /// <summary>
            /// Clamps the projection of center onto v0→v1 to [0, 1] and tests that nearest point;
            /// e.g. center (0,1), radius 2 and segment (−5,0)→(5,0) give t = 0.5, point (0,0) and
            /// distance 1, so it is a hit.
            /// </summary>
            public bool IntersectsWithLineSegment(ref Vector2 v0, ref Vector2 v1)
            {
                Vector2 side = (v1 - v0);
                float dist = side.magnitude;
                side /= dist;
                Vector2 p = center - v0;
                float t = Vector2.Dot(side, p) / dist;
                t = Mathf.Clamp01(t);
                Vector2 q = Vector2.Lerp(v0, v1, t);
                return (center - q).sqrMagnitude < radius * radius;
            }
        }

        public static float Square(float v)
        {
            return v * v;
        }

        /// <summary>
        /// Third component of a unit vector, e.g. (0.6, 0) gives 0.8; if x² + y² exceeds 1 the root
        /// is of a negative number and yields NaN.
        /// </summary>
        public static float ReconstructNormal3rdComponent(float x, float y)
        {
            return Mathf.Sqrt(1 - x * x - y * y);
        }

        public static float LineLineIntersection(ref Vector2 l1p1, ref Vector2 l1p2, ref Vector2 l2p1, ref Vector2 l2p2)
        {
            float numerator = (((l1p1.x - l2p1.x) * (l2p1.y - l2p2.y)) - ((l1p1.y - l2p1.y) * (l2p1.x - l2p2.x)));
            float denominator = (((l1p1.x - l1p2.x) * (l2p1.y - l2p2.y)) - ((l1p1.y - l1p2.y) * (l2p1.x - l2p2.x)));
            if (Mathf.Abs(denominator) < 1e-06f)
            {
                return float.NaN;
            }
            return numerator / denominator;
        }

        // http://mathworld.wolfram.com/Line-LineIntersection.html
        public static void LineLineIntersection(ref Vector2 l1p1, ref Vector2 l1p2, ref Vector2 l2p1, ref Vector2 l2p2, out float t1, out float t2)
        {
            float numerator = (((l1p1.x - l2p1.x) * (l2p1.y - l2p2.y)) - ((l1p1.y - l2p1.y) * (l2p1.x - l2p2.x)));
            float denominator = (((l1p1.x - l1p2.x) * (l2p1.y - l2p2.y)) - ((l1p1.y - l1p2.y) * (l2p1.x - l2p2.x)));
            if (Mathf.Abs(denominator) < 1e-06f)
            {
                t1 = t2 = float.NaN;
                return;
            }

            t1 = numerator / denominator;

            numerator = (((l2p1.x - l1p1.x) * (l1p1.y - l1p2.y)) - ((l2p1.y - l1p1.y) * (l1p1.x - l1p2.x)));
            denominator = (((l2p1.x - l2p2.x) * (l1p1.y - l1p2.y)) - ((l2p1.y - l2p2.y) * (l1p1.x - l1p2.x)));
            if (Mathf.Abs(denominator) < 1e-06f)
            {
                t1 = t2 = float.NaN;
                return;
            }

            t2 = numerator / denominator;
        }

        /// <summary>
        /// Returns the unclamped projection parameter; e.g. v0 (0,0), v1 (4,0), p (1,3) give 1 / 4
        /// = 0.25, and points past v1 give values above 1.
        /// </summary>
        public static float ClosestLocationOnLine(ref Vector2 v0, ref Vector2 v1, ref Vector2 p)
        {
            Vector2 side = (v1 - v0);
            float dist = side.magnitude;
            side /= dist;
            Vector2 ap = p - v0;
            return Vector2.Dot(side, ap) / dist;
        }

        public static Vector2 ClosestPointOnLineSegment(ref Vector2 v0, ref Vector2 v1, ref Vector2 p, out float t)
        {
            t = Mathf.Clamp01(ClosestLocationOnLine(ref v0, ref v1, ref p));
            return Vector2.Lerp(v0, v1, t);
        }

        public static Vector2 ClosestPointOnLine(ref Vector2 v0, ref Vector2 v1, ref Vector2 p, out float t)
        {
            t = ClosestLocationOnLine(ref v0, ref v1, ref p);
            return Vector2.LerpUnclamped(v0, v1, t);
        }

        public static Vector3 ClosestPointOnLine(ref Vector3 v0, ref Vector3 v1, ref Vector3 p, out float t)
        {
            Vector3 side = (v1 - v0);
            float dist = side.magnitude;
            side /= dist;
            Vector3 ap = p - v0;
            float dot = Vector3.Dot(side, ap);
            t = dot / dist;
            return Vector3.LerpUnclamped(v0, v1, t);
        }

        /// <summary>
        /// Tests only t, accepting (−errorMargin, 1 + errorMargin]; with the default margin t =
        /// 1.0005 passes and t = −0.002 fails.
        /// </summary>
        public static bool IsPointOnLine(ref Vector3 start, ref Vector3 end, ref Vector3 point, float errorMargin = 0.001f)
        {
            float t;
            ClosestPointOnLine(ref start, ref end, ref point, out t);
            if (t > -errorMargin && t <= 1f + errorMargin)
            {
                return true;
            }
            return false;
        }

        public static float SqrDistanceToLineSegment(ref Vector2 v0, ref Vector2 v1, ref Vector2 p)
        {
            float t;
            var closestPoint = ClosestPointOnLineSegment(ref v0, ref v1, ref p, out t);
            return (p - closestPoint).sqrMagnitude;
        }

        /// <summary>
        /// Takes every edge, including the closing one back to v[0], sorts the pairs and signs the
        /// nearest squared distance by its side. Vector2.Perpendicular turns each edge to its left,
        /// so with counter-clockwise vertices inside points are positive and outside ones negative;
        /// Mathf.Sign treats zero as positive.
        /// </summary>
        public static float SignedSqrDistanceToPoly(ref Vector2 p, Vector2[] v)
        {
            Tuple<float, float>[] distances = new Tuple<float, float>[v.Length];
            int i;
            for (i = 0; i < v.Length - 1; i++)
            {
                distances[i] = SignedSqrDistanceToEdge(ref p, ref v[i], ref v[i + 1], out var t);
            }

            distances[v.Length - 1] = SignedSqrDistanceToEdge(ref p, ref v[v.Length - 1], ref v[0], out var t0);

            Array.Sort(distances, SignedSqrDistanceSortComparison);

            return distances[0].Item1 * Mathf.Sign(distances[0].Item2);
        }

        /// <summary>
        /// Item2 is the offset's dot product with the edge's unit left normal, so it is positive
        /// left of v0→v1.
        /// </summary>
        public static Tuple<float, float> SignedSqrDistanceToEdge(ref Vector2 p, ref Vector2 v0, ref Vector2 v1, out float t)
        {
            Vector2 closestPoint = ClosestPointOnLineSegment(ref v0, ref v1, ref p, out t);
            float dist = (p - closestPoint).sqrMagnitude;
            Vector2 normal = Vector2.Perpendicular(v1 - v0).normalized;
            float sign = Vector2.Dot(p - closestPoint, normal);
            return new Tuple<float, float>(dist, sign);
        }

        /// <summary>
        /// When distances tie, as at a shared vertex, the smaller Item2 sorts first.
        /// </summary>
        public static int SignedSqrDistanceSortComparison(Tuple<float, float> a, Tuple<float, float> b)
        {
            if (a.Item1 == b.Item1)
                return Math.Sign(a.Item2 - b.Item2);
            return Math.Sign(a.Item1 - b.Item1);
        }

        /// <summary>
        /// Each perpendicular points inward for a counter-clockwise triangle, so three non-negative
        /// dot products mean inside, with edges and vertices included.
        /// </summary>
        public static bool IsPointInTriangleCCW(ref Vector2 p, ref Vector2 a, ref Vector2 b, ref Vector2 c)
        {
            var rA = Vector2.Perpendicular(b - a);
            var rB = Vector2.Perpendicular(c - b);
            var rC = Vector2.Perpendicular(a - c);
            var cross0 = Vector2.Dot(rA, (p - a));
            var cross1 = Vector2.Dot(rB, (p - b));
            var cross2 = Vector2.Dot(rC, (p - c));

            return cross0 >= 0 && cross1 >= 0 && cross2 >= 0;
        }

        public static bool IsPointInTriangle(ref Vector2 p, ref Vector2 a, ref Vector2 b, ref Vector2 c)
        {
            // Clockwise or zero-area triangles are tested with b and c swapped.
            var cross = (b - a).Cross2D(c - a);
            if (cross > 0)
                return IsPointInTriangleCCW(ref p, ref a, ref b, ref c);
            return IsPointInTriangleCCW(ref p, ref a, ref c, ref b);
        }

        /// <summary>
        /// Counts crossings of a ray toward +x, and an odd count means inside. t in [0, 1) counts a
        /// vertex only on the edge starting there, and horizontal edges give NaN, which fails every
        /// comparison. E.g. for square (0,0),(2,0),(2,2),(0,2) and point (1,1), only the right edge
        /// counts, at (2,1).
        /// </summary>
        public static bool IsPointInPolygon(ref Vector2 point, params Vector2[] polygonVertices)
        {
            Vector2 point2 = point + Vector2.right;
            int intersections = 0;
            float t;
            Vector2 intersection;
            for (int i = 0, count = polygonVertices.Length - 1; i < count; i++)
            {
                t = LineLineIntersection(ref polygonVertices[i], ref polygonVertices[i + 1], ref point, ref point2);
                intersection = Vector2.LerpUnclamped(polygonVertices[i], polygonVertices[i + 1], t);

                if (t >= 0 && t < 1 && intersection.x >= point.x)
                {
                    intersections++;
                }
            }
            t = LineLineIntersection(ref polygonVertices[polygonVertices.Length - 1], ref polygonVertices[0], ref point, ref point2);
            intersection = Vector2.LerpUnclamped(polygonVertices[polygonVertices.Length - 1], polygonVertices[0], t);
            if (t >= 0 && t < 1 && intersection.x >= point.x)
            {
                intersections++;
            }

            return (intersections & 1) == 1;
        }

        public static bool AreLinesParallel(ref Vector2 l0p0, ref Vector2 l0p1, ref Vector2 l1p0, ref Vector2 l1p1)
        {
            Vector2 l0 = (l0p1 - l0p0);
            Vector2 l1 = (l1p1 - l1p0);
            // The Vector2s widen to Vector3 with z = 0, so only z holds the 2D cross; its square
            // below 1e-12 means a cross below 1e-6 in size.
            return Vector3.Cross(l0, l1).sqrMagnitude < 1e-12f;
        }

        public static bool ArePointsCollinear(ref Vector2 p0, ref Vector2 p1, ref Vector2 p2)
        {
            Vector2 l0 = (p1 - p0);
            Vector2 l1 = (p2 - p0);
            return Vector3.Cross(l0, l1).sqrMagnitude < 1e-12f;
        }

        public static bool AreLinesCollinear(ref Vector2 l0p0, ref Vector2 l0p1, ref Vector2 l1p0, ref Vector2 l1p1)
        {
            return AreLinesParallel(ref l0p0, ref l0p1, ref l1p0, ref l1p1) && ArePointsCollinear(ref l0p0, ref l0p1, ref l1p0);
        }

        /// <summary>
        /// Applies the inverse rotation and ignores scale; e.g. a parent at (1,0,0) turned 90°
        /// about y and a child at (1,0,1) give local (−1,0,0).
        /// </summary>
        public static Vector3 ConvertToLocalSpace(Vector3 parentPosition, Quaternion parentRotation, Vector3 childPosition)
        {
            Vector3 parentX = parentRotation * Vector3.right;
            Vector3 parentY = parentRotation * Vector3.up;
            Vector3 parentZ = parentRotation * Vector3.forward;
            Vector3 childDiff = childPosition - parentPosition;
            return new Vector3(Vector3.Dot(childDiff, parentX), Vector3.Dot(childDiff, parentY), Vector3.Dot(childDiff, parentZ));
        }
    }
}
