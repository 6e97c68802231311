using System;
using System.IO;
using UnityEngine;
using Utils.DCEL;
using Xunit;

// Tests swap the console to read what Debug.LogError and Gizmos.DrawLine write.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
    public static Vector2 V(float x, float y) => new Vector2(x, y);

    public static Vector2[] Square(float size) => new[] { V(0, 0), V(size, 0), V(size, size), V(0, size) };

    /// <summary>Links every half-edge to the edge that runs the other way between its ends.</summary>
    public static void LinkSiblings(DoublyConnectedEdgeList dcel)
    {
        foreach (HalfEdge e in dcel.edges)
        {
            HalfEdge twin = dcel.GetEdgeBetween(e.next.vertex, e.vertex);
            e.sibling = twin != e ? twin : null;
        }
    }

    public static string Capture(bool errors, Action action)
    {
        TextWriter old = errors ? Console.Error : Console.Out;
        StringWriter writer = new StringWriter();
        if (errors) Console.SetError(writer); else Console.SetOut(writer);
        try { action(); }
        finally { if (errors) Console.SetError(old); else Console.SetOut(old); }
        return writer.ToString();
    }

    public static string Errors(Action action) => Capture(true, action);
}
