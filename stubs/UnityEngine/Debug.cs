// Stand-in for UnityEngine (Unity engine), written for this project: logging to the console; drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString() ?? "Null");
        /// <summary>
        /// The text prefix stands in for the log type, which Unity keeps apart from the message.
        /// </summary>
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + (message?.ToString() ?? "Null"));
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + (message?.ToString() ?? "Null"));
        internal static void LogException(Exception e) => Console.Out.WriteLine("Error: " + e);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
