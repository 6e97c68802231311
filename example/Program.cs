using System;
using UnityEngine;
using Utils.DCEL;

// Shrinks a 10 x 10 square with one cut corner by 3 and prints the result as a Blender script.
DoublyConnectedEdgeList dcel = new DoublyConnectedEdgeList();
Polygon square = dcel.CreatePolygon(new Vector2[] {
    new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 9), new Vector2(9, 10), new Vector2(0, 10)
});
DoublyConnectedEdgeList offset = DCELUtils.OffsetEdgeLoop(square.firstEdge, 3f);
Console.Write(DCELUtils.CreateBlenderPyScript(offset, "offset"));
