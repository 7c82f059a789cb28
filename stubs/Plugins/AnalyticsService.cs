// Stand-in for the analytics service (used by src/FLURRY.cs): records events in order and logs each one.
using System.Collections.Generic;
using System.Linq;

namespace Stubs.Analytics
{
    public static class AnalyticsService
    {
        /// <summary>Recorded events, in order.</summary>
        public static List<KeyValuePair<string, IDictionary<string, string>>> Events { get; } = new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>Session start: records "session-start".</summary>
        public static void Start()
        {
            LogEvent("session-start", new Dictionary<string, string>());
        }

        /// <summary>Records the event and writes "[Analytics] name {k=v, ...}" to the log.</summary>
        public static void LogEvent(string name, IDictionary<string, string> parameters)
        {
            var copy = parameters != null ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
            Events.Add(new KeyValuePair<string, IDictionary<string, string>>(name, copy));
            UnityEngine.Debug.Log("[Analytics] " + name + " {" + string.Join(", ", copy.Select(p => p.Key + "=" + p.Value)) + "}");
        }

        public static void Reset()
        {
            Events.Clear();
        }
    }
}
