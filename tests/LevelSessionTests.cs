/*
 * Drives the level session from start to finish. Each test lays out the menus and a level scene
 * through Layout, opens the level via ROOT and steps frames with EngineHost. It then checks the
 * menus, HUD bars, stars stored in ACCOUNT, analytics events, played clips and opened scenes. Open
 * stops at the task menu, Play also accepts the task so the game has started, and Send pushes a
 * message through ROOT's message manager. Timing checks poll with Layout.Until against a limit in
 * game seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The level session (Game): awake under ROOT, the task menu, StartGame, the HUD, stars, pause, win, close.
public class LevelSessionTests : GameTest
{
    // The servers answer "not found" at once (the content-server stand-in over an empty folder).
    public LevelSessionTests() { TestEnv.Serve(); }

    // Lays out the menus and the scene of level id (a plain Game unless T says otherwise), opens it
    // through ROOT and waits for its task menu.
    static T Open<T>(string id, Action<T> setup = null) where T : Game
    {
        // The task menu is loaded by name, so the menu prefabs must be registered before the level
        // opens.
        Layout.Menus();
        // The scene is registered as "scene-" plus the id, which is the name ROOT.OpenGame opens
        // in these tests; id "2" gives "scene-2".
        Layout.Level<T>("scene-" + id, setup);
        ROOT.initROOT();
        ROOT.OpenGame(id);
        // Waits up to 3 game seconds for the task menu. The cast throws if the running game is not
        // a T.
        Assert.True(Layout.Until(() => Menu.HasOpenMenu(), 3));
        return (T)Game.GetCurrGame();
    }

    static Game Play(string id, Action<Game> setup = null)
    {
        Game game = Open(id, setup);
        // Accepting the task is what starts the level; until then IsStarted stays false.
        Task().OnAccept();
        Assert.True(game.IsStarted());
        return game;
    }

    /// <summary>
    /// Looks up the open task menu by its prefab name.
    /// </summary>
    static MenuGameTask Task() { return Menu.GetMenu("MENU-TASK", null).GetComponent<MenuGameTask>(); }

    static void Send(string message) { ROOT.Root.MessageManager(message); }

    /// <summary>
    /// Analytics events pile up through a test, so this count covers every event with that key so
    /// far.
    /// </summary>
    static int Events(string name) { return Stubs.Analytics.AnalyticsService.Events.Count(e => e.Key == name); }

    static byte[] Wav(float seconds)
    {
        // The clip is one byte per sample at 8000 samples a second, so 2 seconds gives n = 16000
        // data bytes.
        int n = (int)(8000 * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // Standard WAV header: the RIFF size is 36 + n (16036 for 2 s), followed by a 16-byte fmt
        // chunk for PCM format 1 with one channel.
        w.Write("RIFF"u8); w.Write(36 + n); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
        // 8000 Hz sample rate, 8000 bytes a second, block align 1, 8 bits per sample, then the
        // data chunk of n zero bytes.
        w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8); w.Write("data"u8); w.Write(n); w.Write(new byte[n]);
        return ms.ToArray();
    }

    [Fact]
    public void NewLevelAwakesUnderRootAndReplacesThePrevious()
    {
        Game first = Open<Game>("1");
        Layout.Level<Game>("scene-6");
        ROOT.OpenGame("6");
        // Opening level 6 over level 1 must swap the current game within 2 game seconds.
        Assert.True(Layout.Until(() => Game.GetCurrGame() != first, 2));
        // The old level object is removed only after another frame, so one Step is needed before
        // it compares equal to null.
        EngineHost.Step();
        Assert.True(first == null);
        // A newly loaded level is moved under ROOT rather than staying at the scene root.
        Assert.Same(ROOT.Root.transform, Game.GetCurrGame().transform.parent);
        Assert.Equal("6", Game.GetCurrLevel().id);
    }

    [Fact]
    public void TaskAfterFadeInThenAcceptStartsWithHelpersHudAnalyticsAndTouch()
    {
        GameObject helper = null;
        Layout.Menus();
        Layout.Level<Game>("scene-1", g => {
            helper = new GameObject("hint") { tag = "HELPER" };
            helper.transform.SetParent(g.transform);
        });
        ROOT.initROOT();
        ROOT.OpenGame("1");
        // After 0.3 s the screen is still fading in, so the task menu must not be open yet. It has
        // to appear within the next second.
        EngineHost.Run(0.3f);
        Game game = Game.GetCurrGame();
        Assert.False(Menu.HasOpenMenu());
        Assert.True(Layout.Until(() => Menu.HasOpenMenu(), 1));
        // Objects tagged HELPER and the HUD stay hidden until the task is accepted.
        Assert.False(helper.activeSelf);
        Assert.False(game.interfaceGame.gameObject.activeSelf);
        Assert.False(game.IsStarted());

        Task().OnAccept();
        Assert.True(game.IsStarted());
        Assert.True(helper.activeSelf);
        Assert.True(game.interfaceGame.gameObject.activeSelf);
        Assert.Equal(1, Events("level-start"));
        // Starting the level creates the touch controller object, found here by its name as
        // spelled.
        Assert.NotNull(GameObject.Find("TOUCH_OBJECT_CONROLLER"));
    }

    [Fact]
    public void DeclineGoesToMain()
    {
        Game game = Open<Game>("1");
        Task().OnDecline();
        // Declining sends ROOT to "main". One more frame then lets the level object be destroyed.
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("main"), 2));
        EngineHost.Step();
        Assert.True(game == null);
    }

    [Fact]
    public void SceneWithoutIntroTextStartsAtOnce()
    {
        Layout.Menus();
        // "sandbox" has no level record and is opened with OpenScene. It starts without a task
        // menu, and its win still has to work without a record.
        Layout.Level<Game>("sandbox", g => g.messageToWin = "WIN");
        ROOT.initROOT();
        ROOT.OpenScene("sandbox");
        Assert.True(Layout.Until(() => Game.GetCurrGame() != null && Game.GetCurrGame().IsStarted(), 2));
        Assert.False(Menu.HasOpenMenu());
        // No level record: the win still finishes and opens the win menu.
        Send("WIN");
        Assert.True(Game.GetCurrGame().Finished());
        Assert.True(Layout.Until(() => Menu.HasOpenMenu(), 2));
        // With no level record, a null dereference would show up in the log rather than fail the
        // test.
        Assert.DoesNotContain(EngineHost.Log, l => l.Contains("NullReference"));
    }

    [Fact]
    public void StartPromptPlaysTheDownloadedClipWithMusicLowered()
    {
        // The WAV bytes are saved under the file name that the start prompt for key "start" is
        // looked up by. The game picks the file up from the data path instead of downloading it.
        File.WriteAllBytes(Path.Combine(TestEnv.DataPath, "ep11-dictor-kit-n-kate-en.ogg"), Wav(2f));
        Play("1", g => g.soundOnStartKey = "start");
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("ep11-dictor-kit-n-kate-en"), 3));
        EngineHost.Step();
        // Music drops to 0.3 while the 2-second prompt plays and returns to 1 after it ends.
        Assert.Equal(0.3f, SoundManager.MANAGER.GetVolume());
        Assert.True(Layout.Until(() => SoundManager.MANAGER.GetVolume() == 1f, 3));
    }

    [Fact]
    public void HudShowsTimeOrMistakesBarWithStarMarks()
    {
        // In these tests level 2 runs on a time bar and level 1 on a mistakes bar. Only one of the
        // two bars is shown.
        Game game = Play("2");
        ProgressBar time = game.interfaceGame.progress;
        Assert.True(time.gameObject.activeSelf);
        Assert.False(game.interfaceGame.progressFails.gameObject.activeSelf);
        // Marks at 0, 1/3 and 2/3 of a 60-second bar, which are the 20 s and 40 s star boundaries.
        Assert.Equal(new[] { 0f, 20f / 60f, 40f / 60f }, time.marks.Select(m => m.localPosition.x));
        EngineHost.Run(10f, 0.1f);
        // The bar counts down: after 10 s in 0.1-s frames it shows about 60 - 10 = 50.
        Assert.InRange(time.value, 49.5f, 50.5f);

        game = Play("1");
        ProgressBar fails = game.interfaceGame.progressFails;
        Assert.True(fails.gameObject.activeSelf);
        Assert.False(game.interfaceGame.progress.gameObject.activeSelf);
        // The mistakes bar starts at 5, with marks at 2 and 4.
        Assert.Equal(new[] { 0f, 2f / 5f, 4f / 5f }, fails.marks.Select(m => m.localPosition.x));
    }

    [Theory]
    [InlineData(10f, 3)]
    [InlineData(30f, 2)]
    [InlineData(50f, 1)]
    [InlineData(70f, 1)]
    public void StarsComeFromTheTimeBands(float seconds, int stars)
    {
        // Time left decides the stars. After 10 s, 50 s remain, above 40, giving 3 stars. After 30
        // s, 30 remain, giving 2. After 50 s or 70 s, 1 star.
        Play("2", g => g.messageToWin = "WIN");
        EngineHost.Run(seconds, 0.1f);
        Send("WIN");
        Assert.Equal(stars, ACCOUNT.GetStars("2"));
    }

    [Theory]
    [InlineData(1, 3)]
    [InlineData(2, 2)]
    [InlineData(4, 1)]
    [InlineData(6, 1)]
    public void StarsComeFromTheMistakeBands(int mistakes, int stars)
    {
        // The item's only place sits far from the press point. Each press and release there drops
        // the item away from its place, and the test expects each drop to count as one mistake.
        GamePlaceTo game = Open<GamePlaceTo>("1", g => {
            var item = new GameObject("item");
            item.transform.SetParent(g.transform);
            item.transform.position = new Vector3(0, 0, 5);
            item.AddComponent<BoxCollider>();
            var place = new GameObject("place");
            place.transform.position = new Vector3(1000, 1000, 0);
            g.items = new List<GamePlaceTo_Item> { new GamePlaceTo_Item { item = item, places = new List<GameObject> { place } } };
            g.messageToWin = "WIN";
        });
        Task().OnAccept();
        var centre = new Vector2(512, 384);
        // Each press is held for 0.1 s, and 0.5 s is left after release before the next press.
        for (int i = 0; i < mistakes; i++) {
            EngineHost.SetMouse(centre, true);
            EngineHost.Run(0.1f);
            EngineHost.SetMouse(centre, false);
            EngineHost.Run(0.5f);
        }
        // Each mistake lowers the bar by one: 1 leaves 4, at or above the 4 mark, giving 3 stars;
        // 2 leaves 3, giving 2; 4 or 6 leave 1 or -1, giving 1.
        Assert.Equal(5 - mistakes, game.interfaceGame.progressFails.value);
        Send("WIN");
        Assert.Equal(stars, ACCOUNT.GetStars("1"));
    }

    [Fact]
    public void PauseStopsTheClock()
    {
        Game game = Play("2", g => g.messageToWin = "WIN");
        EngineHost.Run(5f, 0.1f);
        // Setting pauseCount directly pauses all games; the shown time must not move over the next
        // 30 s.
        Game.pauseCount = 1;
        EngineHost.Run(0.1f);
        float shown = game.interfaceGame.progress.value;
        EngineHost.Run(30f, 0.1f);
        Assert.Equal(shown, game.interfaceGame.progress.value);
        Game.pauseCount = 0;
        EngineHost.Run(0.1f);
        Send("WIN");
        // Only about 5 counted seconds pass, so 55 remain and the win gives 3 stars.
        Assert.Equal(3, ACCOUNT.GetStars("2"));
    }

    [Fact]
    public void WinMessageWinsOnceAndOpensTheWinMenuASecondLater()
    {
        GameObject hide = null, hideAnimated = null, unhide = null;
        Game game = Play("1", g => {
            g.messageToWin = "WIN";
            hide = new GameObject("hide");
            hideAnimated = new GameObject("hideAnimated");
            hideAnimated.AddComponent<Animator>();
            unhide = new GameObject("unhide");
            unhide.SetActive(false);
            g.hideOnComplete = new List<GameObject> { hide, hideAnimated };
            g.unhideOnComplete = new List<GameObject> { unhide };
        });
        Send("WIN");
        Assert.True(game.Finished());
        Assert.Equal(3, ACCOUNT.GetStars("1"));
        ACCOUNT.Reset();
        // The stars survive ACCOUNT.Reset.
        Assert.Equal(3, ACCOUNT.GetStars("1"));
        Assert.Equal(1, Events("level-complete"));
        Assert.False(hide.activeSelf);
        // Objects with an Animator get a "hide" trigger; objects without one are deactivated.
        Assert.Contains("hide", hideAnimated.GetComponent<Animator>().Triggers);
        Assert.True(unhide.activeSelf);
        Assert.Contains("win-en", EngineHost.PlayedClips);

        // The win menu is not open after 0.9 s but opens by 1.2 s, i.e. about one second after the
        // win.
        EngineHost.Run(0.9f);
        Assert.False(Menu.HasOpenMenu());
        Assert.True(Layout.Until(() => Menu.HasOpenMenu(), 0.3f));
        var win = Menu.GetMenu("MENU-WIN", null).GetComponent<MenuGameWin>();
        Assert.Equal(3, win.stars.Count(s => s.activeSelf));
        Assert.True(Layout.Until(() => game.interfaceGame.buttonNext.activeSelf && game.interfaceGame.buttonReplay.activeSelf, 1));

        // A second WIN after finishing is ignored, so level-complete stays at one.
        Send("WIN");
        Assert.Equal(1, Events("level-complete"));
        win.OnNext();
        // Next from the win menu of level 1 opens the scene of level 2.
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("scene-2"), 2));
    }

    [Fact]
    public void WinSoundWaitsForThePlayingPrompt()
    {
        File.WriteAllBytes(Path.Combine(TestEnv.DataPath, "ep11-dictor-kit-n-kate-en.ogg"), Wav(2f));
        Play("1", g => { g.soundOnStartKey = "start"; g.messageToWin = "WIN"; });
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("ep11-dictor-kit-n-kate-en"), 3));
        Send("WIN");
        // The win sound waits while the 2-second prompt is still playing: it must not start in the
        // first second but does start within the next two.
        EngineHost.Run(1f);
        Assert.DoesNotContain("win-en", EngineHost.PlayedClips);
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("win-en"), 2));
    }

    [Fact]
    public void QueuedClipsPlayInOrder()
    {
        Game game = Play("1");
        game.PlayAudio(EngineHost.MakeAudioClip("a", 1f));
        // Passing true queues a clip behind the current one, so "b" waits for the 1-second "a" and
        // "c" waits for "b".
        game.PlayAudio(EngineHost.MakeAudioClip("b", 1f), true);
        game.PlayAudio(EngineHost.MakeAudioClip("c", 1f), true);
        EngineHost.Run(0.5f);
        Assert.DoesNotContain("b", EngineHost.PlayedClips);
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("c"), 3));
        // Only one-letter names are kept, which leaves out other clips such as the win sound.
        Assert.Equal(new[] { "a", "b", "c" }, EngineHost.PlayedClips.Where(c => c.Length == 1));
    }

    [Fact]
    public void CloseFadesToDarkThenKillSendsItsMessageAndDestroysTheLevel()
    {
        Game game = Play("1");
        // Close first fades to dark: after 0.2 s the level still exists and "purchase" is not
        // open. The scene opens within the next second, and one more frame destroys the level.
        game.Close(Game.MESSAGE_BUY_MENU);
        EngineHost.Run(0.2f);
        Assert.True(game != null);
        Assert.DoesNotContain("purchase", EngineHost.OpenedScenes);
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("purchase"), 1));
        EngineHost.Step();
        Assert.True(game == null);
    }

    [Fact]
    public void MenuMessageStartStartsTheLevel()
    {
        Game game = Open<Game>("1");
        // This message starts the level the same way accepting the task does, including the
        // level-start event.
        Send("MENU_MESSAGE_START");
        Assert.True(game.IsStarted());
        Assert.Equal(1, Events("level-start"));
    }

    [Theory]
    [InlineData("MENU_MESSAGE_NEXT", "scene-3")]
    [InlineData("MENU_MESSAGE_REPLAY", "scene-2")]
    [InlineData("MENU_MESSAGE_MAIN", "index")]
    public void MenuMessagesCloseTheLevelAndOpenTheirScene(string message, string scene)
    {
        // Registering scene-3 gives NEXT a scene to open after level 2. Play then registers the
        // menus and scene-2.
        Layout.Level<Game>("scene-3");
        Play("2");
        Send(message);
        // scene-2 is already the first opened scene, so a count above one means the message opened
        // another scene.
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Count > 1, 2));
        Assert.Equal(scene, EngineHost.OpenedScenes.Last());
        // Only NEXT plays a movie, and only MAIN records level-abort.
        Assert.Equal(message == "MENU_MESSAGE_NEXT" ? 1 : 0, EngineHost.PlayedMovies.Count);
        Assert.Equal(message == "MENU_MESSAGE_MAIN" ? 1 : 0, Events("level-abort"));
    }

    [Fact]
    public void EscapeGoesToMainOnlyWithNoMenuOpen()
    {
        Play("1");
        // While the exit menu is open, Escape must not leave the level; once it closes, Escape
        // opens "main".
        GameObject exit = Menu.OpenMenu("MENU-EXIT");
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Run(1f);
        Assert.DoesNotContain("main", EngineHost.OpenedScenes);
        exit.GetComponent<Menu>().OnClose();
        EngineHost.PressKey(KeyCode.Escape);
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("main"), 1));
    }
}
