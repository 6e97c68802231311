// Stand-in for the Unity engine's Mathf: only the members the library calls.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Sqrt(float f) { return (float)System.Math.Sqrt(f); }
        public static float Abs(float f) { return System.Math.Abs(f); }
        public static float Acos(float f) { return (float)System.Math.Acos(f); }
        public static float Sin(float f) { return (float)System.Math.Sin(f); }
        public static int CeilToInt(float f) { return (int)System.Math.Ceiling(f); }

        /// <summary>
        /// 1 for zero and positive values, -1 for negative ones.
        /// </summary>
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : (value > 1f ? 1f : value);
        }
    }
}
