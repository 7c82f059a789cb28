using System;

/// <summary>
/// The list of the studio's other apps, as the catalogue server sends it (XML). Icon addresses
/// without http:// or https:// are relative to the catalogue folder.
/// </summary>
[Serializable]
public class RecordApps
{
    public RecordAppsData[] apps;

    /// <summary>
    /// The built-in list, used when neither the server nor a saved list answers.
    /// </summary>
    public static RecordAppsData[] appsLocal = new RecordAppsData[]
    {
        new RecordAppsData()
        {
            app_id = "studio.rendanor.puzzles",
            app_name = "Kit and Kate: Puzzles",
            icon_url = "icon-puzzles.png",
            about = "Puzzles with Kit, Kate and the ducklings.",
            appstore = "http://apps.example/appstore/studio.rendanor.puzzles",
            googleplay = "http://apps.example/googleplay/studio.rendanor.puzzles"
        },
        new RecordAppsData()
        {
            app_id = "studio.rendanor.colouring",
            app_name = "Kit and Kate: Colouring",
            icon_url = "icon-colouring.png",
            about = "A colouring book with Kit and Kate.",
            appstore = "http://apps.example/appstore/studio.rendanor.colouring",
            googleplay = "http://apps.example/googleplay/studio.rendanor.colouring"
        },
    };
}
