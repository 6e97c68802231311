/*
 * A face of the edge list, reached through one edge of its loop; the constructors register it in
 * the list, and the point test hands the loop's start positions, in order, to
 * MathHelpers.IsPointInPolygon.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL {
    public class Polygon : DCELElement {

        /// <summary>
        /// Any edge of the loop; HalfEdge.Unregister moves it on to next when that edge goes.
        /// </summary>
        public HalfEdge firstEdge;

        /// <summary>
        /// Creates the polygon and registers it in the list.
        /// </summary>
        public Polygon(DoublyConnectedEdgeList dcel) : base(dcel) {
            dcel.polygons.Add(this);
        }

        public Polygon(DoublyConnectedEdgeList dcel, HalfEdge firstEdge) : this(dcel) {
            this.firstEdge = firstEdge;
        }

        public bool ContainsPoint(ref Vector2 point) {
            List<Vector2> positions = new List<Vector2>();
            firstEdge.ForEachEdgeInLoop((HalfEdge e) => {
                positions.Add(e.vertex.position);
                return true;
            });
            return MathHelpers.IsPointInPolygon(ref point, positions.ToArray());
        }
    }
}
