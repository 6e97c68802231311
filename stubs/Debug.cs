// Stand-in for the Unity engine's Debug, Gizmos and SerializeField: messages go to the console,
// and a drawn line is written as its two ends.
namespace UnityEngine
{
    public static class Debug
    {
        public static void LogError(object message)
        {
            System.Console.Error.WriteLine(message);
        }
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to)
        {
            System.Console.WriteLine($"{from} -> {to}");
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute
    {
    }
}
