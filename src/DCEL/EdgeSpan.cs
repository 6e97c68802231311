/*
 * Describes a run of half-edges that starts at end1 and follows next up to end2, where end2 marks
 * the stop and its start vertex closes the run. Length, count, vertex and edge lists and point
 * lookup all walk that chain, several of them through ForEachEdge, which takes a flag for whether
 * end2 itself is visited. The class is its own equality comparer, so a span and the same run
 * walked in the opposite direction compare and hash alike.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL {
    public class EdgeSpan : IEqualityComparer<EdgeSpan> {

        public HalfEdge end1, end2;

        public EdgeSpan(HalfEdge end1, HalfEdge end2) {
            this.end1 = end1;
            this.end2 = end2;
        }

        public bool HasEnd(HalfEdge edge) {
            return edge == end1 || edge == end2;
        }

        /// <summary>
        /// Sums the edges from end1 up to, but not including, end2; when end1 equals end2 the loop
        /// does not run and the length is 0.
        /// </summary>
        public float GetLength() {
            float length = 0f;
            for(HalfEdge e = end1; e != end2; e = e.next) {
                length += e.GetLength();
            }
            return length;
        }

        /// <summary>
        /// Counts the edges before end2; for example, end1 -&gt; a -&gt; end2 gives 2.
        /// </summary>
        public int GetSegmentCount() {
            int count = 0;
            ForEachEdge((HalfEdge e) => {
                count++;
                return true;
            }, false);
            return count;
        }

        /// <summary>
        /// Edges before the one that starts at vertex count as before, and that edge and the rest
        /// count as after. Example: with edges e0, e1, e2 and then end2, a vertex at e1's start
        /// gives 1 before and 2 after, and a vertex at end2's start gives 3 before and 0 after. A
        /// vertex not on the span gives 0 for both and returns false.
        /// </summary>
        public bool GetDistanceToEnds(Vertex vertex, out int segmentsBefore, out int segmentsAfter) {
            int beforeCount = 0, afterCount = 0;

            bool found = false;
            ForEachEdge((HalfEdge e) => {
                if(e.vertex == vertex) {
                    found = true;
                }
                if(found == true) {
                    afterCount++;
                }
                else {
                    beforeCount++;
                }
                return true;
            }, false);
            found |= (vertex == end2.vertex); // Account for end2, which the loop does not visit
            if (!found) {
                beforeCount = 0;
            }
            
            segmentsBefore = beforeCount;
            segmentsAfter = afterCount;

            return found;
        }

        /// <summary>
        /// Maps t, a fraction of the span's total length, to an edge and a fraction along that
        /// edge. Example: with edge lengths 2 and 3, t = 0.6 becomes 3 along the span; the first
        /// edge ends at 2, so the second edge is chosen with edgeT = (3 - 2) / 3 = 1/3. A t above 1
        /// finds no edge and gives null with NaN.
        /// </summary>
        public void GetPositionOnEdgeAt(float t, out HalfEdge edge, out float edgeT) {
            List<float> perEdgeLength = new List<float>();
            float sum = 0f;
            for(HalfEdge e = end1; e != end2; e = e.next) {
                float length = e.GetLength();
                sum += length;
                perEdgeLength.Add(length);
            }
            t *= sum;
            float prev = 0f;
            float current = 0f;
            HalfEdge edgeI = end1;
            for(int i = 0, count = perEdgeLength.Count; i < count; i++) {
                current += perEdgeLength[i];
                // Because of >=, a t that lands exactly on a joint goes to the end of the earlier
                // edge with edgeT 1; for example, t = 0.4 in the example above gives the first
                // edge at 1.
                if(current >= t) {
                    edge = edgeI;
                    edgeT = (t - prev) / perEdgeLength[i];
                    return;
                }

                prev = current;
                edgeI = edgeI.next;
            }

            edge = null;
            edgeT = float.NaN;
        }

        /// <summary>
        /// With the default, the start vertex of end2 is included, so the list holds both end
        /// vertices of the span.
        /// </summary>
        public List<Vertex> GetVertexList(bool includeEnd2 = true) {
            List<Vertex> vertices = new List<Vertex>();
            ForEachEdge((HalfEdge e) => {
                vertices.Add(e.vertex);
                return true;
            }, includeEnd2);
            return vertices;
        }

        public List<HalfEdge> GetEdgeList(bool includeEnd2 = false) {
            List<HalfEdge> edges = new List<HalfEdge>();
            ForEachEdge((HalfEdge e) => {
                edges.Add(e);
                return true;
            }, includeEnd2);
            return edges;
        }

        /// <summary>
        /// Returns false as soon as operation returns false, skipping the rest; otherwise it
        /// returns true, or the result of the extra call on end2 when includeEnd2 is set. The
        /// do-while always visits end1, so a span whose two ends are the same edge walks its whole
        /// loop, and the walk also stops at a null next.
        /// </summary>
        public bool ForEachEdge(HalfEdge.EdgeOperation operation, bool includeEnd2 = false) {
            // Cache edge->next first, because the operation may change it
            HalfEdge it = end1;
            do {
                HalfEdge next = it.next;
                if (!operation.Invoke(it)) {
                    return false;
                }
                it = next;
            } while (it != end2 && it != null) ;

            return !includeEnd2 || operation.Invoke(it);
        }

        /// <summary>
        /// A reversed span is recognised through siblings. For the same run walked backwards,
        /// r.end1 is the sibling of l's last edge, and that sibling's next is l.end2; the same
        /// holds with l and r swapped. When the ends do not match directly, both r.end1 and l.end1
        /// must have siblings.
        /// </summary>
        public bool Equals(EdgeSpan l, EdgeSpan r) {
            // They are equal if 1) the edges & ends match up the same way in both spans, 2) edges & ends are flipped in one of the spans
            return (l.end1 == r.end1 && l.end2 == r.end2) || (l.end2 == r.end1.sibling.next && r.end2 == l.end1.sibling.next);
        }

        public int GetHashCode(EdgeSpan obj) {
            int h1 = obj.end1.vertex.GetHashCode();
            int h2 = obj.end2.vertex.GetHashCode();
            // The two hashes are combined in a fixed order, so the two directions of a span, which
            // swap the end vertices, hash the same.
            if (h1 < h2) {
                return System.HashCode.Combine(h1, h2);
            }
            return System.HashCode.Combine(h2, h1);
        }
    }
}
