using System.Collections.Generic;
using Stubs.Analytics;

/// <summary>
/// The game's analytics events, handed on to the analytics service. Level events carry the level
/// id; a null level (a screen that is no level) sends nothing.
/// </summary>
public static class FLURRY
{
    public static void open()
    {
        AnalyticsService.Start();
    }

    public static void sendEvent(string name, string value)
    {
        AnalyticsService.LogEvent(name, new Dictionary<string, string>() { { "value", value } });
    }

    public static void levelStart(RecordLevel level)
    {
        if (level != null)
        {
            AnalyticsService.LogEvent("level-start", new Dictionary<string, string>() { { "level", level.id } });
        }
    }

    public static void levelComplete(string levelId, int stars)
    {
        AnalyticsService.LogEvent("level-complete", new Dictionary<string, string>() { { "level", levelId }, { "stars", stars.ToString() } });
    }

    public static void levelAbort(RecordLevel level)
    {
        if (level != null)
        {
            AnalyticsService.LogEvent("level-abort", new Dictionary<string, string>() { { "level", level.id } });
        }
    }
}
