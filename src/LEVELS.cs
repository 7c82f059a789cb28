/// <summary>
/// The level catalogue, in play order. The index of a level is its place in this list.
/// </summary>
public static class LEVELS
{
    static RecordLevel[] levels = new RecordLevel[]
    {
        // build and decorate a snowman (assemble)
        new RecordLevel() { id = "1", visual = "scene-1", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // find the things in the box (hidden objects)
        new RecordLevel() { id = "2", visual = "scene-2", timeCooper = 60, timeSilver = 40, timeGold = 20 },
        // build a balloon (place to)
        new RecordLevel() { id = "3", visual = "scene-3", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // turn the compass to the North Pole (compass)
        new RecordLevel() { id = "4", visual = "scene-4", timeCooper = 30, timeSilver = 20, timeGold = 10 },
        // keep the compass from the mice (roll down)
        new RecordLevel() { id = "5", visual = "scene-5", timeCooper = 90, timeSilver = 60, timeGold = 40 },
        // seat the friends in the balloon (place to)
        new RecordLevel() { id = "6", visual = "scene-6", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // the pictures of Kate's story (Kate tales)
        new RecordLevel() { id = "7", visual = "scene-7", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // the balloon past the trouble (roll down)
        new RecordLevel() { id = "8", visual = "scene-8", timeCooper = 90, timeSilver = 60, timeGold = 40 },
        // dress the kittens' dad (assemble)
        new RecordLevel() { id = "9", visual = "scene-9", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // the compass rolls down (roll down)
        new RecordLevel() { id = "10", visual = "scene-10", timeCooper = 90, timeSilver = 60, timeGold = 40 },
        // the duck dives for the compass (dive)
        new RecordLevel() { id = "11", visual = "scene-11", timeCooper = 120, timeSilver = 90, timeGold = 60 },
        // fly the balloon to the North Pole (free fly)
        new RecordLevel() { id = "12", visual = "scene-12", timeCooper = 120, timeSilver = 90, timeGold = 60 },
        // choose the things for the North Pole (food / no food)
        new RecordLevel() { id = "13", visual = "scene-13", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // catch the snowballs (catch): mistakes are the missed ones
        new RecordLevel() { id = "14", visual = "scene-14", failsCooper = 5, failsSilver = 3, failsGold = 1 },
        // build a snow mouse (assemble)
        new RecordLevel() { id = "15", visual = "scene-15", failsCooper = 5, failsSilver = 3, failsGold = 1 },
    };

    public static RecordLevel[] GetLevels()
    {
        return levels;
    }

    public static int GetLevelsCount()
    {
        return levels.Length;
    }

    /// <summary>
    /// Null when index is out of range.
    /// </summary>
    public static RecordLevel GetLevel(int index)
    {
        if (index < 0 || index >= levels.Length)
        {
            return null;
        }
        return levels[index];
    }

    public static RecordLevel GetLevel(string id)
    {
        return GetLevel(GetIndex(id));
    }

    public static RecordLevel GetLevelByVisual(string visual)
    {
        foreach (RecordLevel level in levels)
        {
            if (level.visual == visual)
            {
                return level;
            }
        }
        return null;
    }

    /// <summary>
    /// Null after the last level and for an unknown id.
    /// </summary>
    public static RecordLevel GetNextLevel(string id)
    {
        int index = GetIndex(id);
        if (index < 0)
        {
            return null;
        }
        return GetLevel(index + 1);
    }

    /// <summary>
    /// A level is free when its index is below the number of unlocked levels.
    /// </summary>
    public static bool IsFreeLevel(string id)
    {
        int index = GetIndex(id);
        return index >= 0 && index < ACCOUNT.GetLevelsUnlocked();
    }

    /// <summary>
    /// The furthest level reached: the one after the furthest level won (a level with stars in the
    /// account), so after the last level it equals the level count and GetLevel gives null. -1
    /// while no level has been won. E.g. with levels 1 and 2 won it gives 2, the third level.
    /// </summary>
    public static int GetLastLevelIndex()
    {
        int last = -1;
        for (int i = 0; i < levels.Length; i++)
        {
            if (ACCOUNT.GetStars(levels[i].id) > 0)
            {
                last = i;
            }
        }
        return last < 0 ? -1 : last + 1;
    }

    /// <summary>
    /// The voice clip address of a page ("start", "main", "purchase", "parent-gate", "end"): the
    /// localized "dictor-url-key", null where there is none.
    /// </summary>
    public static string GetPageDictorURL(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        return GetURL("dictor-url-" + key);
    }

    static int GetIndex(string id)
    {
        for (int i = 0; i < levels.Length; i++)
        {
            if (levels[i].id == id)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The localization string of key, or null when there is none: for an unknown key
    /// RecordLocalization gives the key itself in both languages.
    /// </summary>
    internal static StringLocalized GetString(string key)
    {
        StringLocalized str = RecordLocalization.getStringLoc(key);
        if (str.en == key && str.ru == key)
        {
            return null;
        }
        return str;
    }

    /// <summary>
    /// The address of key in the account language, or null when there is none.
    /// </summary>
    internal static string GetURL(string key)
    {
        StringLocalized str = GetString(key);
        string url = str != null ? str.getString() : null;
        return string.IsNullOrEmpty(url) ? null : url;
    }
}
