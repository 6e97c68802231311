/*
 * Holds a mesh as three public lists of vertices, half-edges and polygons, and builds, queries,
 * tears down and copies it. A polygon is made by chaining one half-edge per input vertex through
 * next into a closed loop, and the lookups scan either the lists or a vertex's edge list one item
 * at a time. The Unregister overloads call into each other. Removing a vertex removes its edges
 * and their siblings, and removing an edge detaches its vertex and sibling and removes its
 * polygon. Removing a polygon only clears the polygon on its loop, so its edges stay registered
 * until Cleanup drops them. DeepCopy rebuilds the whole graph in a new list in separate passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL {

    public class DoublyConnectedEdgeList {

        /// <summary>
        /// Creates and registers a new polygon with the given vertices. The vertices are transformed into half-edges.
        /// </summary>
        /// <param name="newVertices">Polygon vertices</param>
        /// <returns>New polygon</returns>
        public Polygon CreatePolygon(IEnumerable<Vertex> newVertices) {
            // Create polygon
            Polygon polygon = new Polygon(this);

            // Create half-edges
            HalfEdge firstEdge = null, edge = null;
            // Each half-edge starts at its vertex and belongs to the new polygon, and the first
            // one becomes the polygon's entry edge, so the loop follows the input order.
            foreach (Vertex vertex in newVertices) {
                HalfEdge newEdge = new HalfEdge(this, vertex, polygon);
                if (firstEdge == null) {
                    firstEdge = newEdge;
                    polygon.firstEdge = firstEdge;
                }

                if (edge != null) {
                    edge.next = newEdge;
                }

                edge = newEdge;
            }
            // Closes the ring back to the first edge; this needs at least one vertex, since with
            // none edge is still null here.
            edge.next = firstEdge; // Connect to first


            return polygon;
        }

        /// <summary>
        /// Creates and registers a new polygon with the given vertices. The vertices are transformed into half-edges.
        /// 
        /// </summary>
        public Polygon CreatePolygon(Vector2[] polyVertexCoords) {
            // Create vertices first
            List<Vertex> newVertices = new List<Vertex>(polyVertexCoords.Length);
            for (int i = 0, count = polyVertexCoords.Length; i < count; i++) {
                // Each call makes fresh vertices, so polygons built this way never share a Vertex
                // object, even where their coordinates match.
                newVertices.Add(new Vertex(this, polyVertexCoords[i]));
            }

            return CreatePolygon(newVertices);
        }

        /// <summary>
        /// Returns the first polygon in list order whose ContainsPoint accepts the point, so with
        /// overlapping polygons the earliest in the list wins; returns null when none does.
        /// </summary>
        public Polygon FindPolygonForPoint(ref Vector2 point) {
            for (int i = 0, count = polygons.Count; i < count; i++) {
                Polygon polygon = polygons[i];
                if (polygon.ContainsPoint(ref point)) {
                    return polygon;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks first for a half-edge running from v0 to v1 and only then for one running from v1
        /// to v0, so the result can point either way and callers that need a direction must check
        /// its vertex; returns null when the two vertices share no edge.
        /// </summary>
        public HalfEdge GetEdgeBetween(Vertex v0, Vertex v1) {
            for (int i = 0, count = v0.edges.Count; i < count; i++) {
                HalfEdge e = v0.edges[i];
                if (e.next.vertex == v1) {
                    return e;
                }
            }

            for (int i = 0, count = v1.edges.Count; i < count; i++) {
                HalfEdge e = v1.edges[i];
                if (e.next.vertex == v0) {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Clear all vertices, half-edges, and polygons.
        /// 
        /// </summary>
        /// <param name="fast">If true, it doesn't unregister each component from their respective lists. Make sure there are no other references to them before using this!</param>
        public void Clear(bool fast = false) {

            // The fast path empties the lists without breaking any links, so the removed objects
            // keep their next, sibling and polygon references.
            if (fast) {
                polygons.Clear();
                edges.Clear();
                vertices.Clear();
                return;
            }

            // Unregister polygons
            for (int i = polygons.Count - 1; i >= 0; i--) {
                // Each list is walked from its end because every Unregister call removes the item
                // from the list being walked. Polygons go first, so no edge refers to a polygon by
                // the time it is removed and the edge removal skips that step.
                Unregister(polygons[i]);
            }

            // Unregister edges
            for (int i = edges.Count - 1; i >= 0; i--) {
                Unregister(edges[i]);
            }

            // Unregister vertices
            for (int i = vertices.Count - 1; i >= 0; i--) {
                Unregister(vertices[i]);
            }

        }

        public void Cleanup() {

            // Remove all edges with no polygon
            for (int i = edges.Count - 1; i >= 0; i--) {
                // Edges left without a polygon, such as those of a removed polygon, are dropped
                // first, so the vertex pass below sees only edges still in use.
                if (edges[i].polygon == null) {
                    Unregister(edges[i]);
                }
            }

            // Remove all vertices that have no adjacent edges and are invalid
            for (int i = vertices.Count - 1; i >= 0; i--) {
                Vertex vertex = vertices[i];
                int edgeCount = vertex.edges.Count;
                // A vertex with no edges is taken straight out of the list rather than through
                // Unregister(Vertex), since it has no edges to detach.
                if (edgeCount == 0) {
                    vertex.userData = null;
                    vertices.RemoveAt(i);
                    vertex.Invalidate();
                }
                else if(edgeCount < 3) {
                    HalfEdge edge1 = vertex.edges[0];
                    HalfEdge edge2 = edge1.FindPredecessor();

                    // Are these vertices collinear? If so, remove this one
                    if (edge1.Collinear(edge2)) {
                        // With two outgoing edges, the run through the vertex on the second edge's
                        // side must be straight too, or the vertex is kept.
                        if (edgeCount == 2) {
                            HalfEdge edge3 = vertex.edges[1];
                            HalfEdge edge4 = edge3.FindPredecessor();
                            if (!edge3.Collinear(edge4)) {
                                continue;
                            }
                        }
                        edge1.Join(edge2);
                    }
                }
            }

        }

        /// <summary>
        /// Unregister the vertex
        /// </summary>
        public void Unregister(Vertex v) {
            v.userData = null;

            // Unregister half edges that come out of v
            for(int i = 0, count = v.edges.Count; i < count; i++) {
                // Each pass reads index 0, relying on the removal of that edge to take it out of
                // v.edges; count was read before the loop, so it stays the original number. The
                // sibling is removed first, so the opposite half-edge does not outlive its twin.
                if (v.edges[0].sibling != null) {
                    Unregister(v.edges[0].sibling);
                }
                Unregister(v.edges[0]);
            }

            vertices.Remove(v);
            v.Invalidate();
        }

        /// <summary>
        /// Unregister the half-edge
        /// </summary>
        public void Unregister(HalfEdge e) {
            e.userData = null;

            // Unregister from sibling
            e.SetVertex(null);
            if (e.sibling != null) {
                e.sibling.sibling = null;
                e.sibling = null;
            }

            // Removing the polygon clears it from the whole loop starting at its first edge, so
            // this runs before next is cut. The loop's other edges stay registered with no
            // polygon, which Cleanup later removes.
            if (e.polygon != null) {
                // Unregister from polygon
                Unregister(e.polygon);
            }

            e.next = null;

            edges.Remove(e);
            e.Invalidate();
        }

        /// <summary>
        /// Unregister the polygon
        /// </summary>
        public void Unregister(Polygon p) {
            p.userData = null;

            // Unregister from first edge
            if (p.firstEdge != null) {
                // Only the polygon reference on the loop is cleared; the edges stay in the edges
                // list and keep their next links.
                p.firstEdge.SetPolygonForLoop(null);
                p.firstEdge = null;
            }

            polygons.Remove(p);
            p.Invalidate();
        }

        /// <summary>
        /// Check if any half-edges leak
        /// </summary>
        public void SanityCheck() {
            List<Polygon> orphanedPolygons = new List<Polygon>();
            List<HalfEdge> halfEdgesWithoutFaces = new List<HalfEdge>();
            List<HalfEdge> halfEdgesWithoutSibling = new List<HalfEdge>();
            List<HalfEdge> halfEdgesWithoutNext = new List<HalfEdge>();
            List<HalfEdge> halfEdgesWithWrongFace = new List<HalfEdge>();
            HashSet<HalfEdge> trackedHalfEdges = new HashSet<HalfEdge>();
            HashSet<HalfEdge> untrackedHalfEdges;
            int i, count;
            for (i = 0, count = edges.Count; i < count; i++) {
                HalfEdge e = edges[i];
                trackedHalfEdges.Add(e);
                if (e.polygon == null) {
                    halfEdgesWithoutFaces.Add(e);
                }
                if (e.sibling == null) {
                    halfEdgesWithoutSibling.Add(e);
                }
                if (e.next == null) {
                    halfEdgesWithoutNext.Add(e);
                }
            }

            untrackedHalfEdges = new HashSet<HalfEdge>();
            int traversing = 0;
            count = edges.Count;
            int remaining = trackedHalfEdges.Count;
            while(traversing < count) {
                HalfEdge edge = edges[traversing];
                if(!trackedHalfEdges.Contains(edge)) {
                    // We've done a traverse before, don't check
                }
                else {
                    // Start traversing polygon, remove visited
                    trackedHalfEdges.Remove(edge);
                    remaining--;
                    untrackedHalfEdges.Add(edge);
                    HalfEdge current = edge.next;
                    while (current != edge && current != null) {
                        HalfEdge nextEdge = current.next; // Grab next first, because current might be removed from untracked list
                        trackedHalfEdges.Remove(current);
                        remaining--;
                        current = nextEdge;

                        // Untrack those who were visited
                        if(untrackedHalfEdges.Contains(current)) {
                            untrackedHalfEdges.Remove(current);
                            current = null;
                        }
                    }
                }


                traversing++;
            }

            // Check for polygons with no edge or with wrong edge
            for (i = 0, count = polygons.Count; i < count; i++) {
                if(polygons[i].firstEdge == null) {
                    orphanedPolygons.Add(polygons[i]);
                }
                else {
                    HalfEdge first = polygons[i].firstEdge;
                    HalfEdge edge = first;
                    // The walk stops on a null next as well as on getting back to the first edge,
                    // so a loop cut open by Unregister is checked up to the break instead of
                    // throwing. An edge with no polygon is not counted as wrong here, because the
                    // no-polygon check reports it.
                    do {
                        if (edge.polygon != polygons[i] && edge.polygon != null) {
                            halfEdgesWithWrongFace.Add(edge);
                        }
                        edge = edge.next;
                    } while (edge != first && edge != null);
                }
            }

            if(orphanedPolygons.Count > 0) {
                Debug.LogError(string.Format("Found {0} polygon(s) with no edge", orphanedPolygons.Count));
            }

            if (halfEdgesWithoutNext.Count > 0) {
                Debug.LogError(string.Format("Found {0} edges with no next edge", halfEdgesWithoutNext.Count));
            }

            if (halfEdgesWithoutFaces.Count > 0) {
                Debug.LogError(string.Format("Found {0} edges with no polygon", halfEdgesWithoutFaces.Count));
            }

            if (halfEdgesWithWrongFace.Count > 0) {
                Debug.LogError(string.Format("Found {0} edges with wrong polygon assigned", halfEdgesWithWrongFace.Count));
            }
        }

        /// <summary>
        /// The copies are made in separate passes and linked only at the end, since an edge's next,
        /// sibling or polygon may be copied after the edge itself. Every vertex, edge and polygon
        /// that is referenced must be in this list's own lists, or a dictionary lookup throws. The
        /// userData references are shared with the source, not cloned.
        /// </summary>
        public DoublyConnectedEdgeList DeepCopy() {
            Dictionary<Vertex, Vertex> copiedVertices = new Dictionary<Vertex, Vertex>(vertices.Count);
            Dictionary<HalfEdge, HalfEdge> copiedEdges = new Dictionary<HalfEdge, HalfEdge>(edges.Count);
            Dictionary<Polygon, Polygon> copiedPolygons = new Dictionary<Polygon, Polygon>(polygons.Count);
            List<System.Tuple<HalfEdge, HalfEdge>> connections = new List<System.Tuple<HalfEdge, HalfEdge>>(edges.Count);

            DoublyConnectedEdgeList otherDCEL = new DoublyConnectedEdgeList();

            // Copy all vertices
            for (int i = 0, count = vertices.Count; i < count; i++) {
                Vertex current = vertices[i];
                Vertex v = new Vertex(otherDCEL, current.position);
                v.userData = current.userData;
                copiedVertices[current] = v;
            }

            // Copy edges
            for (int i = 0, count = edges.Count; i < count; i++) {
                HalfEdge current = edges[i];
                HalfEdge e = new HalfEdge(otherDCEL, copiedVertices[current.vertex]);
                e.userData = current.userData;
                copiedEdges[current] = e;

                connections.Add(new System.Tuple<HalfEdge, HalfEdge>(e, current));
            }

            // Copy polygons
            for (int i = 0, count = polygons.Count; i < count; i++) {
                Polygon current = polygons[i];
                // A polygon whose firstEdge is null makes this lookup throw, because a dictionary
                // key cannot be null.
                Polygon p = new Polygon(otherDCEL, copiedEdges[current.firstEdge]);
                p.userData = current.userData;
                copiedPolygons[current] = p;
            }

            // Link edge connections
            for (int i = 0, count = connections.Count; i < count; i++) {
                HalfEdge a = connections[i].Item1;
                HalfEdge b = connections[i].Item2;

                // A null link stays null rather than being looked up.
                a.next = b.next != null ? copiedEdges[b.next] : null;
                a.sibling = b.sibling != null ? copiedEdges[b.sibling] : null;
                a.polygon = b.polygon != null ? copiedPolygons[b.polygon] : null;

            }


            return otherDCEL;
        }

        /// <summary>
        /// The Unregister methods remove items from these lists, and FindPolygonForPoint depends on
        /// the order of the polygons list.
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>();
        public List<HalfEdge> edges = new List<HalfEdge>();
        public List<Polygon> polygons = new List<Polygon>();
    }
}
