using UnityEngine;

namespace Utils.DCEL {
    /// <summary>
    /// A directed edge that starts at vertex and runs to next.vertex, with polygon on its left;
    /// sibling runs the other way.
    /// </summary>
    public class HalfEdge : DCELElement {
        public delegate bool EdgeOperation(HalfEdge e);

        public Vertex vertex;
        public HalfEdge next, sibling;
        public Polygon polygon;

        /// <summary>
        /// Creates the half-edge, registers it in the list and in its vertex's edges.
        /// </summary>
        public HalfEdge(DoublyConnectedEdgeList dcel, Vertex vertex, Polygon polygon) : base(dcel) {
            this.polygon = polygon;
            SetVertex(vertex);
            dcel.edges.Add(this);
        }

        public HalfEdge(DoublyConnectedEdgeList dcel, Vertex vertex) : this(dcel, vertex, null) {
        }

        /// <summary>
        /// Moves the edge's start to v; null detaches it from its vertex.
        /// </summary>
        public void SetVertex(Vertex v) {
            if (vertex != null) {
                vertex.edges.Remove(this);
            }
            vertex = v;
            if (v != null) {
                v.edges.Add(this);
            }
        }

        public float GetLength() {
            return (next.vertex.position - vertex.position).magnitude;
        }

        /// <summary>
        /// Points into the polygon of a counter-clockwise loop; as long as the edge.
        /// </summary>
        public Vector2 GetLeftPerpendicular() {
            return Vector2.Perpendicular(next.vertex.position - vertex.position);
        }

        /// <summary>
        /// t is not clamped, so values outside [0, 1] reach the line beyond the edge's ends.
        /// </summary>
        public Vector2 GetPointAt(float t) {
            return Vector2.LerpUnclamped(vertex.position, next.vertex.position, t);
        }

        /// <summary>
        /// t1 and t2 locate the crossing of the two edges' lines on this edge and on other; both
        /// are NaN for parallel edges.
        /// </summary>
        public void Intersect(HalfEdge other, out float t1, out float t2) {
            MathHelpers.LineLineIntersection(ref vertex.position, ref next.vertex.position, ref other.vertex.position, ref other.next.vertex.position, out t1, out t2);
        }

        public bool Collinear(HalfEdge other) {
            return MathHelpers.AreLinesCollinear(ref vertex.position, ref next.vertex.position, ref other.vertex.position, ref other.next.vertex.position);
        }

        /// <summary>
        /// Visits this edge and the rest of its loop, until the operation returns false.
        /// </summary>
        public bool ForEachEdgeInLoop(EdgeOperation operation) {
            // A span that ends where it starts is the whole loop
            return new EdgeSpan(this, this).ForEachEdge(operation);
        }

        public void SetPolygonForLoop(Polygon p) {
            ForEachEdgeInLoop((HalfEdge e) => {
                e.polygon = p;
                return true;
            });
        }

        /// <summary>
        /// The edge of the loop whose next is this one.
        /// </summary>
        public HalfEdge FindPredecessor() {
            HalfEdge e = this;
            while (e.next != this) {
                e = e.next;
            }
            return e;
        }

        /// <summary>
        /// Splits the edge at t; the new piece starts at the returned vertex and becomes next. A
        /// sibling is split with it.
        /// </summary>
        public Vertex Split(float t) {
            Vertex v = new Vertex(dcel, GetPointAt(t));
            HalfEdge piece = new HalfEdge(dcel, v, polygon);
            piece.next = next;
            next = piece;

            if (sibling != null) {
                HalfEdge twinPiece = new HalfEdge(dcel, v, sibling.polygon);
                twinPiece.next = sibling.next;
                sibling.next = twinPiece;

                piece.sibling = sibling;
                sibling.sibling = piece;
                sibling = twinPiece;
                twinPiece.sibling = this;
            }
            return v;
        }

        /// <summary>
        /// Merges this edge into predecessor, which ends where this starts, so the loop runs
        /// straight past this edge's vertex. The twin side is merged too where both have siblings.
        /// </summary>
        public void Join(HalfEdge predecessor) {
            HalfEdge twin = sibling, predecessorTwin = predecessor.sibling;
            predecessor.next = next;
            Unregister();

            if (twin != null && predecessorTwin != null) {
                twin.next = predecessorTwin.next;
                predecessorTwin.Unregister();
                predecessor.sibling = twin;
                twin.sibling = predecessor;
            }
        }

        /// <summary>
        /// Removes the edge, and its vertex once no edge starts there. The caller relinks the loop
        /// around the edge first; the polygon stays, with the loop that is left.
        /// </summary>
        public void Unregister() {
            DoublyConnectedEdgeList list = dcel;
            Vertex start = vertex;
            if (polygon != null && polygon.firstEdge == this) {
                polygon.firstEdge = next;
            }
            polygon = null;

            list.Unregister(this);
            if (start.edges.Count == 0) {
                list.Unregister(start);
            }
        }
    }
}
