/// <summary>
/// One level. Its texts and media addresses are not stored here: they are the localization
/// strings named after its scene ("scene-2-intro", "scene-2-video", ...), looked up on each read,
/// so they follow the account language and the strings loaded from the server. A missing string
/// gives null. The copper (Cooper) thresholds are the weakest: a level counts time when
/// timeCooper is above 0, else mistakes when failsCooper is above 0.
/// </summary>
public class RecordLevel
{
    public string id;
    /// <summary>
    /// The scene of the level, also the prefix of its localization keys.
    /// </summary>
    public string visual;

    public float timeCooper;
    public float timeSilver;
    public float timeGold;

    public int failsCooper;
    public int failsSilver;
    public int failsGold;

    public StringLocalized txt_title { get { return LEVELS.GetString(visual + "-title"); } }
    public StringLocalized txt_intro { get { return LEVELS.GetString(visual + "-intro"); } }
    public StringLocalized txt_finish { get { return LEVELS.GetString(visual + "-finish"); } }
    public StringLocalized txt_fail { get { return LEVELS.GetString(visual + "-fail"); } }

    public string video { get { return LEVELS.GetURL(visual + "-video"); } }
    public string intro_url { get { return LEVELS.GetURL(visual + "-intro-audio"); } }
    public string finish_url { get { return LEVELS.GetURL(visual + "-finish-audio"); } }
    public string fail_url { get { return LEVELS.GetURL(visual + "-fail-audio"); } }

    public override string ToString()
    {
        return "RecordLevel[id=" + id + ", visual=" + visual + "]";
    }
}
