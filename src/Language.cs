using UnityEngine;

/// <summary>
/// The account saves it by name, so the names must stay. Unknown is also what an ad that names no
/// language of its own gives (RecordAdsData.GetLanguage): such an ad is for every language.
/// </summary>
public enum Language
{
    Unknown,
    English,
    Russian
}

/// <summary>
/// Kept in this file: a file LANGUAGE.cs would clash with Language.cs where file names ignore case.
/// </summary>
public static class LANGUAGE
{
    /// <summary>
    /// The device language: Russian for a Russian device, English for any other.
    /// </summary>
    public static Language getSystemLanguage()
    {
        if (Application.systemLanguage == SystemLanguage.Russian)
        {
            return Language.Russian;
        }
        return Language.English;
    }
}
