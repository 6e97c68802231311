/*
 * Extension helpers that map Unity vectors between 3D and the XZ ground plane, plus a 2D cross
 * product and bounds widening.
 */
using UnityEngine;

namespace Utils
{
    public static class VectorExtensions
    {
        public static Vector2 XZ(this Vector3 v3)
        {
            return new Vector2(v3.x, v3.z);
        }

        public static Vector3 ToVector3XZ(this Vector2 v2, float y = 0)
        {
            return new Vector3(v2.x, y, v2.y);
        }

        /// <summary>
        /// The z component of the 3D cross product, positive when v1 turns counter-clockwise from
        /// v0; e.g. (1,0) × (0,1) = 1.
        /// </summary>
        public static float Cross2D(this Vector2 v0, Vector2 v1)
        {
            return v0.x * v1.y - v0.y * v1.x;
        }

        public static void EncapsulateInBounds(Vector2 v, ref Vector2 boundsMin, ref Vector2 boundsMax)
        {
            if (v.x < boundsMin.x)
                boundsMin.x = v.x;
            if (v.x > boundsMax.x)
                boundsMax.x = v.x;
            if (v.y < boundsMin.y)
                boundsMin.y = v.y;
            if (v.y > boundsMax.y)
                boundsMax.y = v.y;
        }
    }
}
