using System.Collections.Generic;
using UnityEngine;

namespace Utils.DCEL {
    public class Vertex : DCELElement {

        public Vector2 position;

        /// <summary>
        /// The half-edges that start at this vertex.
        /// </summary>
        public List<HalfEdge> edges = new List<HalfEdge>();

        /// <summary>
        /// Creates the vertex and registers it in the list.
        /// </summary>
        public Vertex(DoublyConnectedEdgeList dcel, Vector2 position) : base(dcel) {
            this.position = position;
            dcel.vertices.Add(this);
        }
    }
}
