// Stand-in for the Unity engine (UnityEngine): Time (game time advanced by the host's frames) and Debug.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        // Follows game time.
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; internal set; }
    }

    // Writes "[Log] msg" / "[Warning] msg" / "[Error] msg" to standard output and EngineHost.Log.
    public static class Debug
    {
        public static void Log(object message) { EngineHost.AddLog("[Log] " + Text(message)); }
        public static void LogWarning(object message) { EngineHost.AddLog("[Warning] " + Text(message)); }
        public static void LogError(object message) { EngineHost.AddLog("[Error] " + Text(message)); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
