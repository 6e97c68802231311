/*
 * Produces Blender Python script text: an import header and circle-add operator calls, formatting
 * numbers in the invariant culture so decimals use a dot under any locale.
 */
using System.Globalization;
using UnityEngine;

namespace Utils
{
    public static class BlenderScriptBuilder
    {
        public static string GetBPYImport()
        {
            return "import bpy\n\n";
        }

        public static string GetCircle(Vector2 position, float radius)
        {
            return string.Format(CultureInfo.InvariantCulture, "bpy.ops.mesh.primitive_circle_add(radius = {0}, enter_editmode = False, align = 'WORLD', location = ({1}, {2}, 0), scale = (1, 1, 1))", radius, position.x, position.y);
        }

        /// <summary>
        /// Same call, but z fills the third location coordinate, while the Vector2 overload fixes
        /// it at 0.
        /// </summary>
        public static string GetCircle(Vector3 position, float radius)
        {
            return string.Format(CultureInfo.InvariantCulture, "bpy.ops.mesh.primitive_circle_add(radius = {0}, enter_editmode = False, align = 'WORLD', location = ({1}, {2}, {3}), scale = (1, 1, 1))", radius, position.x, position.y, position.z);
        }
    }
}
