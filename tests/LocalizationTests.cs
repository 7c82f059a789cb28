// Localization: built-in strings and lookups, the server's file, and texts, objects and clips that follow
// ACCOUNT.language.
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : GameTest
{
    const string Url = "http://data.kids-apps.example/data-apps/studio.rendanor.snowman.localization.xml";
    /// <summary>
    /// File name under which the downloaded strings are saved in the data path and read back on
    /// later starts.
    /// </summary>
    const string FileName = "studio.rendanor.snowman.localization.xml";

    static byte[] Xml(string key, string en, string ru)
    {
        // Builds a one-entry XML file with key, en and ru elements, as the localization loader
        // reads them.
        return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfStringLocalized><StringLocalized><key>" + key +
            "</key><en>" + en + "</en><ru>" + ru + "</ru></StringLocalized></ArrayOfStringLocalized>");
    }

    static void StartGame()
    {
        ROOT.initROOT();
        // initROOT begins loading the strings, and lookups are made only once loading reports
        // ready.
        Assert.True(Layout.Until(RecordLocalization.IsReady));
    }

    static StringLocalized Get(string key) { return RecordLocalization.getStringLoc(key); }

    [Fact]
    public void BuiltInStringsByKeyOrEnglishTextWithTheAskedLetterCase()
    {
        TestEnv.Serve();
        ACCOUNT.SetLanguage(Language.Russian);
        // The language is saved before start so that the account loaded by ROOT already uses it.
        ACCOUNT.Save();
        StartGame();
        Assert.Equal("старт", Get("txt_start").getString());
        // "good!" is found by its English text, not by a key.
        Assert.Equal("хорошо!", Get("good!").getString());
        // The case of the asked key sets the case of the result: all capitals give "СТАРТ", a
        // capital first letter gives "Старт".
        Assert.Equal("СТАРТ", Get("TXT_START").getString());
        Assert.Equal("Старт", Get("Txt_Start").getString());
        Assert.Equal("ещё раз", Get("try again").getString());
        Assert.Equal("TXT_START", Get("TXT_START").key);
        // An unknown key comes back as its own text.
        Assert.Equal("no_such_key", Get("no_such_key").getString());
        ACCOUNT.SetLanguage(Language.English);
        Assert.Equal("START", Get("TXT_START").getString());
        Assert.Equal("try again", Get("try again").getString());
    }

    [Fact]
    public void ServerFileIsSavedAndReplacesBuiltInStringsAlsoOnNextStart()
    {
        string www = TestEnv.Serve();
        TestEnv.Put(www, Url, Xml("txt_start", "go", "вперёд"));
        StartGame();
        // A string from the server file replaces the built-in one, both in English and in Russian.
        Assert.Equal("go", Get("txt_start").en);
        Assert.Equal("вперёд", Get("txt_start").ru);
        // Keys missing from the file keep their built-in strings.
        Assert.Equal("next", Get("txt_next").en);
        Assert.True(File.Exists(Path.Combine(TestEnv.DataPath, FileName)));

        // The next start, with the server answering 404: the saved strings still win.
        string saved = TestEnv.DataPath;
        TestEnv.Reset();
        // Reset clears the environment; restoring the old data path keeps the saved file for the
        // second start.
        EngineHost.PersistentDataPath = saved;
        TestEnv.Serve();
        StartGame();
        Assert.Equal("go", Get("txt_start").en);
    }

    [Fact]
    public void NotFoundAnswerKeepsBuiltInStringsAndSavesNothing()
    {
        string www = TestEnv.Serve();
        // An HTML page where XML is expected is not taken as strings, and no file is saved.
        TestEnv.Put(www, Url, Encoding.UTF8.GetBytes("<html><body>404 Not Found</body></html>"));
        StartGame();
        Assert.Equal("start", Get("txt_start").en);
        Assert.False(File.Exists(Path.Combine(TestEnv.DataPath, FileName)));
    }

    [Fact]
    public void TextsObjectsAndClipsFollowAccountLanguage()
    {
        TestEnv.Serve();
        ACCOUNT.SetLanguage(Language.English);
        ACCOUNT.Save();
        Text text = null;
        ObjectLocolized sign = null;
        EngineHost.RegisterScene("start", () => {
            Layout.Camera();
            var go = new GameObject("start");
            go.AddComponent<GameStart>().soundOnStart = Layout.Clip("hello");
            text = Layout.Text(go.transform, "caption");
            text.text = "txt_next";
            text.gameObject.AddComponent<TextLocalized>();
            var s = new GameObject("sign");
            s.transform.SetParent(go.transform);
            sign = s.AddComponent<ObjectLocolized>();
            sign.objectEn = new GameObject("en");
            sign.objectEn.transform.SetParent(s.transform);
            sign.objectRu = new GameObject("ru");
            sign.objectRu.transform.SetParent(s.transform);
        });
        // The scene is loaded directly, not through ROOT.OpenGame, so no level record or task menu
        // is involved.
        SceneManager.LoadScene("start");
        Assert.True(Layout.Until(() => Game.GetCurrGame() != null && Game.GetCurrGame().IsStarted()));
        Assert.Equal("next", text.text);
        Assert.True(sign.objectEn.activeSelf && !sign.objectRu.activeSelf);
        Assert.Equal(new[] { "hello-en" }, EngineHost.PlayedClips);

        ACCOUNT.SetLanguage(Language.Russian);
        // One Step lets TextLocalized apply the new language.
        EngineHost.Step();
        Assert.Equal("дальше", text.text);
        // Putting a different key into the text is translated on the next frame as well.
        text.text = "txt_replay";
        EngineHost.Step();
        Assert.Equal("ещё раз", text.text);
        sign.gameObject.SetActive(false);
        // ObjectLocolized applies the language only when it is enabled again, hence the off and
        // on.
        sign.gameObject.SetActive(true);
        Assert.True(sign.objectRu.activeSelf && !sign.objectEn.activeSelf);
        // The start message sent down replays the start sound, now in Russian.
        ROOT.Root.SendMessageDown("MENU_MESSAGE_START");
        Assert.Equal("hello-ru", EngineHost.PlayedClips[EngineHost.PlayedClips.Count - 1]);
    }
}
