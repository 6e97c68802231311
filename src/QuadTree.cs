/*
 * Point quadtree over an axis-aligned box in which objects live only in leaves. A leaf that goes
 * past its capacity builds four child quadrants around its center, pushes its objects down into
 * them and empties itself. A node counts as split exactly when cells[0] is non-null, since all
 * four children are made together. Queries descend from the root, skip nodes whose bounds miss the
 * query shape and write matches into a caller's array at a running index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class QuadTree<T> where T : IQuadTreeObject
    {
        private int m_maxObjectCount;
        /// <summary>
        /// Sized one above capacity to hold the object that triggers a split.
        /// </summary>
        private T[] m_storedObjects;
        private int m_currentObjectCount;
        private readonly Vector2 minBounds;
        private readonly Vector2 maxBounds;
        private readonly Vector2 center;
        private QuadTree<T>[] cells;
        // || Constructors ||

        //creates a tree, with its min and max bounds, and maxObjectCount
        public QuadTree(int maxSize, Vector2 min, Vector2 max) {
            minBounds = min;
            maxBounds = max;
            center = min + 0.5f * (max - min);
            m_maxObjectCount = maxSize;
            cells = new QuadTree<T>[4] {null, null, null, null};
            m_storedObjects = new T[maxSize + 1];
        }

        //storing handling functions:
        // || insert handling functions
        //adds an object to the tree
        private void AddObjectInternal(T obj) {
            // Doubles the full array, which is reached only by a cell that can no longer split.
            if (m_currentObjectCount == m_storedObjects.Length) {
                Array.Resize(ref m_storedObjects, m_currentObjectCount * 2);
            }
            m_storedObjects[m_currentObjectCount] = obj;
            m_currentObjectCount++;
        }

        // || remove handling functions
        //remove a specific object from the tree (checks if its in m_storedObjects, and removes it)
        private bool RemoveObjectInternal(T obj) {
            // Moves the last stored object into the freed slot, so order is not kept, and stops at
            // the first match by Equals.
            for (int i = 0; i < m_currentObjectCount; i++) {
                if (m_storedObjects[i].Equals(obj)) {
                    m_storedObjects[i] = m_storedObjects[m_currentObjectCount - 1];
                    m_currentObjectCount--;
                    return true;
                }
            }

            return false;
        }

        //external stored objects functions
        // || insert functions
        //insert a new object into the tree
        public void Insert(T objectToInsert) {
            // GetCellToInsertObject always returns 0 to 3 and the position is not checked against
            // this node's bounds, so a position outside them still lands in a quadrant chosen only
            // by comparison with the center.
            if (cells[0] != null) {
                //if the bucket is split, add it to a cell
                int cellToInsertObject = GetCellToInsertObject(objectToInsert.QuadTreePosition);
                if (cellToInsertObject > -1) {
                    cells[cellToInsertObject].Insert(objectToInsert);
                }
            } else {
                //if the bucket is not split, try to add it to this bucket
                AddObjectInternal(objectToInsert);

                //if there are too many objects, split the bucket so it can be redistributed into the next depth layer;
                //a cell too small to halve on either axis keeps them, since no split could part them
                if (m_currentObjectCount > m_maxObjectCount
                    && (minBounds.x < center.x && center.x < maxBounds.x || minBounds.y < center.y && center.y < maxBounds.y)) {
                    if (cells[0] == null) {
                        cells[0] = new QuadTree<T>(m_maxObjectCount, minBounds, center);
                        cells[1] = new QuadTree<T>(m_maxObjectCount, new Vector2(center.x, minBounds.y), new Vector2(maxBounds.x, center.y));
                        cells[2] = new QuadTree<T>(m_maxObjectCount, new Vector2(minBounds.x, center.y), new Vector2(center.x, maxBounds.y));
                        cells[3] = new QuadTree<T>(m_maxObjectCount, center, maxBounds);
                    }

                    // Each child Insert may split again, so many objects at one position keep
                    // descending until a cell can no longer be halved.
                    for (int i = m_currentObjectCount - 1; i >= 0; i--)
                    {
                        var objectToRedistribute = m_storedObjects[i];
                        var cellToInsertObject = GetCellToInsertObject(objectToRedistribute.QuadTreePosition);
                        if (cellToInsertObject > -1) {
                            cells[cellToInsertObject].Insert(objectToRedistribute);
                        }
                    }

                    //clears this one
                    m_currentObjectCount = 0;
                }
            }
        }
        //|| remove functions
        //remove an object from the tree
        public void Remove(T objectToRemove) {
            // Uses the object's current position: this node and every child whose inclusive bounds
            // contain it search their stored objects, and emptied cells are never merged back.
            if (ContainsLocation(objectToRemove.QuadTreePosition)) {
                RemoveObjectInternal(objectToRemove);

                //if this cell is split, recursively call this for all cells
                if (cells[0] != null) {
                    for (int i = 0; i < 4; i++) {
                        cells[i].Remove(objectToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Node bounds are tested inclusively but positions strictly, so objects on the rectangle's
        /// edge are skipped. The return value is index plus the number found, and writing past the
        /// array's end throws IndexOutOfRangeException.
        /// </summary>
        public int RetrieveObjectsInArea(Rect area, T[] objects, int index = 0) {
            if (!(area.xMin > maxBounds.x || area.xMax < minBounds.x || area.yMin > maxBounds.y || area.yMax < minBounds.y)) {
                for (int i = 0; i < m_currentObjectCount; i++) {
                    var obj = m_storedObjects[i];
                    var pos = obj.QuadTreePosition;
                    if (pos.x > area.xMin && pos.x < area.xMax && pos.y > area.yMin && pos.y < area.yMax) {
                        objects[index] = m_storedObjects[i];
                        index++;
                    }
                }

                if (cells[0] != null) {
                    for (int i = 0; i < 4; i++) {
                        index = cells[i].RetrieveObjectsInArea(area, objects, index);
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// The count is discarded, so unused trailing slots hold default(T), and more than maxCount
        /// matches throw.
        /// </summary>
        public T[] RetrieveObjectsInArea(Rect area, int maxCount = 128) {
            var result = new T[maxCount];
            RetrieveObjectsInArea(area, result, 0);
            return result;
        }

        /// <summary>
        /// Nodes are rejected by the circle's bounding square, then positions within radius,
        /// inclusive, are kept; e.g. center (0,0) with radius 2 keeps (2,0) but rejects (1.5,1.5),
        /// whose squared distance 4.5 exceeds 4.
        /// </summary>
        public int RetrieveObjectsInCircle(Vector2 center, float radius, T[] objects, int index = 0) {
            if (!(center.x - radius > maxBounds.x || center.x + radius < minBounds.x || center.y - radius > maxBounds.y || center.y + radius < minBounds.y)) {
                var sqrRadius = radius * radius;
                for (int i = 0; i < m_currentObjectCount; i++) {
                    var obj = m_storedObjects[i];
                    if ((obj.QuadTreePosition - center).sqrMagnitude <= sqrRadius) {
                        objects[index] = obj;
                        index++;
                    }
                }

                if (cells[0] != null) {
                    for (int i = 0; i < 4; i++) {
                        index = cells[i].RetrieveObjectsInCircle(center, radius, objects, index);
                    }
                }
            }

            return index;
        }
        
        //clears the tree
        public void Clear() {
            // Resets only the count, leaving stored references in the array, and drops the
            // children so the node is a leaf again.
            m_currentObjectCount = 0;

            for (int i = 0; i < cells.Length; i++) {
                if (cells[i] != null) {
                    cells[i].Clear();
                    cells[i] = null;
                }
            }
        }
        
        //counts the objects in the tree
        public int CountObjects() {
            int objects = m_currentObjectCount;

            if (cells[0] != null) {
                for (int i = 0; i < 4; i++) {
                    objects += cells[i].CountObjects();
                }
            }

            return objects;
        }
        
        public int GetAllObjects(List<T> list) {
            // Appends to list without clearing it and returns how many this subtree added.
            int cnt = m_currentObjectCount;
            for (int i = 0; i < m_currentObjectCount; i++)
                list.Add(m_storedObjects[i]);
            if (cells[0] != null) {
                for (int i = 0; i < 4; i++)
                    cnt += cells[i].GetAllObjects(list);
            }

            return cnt;
        }
        
        /// <summary>
        /// Inclusive on all four sides, so a point on a shared edge lies inside both neighbouring
        /// cells.
        /// </summary>
        public bool ContainsLocation(Vector2 location) {
            return minBounds.x <= location.x && minBounds.y <= location.y && maxBounds.x >= location.x && maxBounds.y >= location.y;
        }

        /// <summary>
        /// Adds 1 when x is at least center.x and 2 when y is at least center.y, matching the child
        /// layout built in Insert; e.g. bounds (0,0)–(10,10) and location (5,2) give 1, the cell
        /// from (5,0) to (10,5).
        /// </summary>
        private int GetCellToInsertObject(Vector2 location) {
            int right = location.x < center.x ? 0 : 1;
            int down = location.y < center.y ? 0 : 2;
            return right + down;
        }

        private bool valueInRange(float value, float min, float max) {
            return value >= min && value <= max;
        }

        /// <summary>
        /// Each axis overlaps when either rectangle's start lies within the other's span, edges
        /// included.
        /// </summary>
        private bool rectOverlap(ref Rect A, ref Rect B) {
            bool xOverlap = valueInRange(A.x, B.x, B.x + B.width) ||
                            valueInRange(B.x, A.x, A.x + A.width);
            bool yOverlap = valueInRange(A.y, B.y, B.y + B.height) ||
                            valueInRange(B.y, A.y, A.y + A.height);
            return xOverlap && yOverlap;
        }

        /// <summary>
        /// Draws in the XZ plane at height 0 with the tree's y along world z, and like any Gizmos
        /// call it only draws from a gizmo callback such as OnDrawGizmos.
        /// </summary>
        public void DrawDebug() {
            Gizmos.DrawLine(new Vector3(minBounds.x, 0, minBounds.y), new Vector3(maxBounds.x, 0, minBounds.y));
            Gizmos.DrawLine(new Vector3(maxBounds.x, 0, minBounds.y), new Vector3(maxBounds.x, 0, maxBounds.y));
            Gizmos.DrawLine(new Vector3(maxBounds.x, 0, maxBounds.y), new Vector3(minBounds.x, 0, maxBounds.y));
            Gizmos.DrawLine(new Vector3(minBounds.x, 0, maxBounds.y), new Vector3(minBounds.x, 0, minBounds.y));

            if (cells[0] != null) {
                for (var i = 0; i < cells.Length; i++) {
                    if (cells[i] != null) {
                        cells[i].DrawDebug();
                    }
                }
            }
        }
    }
}
