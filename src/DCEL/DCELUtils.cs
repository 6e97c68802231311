using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL {
    public static class DCELUtils {

        /// <summary>
        /// One end of a crossing between two loop edges; t is the position along the loop measured
        /// in edges from the loop's first edge, so 3.25 means a quarter into the fourth edge.
        /// </summary>
        private class Intersection {
            public HalfEdge edge;
            public float t;
            public Intersection other;
            public bool end;

            public Intersection(HalfEdge edge, float t, bool end) {
                this.edge = edge;
                this.t = t;
                this.other = null;
                this.end = end;
            }

            public bool HasValidEdges {
                get {
                    return (edge.userData == null) && (other.edge.userData == null);
                }
            }
        }

        /// <summary>
        /// Builds a new list holding one polygon whose vertices sit offsetAmount from each vertex
        /// of the loop starting at first, then cuts away parts that folded over; when every edge
        /// folded over, the list is left empty. The input mesh is not changed.
        /// </summary>
        public static DoublyConnectedEdgeList OffsetEdgeLoop(HalfEdge first, float offsetAmount) {
            List<Vertex> offsetVertices = new List<Vertex>();
            HalfEdge edge = first;
            DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
            HalfEdge next = edge.next;
            do {

                // Get the new edges offset normals
                Vector2 tangent = (next.vertex.position - edge.vertex.position).normalized;
                Vector2 nextTangent = (next.next.vertex.position - next.vertex.position).normalized;
                Vector2 normal = edge.GetLeftPerpendicular().normalized;
                Vector2 nextNormal = next.GetLeftPerpendicular().normalized;
                Vector2 offsetUnitDirection = (normal + nextNormal).normalized;

                // Get new edges half corner angle
                float dot = Vector2.Dot(-tangent, nextTangent);
                // Half the corner angle between the incoming and outgoing edges; for a right angle
                // dot is 0, the angle 90 degrees, the half 45.
                float halfCornerAngle = 0.5f * Mathf.Acos(dot);

                // Final offset for the new vertices 
                float hypotenuse = offsetAmount / Mathf.Sin(halfCornerAngle);
                offsetUnitDirection *= hypotenuse; // normalized direction times the hypotenuse of the triangle (2 opposite angles are a and the right angle is 90.0)



                // Set the final offset vertex position
                Vector2 newVertexPos = new Vector2(offsetUnitDirection.x + next.vertex.position.x, offsetUnitDirection.y + next.vertex.position.y);
                Vertex offsetVertex = new Vertex(dcel, newVertexPos);
                offsetVertices.Add(offsetVertex);
                
                edge = next;
                next = edge.next;
            } while (edge != first) ;
            // Each step produced the vertex at the end of edge, so rotating by one lines offset
            // vertex k up with the start of source edge k.
            offsetVertices.Insert(0, offsetVertices[offsetVertices.Count - 1]); // Put last element at the front
            offsetVertices.RemoveAt(offsetVertices.Count - 1); // Remove last (duplicate) element
            
            Polygon offsetVertexRing = dcel.CreatePolygon(offsetVertices);

            edge = first;
            HalfEdge offsetEdge = offsetVertexRing.firstEdge;
            do {
                // Starts analysis at the first offset edge that still points the same way as its
                // source edge; if none does, the loop wraps and uses the original first.
                if (IsValidEdge(offsetEdge,edge)) {
                    first = edge;
                    offsetVertexRing.firstEdge = offsetEdge;
                    break;
                }

                edge = edge.next;
                offsetEdge = offsetEdge.next;
            } while (edge != first);

            AnalyzeEdges(offsetEdge, edge);

            return dcel;
        }


        private static void FixIntersection(HalfEdge intersectionStartEdge, HalfEdge intersectionEndEdge) {
            HalfEdge first = intersectionStartEdge.next;

            if (!intersectionStartEdge.IsValid() || !intersectionEndEdge.IsValid()) {
                return;
            }

            // Point of intersection
            intersectionStartEdge.Intersect(intersectionEndEdge, out float t1, out float t2);
            Vector2 intersection = intersectionStartEdge.GetPointAt(t1);

            intersectionEndEdge.vertex.position = intersection;
            intersectionStartEdge.next = intersectionEndEdge;

            // Delete edges in between
            HalfEdge edge = first;
            while (edge != intersectionEndEdge) {
                HalfEdge next = edge.next;
                edge.Unregister();
                edge = next;
            }

        }

        private static void FixInvalidNonIntersection(HalfEdge lastValidBefore, HalfEdge firstValidAfter) {
            lastValidBefore.Intersect(firstValidAfter, out float t1, out float t2);
            Vector2 intersection = lastValidBefore.GetPointAt(t1);

            firstValidAfter.vertex.position = intersection;
            
            HalfEdge edge = lastValidBefore.next;
            lastValidBefore.next = firstValidAfter;

            // Delete edges in between
            while (edge != firstValidAfter) {
                HalfEdge next = edge.next;
                edge.Unregister();
                edge = next;
            }
        }

        /// <summary>
        /// An offset edge whose direction reversed against its source edge (non-positive dot
        /// product) has folded over and is invalid.
        /// </summary>
        static bool IsValidEdge(HalfEdge edge, HalfEdge reference) {
            return Vector2.Dot(reference.next.vertex.position - reference.vertex.position, edge.next.vertex.position - edge.vertex.position) > 0;
        }

        private static void AnalyzeEdges(HalfEdge first, HalfEdge refFirst) {
            // Mark the invalidated edges
            object invalidatedEdge = new object();
            List<Intersection> intersections = new List<Intersection>();

            
            // Check validity of edges 
            int counter = 0;
            HalfEdge edge = first, refEdge = refFirst;
            do {
                if (!IsValidEdge(edge, refEdge)) {
                    edge.userData = invalidatedEdge;
                }


                edge = edge.next;
                refEdge = refEdge.next;
                counter++;
            } while (edge != first);

            edge = first;
            int traveldist = 0;
            float halfCount = counter * 0.5f;
            do {
                if (edge.next != first) {
                    HalfEdge otherEdge = edge.next.next;
                    int traveldist2 = traveldist + 2;
                    // Pairs skip the direct neighbour, and the first edge skips the last edge, so
                    // adjacent edges that always touch at a shared vertex are not reported.
                    while (otherEdge != first && (edge != first || otherEdge.next != first)) {
                        // Find interesection t value
                        edge.Intersect(otherEdge, out float t1, out float t2);
                        float offsetT = traveldist + t1;
                        float offsetS = traveldist2 + t2;

                        if (0f <= t1 && t1 <= 1f && 0f <= t2 && t2 <= 1f) {
                            // Found an intersection between edges
                            // Only resolve this intersection if both edges are valid
                            if(edge.userData != invalidatedEdge && otherEdge.userData != invalidatedEdge) {
                                // Create intersection point

                                float length = offsetS - offsetT;
                                // Crossings more than half the loop apart are nearer the other way
                                // round, so the cut then runs from the later one past the loop's end.
                                bool isReverse = halfCount < length;

                                Intersection inter1 = new Intersection(edge, offsetT, isReverse);
                                intersections.Add(inter1);
                                Intersection inter2 = new Intersection(otherEdge, offsetS, !isReverse);
                                intersections.Add(inter2);

                                inter1.other = inter2;
                                inter2.other = inter1;

                            }
                            
                        }


                        otherEdge = otherEdge.next;
                        traveldist2++;
                    }
                }
                traveldist++;
                edge = edge.next;
            } while (edge != first);

            Polygon polygon = first.polygon;

            // Sort intersection points ascending
            intersections.Sort((Intersection a, Intersection b) => {
                return Math.Sign(a.t - b.t);
            });

            // Resolve all intersections: must do it in order, starting from the lowest T value
            for (int i = 0, count = intersections.Count; i < count; i++) {
                Intersection start, end;
                if (intersections[i].end == false) {
                    start = intersections[i];
                    end = start.other;
                }
                else {
                    end = intersections[i];
                    start = end.other;
                }

                // Find actual intersection edge
                HalfEdge intersectionStartEdge = start.edge;
                // An earlier cut may have removed either edge
                if (!intersectionStartEdge.IsValid() || !end.edge.IsValid()) {
                    continue;
                }
                // Only crossings enclosing at least one invalid edge are cut; if the walk reaches
                // the end edge first, the section is kept.
                while (intersectionStartEdge.userData != invalidatedEdge) {
                    intersectionStartEdge = intersectionStartEdge.next;

                    if (intersectionStartEdge == end.edge) {
                        // Something went wrong!
                        break;
                    }
                }


                if (intersectionStartEdge == end.edge) {
                    // Something went wrong!
                    continue;
                }
                FixIntersection(start.edge, end.edge);
            }

            // Search for consecutive elements that are invalid then fix them; the walk ends past
            // first, so a run that wraps past the loop's last edge is fixed too. A cut that wrapped
            // past the loop's end may have removed first; the polygon's first edge is still on it.
            first = polygon.firstEdge;
            HalfEdge firstBeforeSkip = first;
            while (first.userData == invalidatedEdge) {
                first = first.next;
                if (first == firstBeforeSkip) {
                    // Every edge folded over, so nothing of the loop is left
                    first.GetDCEL().Clear();
                    return;
                }
            }
            HalfEdge lastInvalid = first, cur = first.next;

            do {
                if(cur.userData != invalidatedEdge) {
                    // Connect lastInvalid to here
                    if(cur != lastInvalid.next) {
                        FixInvalidNonIntersection(lastInvalid, cur);
                    }
                    lastInvalid = cur;
                }
                cur = cur.next;
            } while (cur != first.next);
        }

        /// <summary>
        /// Applies the constrained delaunay triangulation algorithm. This algorithm guarantees that the edges between input vertices in the constrainPairs array exist in the resulting triangulation.
        /// </summary>
        public static void ConstrainDelaunayTriangulation(Vertex[] constrainPairs) {
            // Pairs are read two at a time, so vertex 2k connects to vertex 2k+1; an odd trailing
            // vertex is ignored. All vertices are taken from the first vertex's list.
            DoublyConnectedEdgeList dcel = constrainPairs[0].GetDCEL();

            // Create list of constrained vertex pairs
            // Filter out vertex pairs that already exist in the dcel
            List<Tuple<Vertex, Vertex>> zippedConstrainedPairs = new List<Tuple<Vertex, Vertex>>();
            for(int i = 0, count = constrainPairs.Length-1; i < count; i += 2) {
                Vertex v1 = constrainPairs[i];
                Vertex v2 = constrainPairs[i + 1];
                
                // Check if v1->v2 exists already
                if(dcel.GetEdgeBetween(v1, v2) == null) {
                    zippedConstrainedPairs.Add(new Tuple<Vertex, Vertex>(v1, v2));
                }
            }

            // Start processing the constrained pairs
            for(int i = 0, count = zippedConstrainedPairs.Count; i < count; i++) {
                Vertex v0 = zippedConstrainedPairs[i].Item1;
                Vertex v1 = zippedConstrainedPairs[i].Item2;

                // Locate one of the intersecting triangles
                HalfEdge e0 = null;
                List<Polygon> traveledPolys = new List<Polygon>();
                // Starts from the triangle edge opposite v0 that the segment v0-v1 crosses, in
                // each triangle fanned around v0.
                for (int j = 0, jCount = v0.edges.Count; j < jCount; j++) {
                    HalfEdge otherEdge = v0.edges[j].next;
                    MathHelpers.LineLineIntersection(ref otherEdge.vertex.position, ref otherEdge.next.vertex.position, ref v0.position, ref v1.position, out float t1, out float t2);
                    if (0f <= t1 && t1 <= 1f && 0f <= t2 && t2 <= 1f) {
                        e0 = otherEdge;
                        break;
                    }
                }
                if(e0 == null) {
                    Debug.LogError("Could not find an intersecting edge between v0 & v1. Skipping this constrained edge.");
                    continue;
                }

                // Ensure traveled polygon contains e1 & e2
                traveledPolys.Add(e0.polygon);


                // Crosses the triangulation one triangle at a time through sibling edges until a
                // triangle touching v1 is reached; the crossed polygons are collected, then replaced
                // by triangles that hold the edge v0-v1.
                while (true) {
                    HalfEdge e0Sibling = e0.sibling;
                    if (e0Sibling == null) {
                        Debug.LogError("Found an intersecting edge between v0 & v1 with no sibling. Skipping this constrained edge");
                        break;
                    }

                    // Check if one of the vertices of e0Sibling triangle is equal to v1 -- indicating that we reached the end
                    if (e0Sibling.vertex == v1 
                     || e0Sibling.next.vertex == v1 
                     || e0Sibling.next.next.vertex == v1) {
                        traveledPolys.Add(e0Sibling.polygon);
                        InsertConstrainedEdge(dcel, v0, v1, traveledPolys);
                        break;
                    }

                    // Check if e0Sibling->next or e0Sibling->next->next intersect with the segment (v0,v1)
                    e0Sibling = e0Sibling.next;
                    MathHelpers.LineLineIntersection(ref e0Sibling.vertex.position, ref e0Sibling.next.vertex.position, ref v0.position, ref v1.position, out float t1, out float t2);
                    if (0f <= t1 && t1 <= 1f && 0f <= t2 && t2 <= 1f) {
                        e0 = e0Sibling;
                        traveledPolys.Add(e0.polygon);
                        continue;
                    }
                    e0Sibling = e0Sibling.next;
                    MathHelpers.LineLineIntersection(ref e0Sibling.vertex.position, ref e0Sibling.next.vertex.position, ref v0.position, ref v1.position, out t1, out t2);
                    if (0f <= t1 && t1 <= 1f && 0f <= t2 && t2 <= 1f) {
                        e0 = e0Sibling;
                        traveledPolys.Add(e0.polygon);
                        continue;
                    }

                    // We reach this point if both of the edges of e0Sibling's triangle doesn't intersect with v0->v1
                    // This is a bug
                    Debug.LogError("Could not find another edge that intersects the new edge v0->v1. Skipping this constrained edge");
                    break;
                }


            }

        }

        /// <summary>
        /// Removes the triangles that v0-v1 crosses and triangulates the region on each side of
        /// v0-v1 anew, so that the edge v0-v1 exists.
        /// </summary>
        private static void InsertConstrainedEdge(DoublyConnectedEdgeList dcel, Vertex v0, Vertex v1, List<Polygon> crossedPolys) {
            // Boundary vertices of each side, in the order the walk from v0 to v1 first meets them
            List<Vertex> left = new List<Vertex>(), right = new List<Vertex>();
            Vector2 direction = v1.position - v0.position;
            for (int i = 0, count = crossedPolys.Count; i < count; i++) {
                HalfEdge first = crossedPolys[i].firstEdge;
                first.ForEachEdgeInLoop((HalfEdge e) => {
                    List<Vertex> side = direction.Cross2D(e.vertex.position - v0.position) > 0f ? left : right;
                    if (e.vertex != v0 && e.vertex != v1 && !side.Contains(e.vertex)) {
                        side.Add(e.vertex);
                    }
                    return true;
                });
                // Removing the edges removes the polygon too and unlinks the surrounding siblings
                first.ForEachEdgeInLoop((HalfEdge e) => {
                    dcel.Unregister(e);
                    return true;
                });
            }

            // Both sides are filled counter-clockwise: left of v0->v1, and left of v1->v0
            right.Reverse();
            TriangulatePseudoPolygon(dcel, v0, v1, left);
            TriangulatePseudoPolygon(dcel, v1, v0, right);
        }

        /// <summary>
        /// Fills the region left of a->b, bounded by chain (ordered from a's end to b's end), with
        /// counter-clockwise triangles. Each apex is the chain vertex whose circumcircle with a and b
        /// holds no other chain vertex; the new edges are linked to their siblings.
        /// </summary>
        private static void TriangulatePseudoPolygon(DoublyConnectedEdgeList dcel, Vertex a, Vertex b, List<Vertex> chain) {
            if (chain.Count == 0) {
                return;
            }

            int apex = 0;
            for (int i = 1, count = chain.Count; i < count; i++) {
                if (GetCircumcircle(a.position, b.position, chain[apex].position).Contains(ref chain[i].position)) {
                    apex = i;
                }
            }
            Vertex c = chain[apex];
            TriangulatePseudoPolygon(dcel, a, c, chain.GetRange(0, apex));
            TriangulatePseudoPolygon(dcel, c, b, chain.GetRange(apex + 1, chain.Count - apex - 1));

            Polygon triangle = dcel.CreatePolygon(new Vertex[] { a, b, c });
            triangle.firstEdge.ForEachEdgeInLoop((HalfEdge e) => {
                // GetEdgeBetween looks for next->vertex first, and falls back on e itself
                HalfEdge twin = dcel.GetEdgeBetween(e.next.vertex, e.vertex);
                if (twin != e) {
                    e.sibling = twin;
                    twin.sibling = e;
                }
                return true;
            });
        }

        private static MathHelpers.Circle2D GetCircumcircle(Vector2 a, Vector2 b, Vector2 c) {
            // The center is where the perpendicular bisectors of ab and ac meet
            Vector2 abMid = (a + b) * 0.5f, abBisector = abMid + Vector2.Perpendicular(b - a);
            Vector2 acMid = (a + c) * 0.5f, acBisector = acMid + Vector2.Perpendicular(c - a);
            float t = MathHelpers.LineLineIntersection(ref abMid, ref abBisector, ref acMid, ref acBisector);
            Vector2 center = Vector2.LerpUnclamped(abMid, abBisector, t);
            return new MathHelpers.Circle2D(center, (a - center).magnitude);
        }

        public static List<Vertex> Subdivide(HalfEdge e, float maxLength) {

            // Enough pieces that none exceeds maxLength; a length of 2.5 with maxLength 1 gives 3
            // segments. A maxLength of zero gives an undefined count.
            int segments = Mathf.CeilToInt((e.next.vertex.position - e.vertex.position).magnitude / maxLength);

            return Subdivide(e, segments);
        }

        public static List<Vertex> Subdivide(HalfEdge e, int segments) {
            List<Vertex> vertices = new List<Vertex>();

            while(segments > 1) {
                // Splitting off 1/segments of the remaining edge each time gives equal pieces:
                // with 3 segments, cuts at 1/3 then 1/2 of the rest.
                Vertex v = e.Split(1f / segments);
                vertices.Add(v);
                e = e.next;

                segments--;
            }

            return vertices;
        }


        public static string CreateBlenderPyScript(DoublyConnectedEdgeList dcel, string name = null, bool keepSiblings = false, bool addBPYImport = true, string comment = null) {
            // Create vertex and edge strings
            Dictionary<Vertex, int> vertexIndices = new Dictionary<Vertex, int>();
            string vertices = "";
            List<Vertex> dcelVertices = dcel.vertices;
            for (int i = 0, count = dcelVertices.Count; i < count; i++) {
                Vertex v = dcelVertices[i];

                // Invariant formatting keeps decimal points as dots so Python parses the numbers
                // in any locale; z is always zero.
                vertices += FormattableString.Invariant($"\t({v.position.x}, {v.position.y}, 0),\n");
                vertexIndices[v] = i;
            }

            string edges = "";
            List<HalfEdge> dcelEdges = dcel.edges;
            HashSet<HalfEdge> occupiedEdges = new HashSet<HalfEdge>();
            for (int i = 0, count = dcelEdges.Count; i < count; i++) {
                HalfEdge e = dcelEdges[i];

                // Unless siblings are kept, a twin pair writes only the first half-edge met, so
                // each undirected edge appears once.
                if (keepSiblings || !occupiedEdges.Contains(e)) {
                    
                    edges += $"\t({vertexIndices[e.vertex]}, {vertexIndices[e.next.vertex]}),\n";
                }
                occupiedEdges.Add(e);
                if (e.sibling != null) {
                    occupiedEdges.Add(e.sibling);
                }
            }

            // Create faces string
            string facesString = "";
            List<Polygon> dcelPolygons = dcel.polygons;
            for (int i = 0, count = dcelPolygons.Count; i < count; i++) {
                facesString += "\t(";
                HalfEdge firstEdge = dcelPolygons[i].firstEdge;
                firstEdge.ForEachEdgeInLoop(e => {
                    if(e != firstEdge) {
                        facesString += $", {vertexIndices[e.vertex]}";
                    }
                    else {
                        facesString += $"{vertexIndices[e.vertex]}";
                    }
                    return true;
                });
                facesString += "),\n";
            }

            // Complete script:
            // import bpy

            // verts = [
            //      (0, 0, 0),
            //      (0, 1, 0),
            //      (1, 1, 0),
            // ]

            // edges = [
            //      (0, 1),
            //      (1, 2),
            //      (2, 0),
            // ]

            // faces = [
            //      (0, 1, 2),
            // ]
            // 
            // mesh_data = bpy.data.meshes.new("test_script_mesh")
            // mesh_data.from_pydata(verts, edges, faces)
            // mesh_obj = bpy.data.objects.new("test_script_mesh", mesh_data)
            // bpy.context.collection.objects.link(mesh_obj)


            if (name == null) {
                name = "mesh";
            }
            return
                (addBPYImport? BlenderScriptBuilder.GetBPYImport() : "\n") +
                (comment != null ? "# " + comment + "\n" : "") +
                "verts = [\n" + vertices +
                "]\n\nedges = [\n" + edges +
                "]\n\nfaces = [\n" + facesString +
                $"]\n\nmesh_data = bpy.data.meshes.new(\"{name}\")\n" +
                "mesh_data.from_pydata(verts, edges, faces)\n" +
                $"mesh_obj = bpy.data.objects.new(\"{name}\", mesh_data)\n" +
                "bpy.context.collection.objects.link(mesh_obj)\n";

        }


    }

}
