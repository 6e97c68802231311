/*
 * Exercises QuadTree with a small point type: inserting until a cell splits, counting, area and
 * circle queries, removal, clearing and inserting duplicates. Cell outlines are counted from
 * DrawDebug's console output, read through Capture.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;
using Xunit;
using static Helpers;

public class QuadTreeTests
{
    class Item : IQuadTreeObject
    {
        public Vector2 QuadTreePosition { get; set; }
    }

    [Fact]
    public void QuadTreeSplitsAndAnswersQueries()
    {
        QuadTree<Item> tree = new QuadTree<Item>(2, V(0, 0), V(10, 10));
        Item[] items = new[] { V(1, 1), V(2, 2), V(8, 8), V(8, 2) }.Select(p => new Item { QuadTreePosition = p }).ToArray();
        foreach (Item item in items)
        {
            tree.Insert(item);
        }
        Assert.Equal(4, tree.CountObjects());
        // The third insert split the root into four cells: five outlines of four lines
        Assert.Equal(20, Capture(false, tree.DrawDebug).Split('\n').Count(l => l.Contains("->")));

        // Only the two lower-left points fall in the rect; they come back in reverse insert order,
        // and the third slot stays null.
        Assert.Equal(new[] { items[1], items[0], null }, tree.RetrieveObjectsInArea(new Rect(0, 0, 5, 5), 3));
        Item[] found = new Item[4];
        // Rect (2, 2, 10, 10) has (2, 2) and (8, 2) on its edge, which leaves only (8, 8); in the
        // next query (8, 8) and (8, 2) are both exactly 3 from (8, 5).
        Assert.Equal(1, tree.RetrieveObjectsInArea(new Rect(2, 2, 10, 10), found)); // edges excluded
        Assert.Equal(2, tree.RetrieveObjectsInCircle(V(8, 5), 3, found));          // edges included
        Assert.Equal(new[] { items[2], items[3] }, found.Take(2).OrderBy(i => i.QuadTreePosition.y).Reverse());

        tree.Remove(items[1]);
        List<Item> all = new List<Item>();
        Assert.Equal(3, tree.GetAllObjects(all));
        Assert.DoesNotContain(items[1], all);
        Assert.True(tree.ContainsLocation(V(10, 10)));
        Assert.False(tree.ContainsLocation(V(10.1f, 5)));

        tree.Clear();
        Assert.Equal(0, tree.CountObjects());
        // After Clear, only the root's outline is drawn.
        Assert.Equal(4, Capture(false, tree.DrawDebug).Split('\n').Count(l => l.Contains("->")));

        // Objects at one place cannot be parted by splitting: a cell too small to halve keeps them
        for (int i = 0; i < 4; i++)
        {
            tree.Insert(new Item { QuadTreePosition = V(5, 5) });
        }
        Assert.Equal(4, tree.CountObjects());
    }
}
