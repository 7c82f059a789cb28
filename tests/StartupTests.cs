// Start-up (START, ROOT), the start screen (GameStart) and the main screen (GameMain).
using System.Linq;
using Stubs.Analytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
    // The start scene: START with its "star" (the turn-your-device sign) as a child.
    static GameObject StartScene()
    {
        var go = new GameObject("START");
        var star = new GameObject("star");
        star.transform.SetParent(go.transform);
        // Added after the star is parented, so the star already exists when START runs.
        go.AddComponent<START>();
        return star;
    }

    /// <summary>
    /// Counts loads of main, so a second load of the same scene would show.
    /// </summary>
    static int MainLoads() { return EngineHost.OpenedScenes.Count(s => s == "main"); }

    [Fact]
    public void StartOnDesktopSkipsOrientationAndLoadsMainHalfSecondLater()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        var star = StartScene();
        EngineHost.Step();
        // Off mobile, START removes the star on the first frame even in portrait.
        Assert.True(star == null);
        EngineHost.Run(0.4f);
        Assert.Equal(0, MainLoads());
        EngineHost.Run(0.2f);
        // Main loads between 0.4 and 0.6 s after start, and only once in the second after that.
        Assert.Equal(1, MainLoads());
        EngineHost.Run(1f);
        Assert.Equal(1, MainLoads());
    }

    [Fact]
    public void StartOnAndroidWaitsForLandscape()
    {
        EngineHost.Platform = RuntimePlatform.Android;
        Screen.orientation = ScreenOrientation.Portrait;
        var star = StartScene();
        EngineHost.Run(2f);
        // On Android the star stays and main does not load for 2 s while the screen is portrait.
        Assert.False(star == null);
        Assert.Equal(0, MainLoads());
        Screen.orientation = ScreenOrientation.LandscapeRight;
        EngineHost.Step();
        // Turning to landscape removes the star on the next frame; main follows half a second
        // later.
        Assert.True(star == null);
        EngineHost.Run(0.4f);
        Assert.Equal(0, MainLoads());
        EngineHost.Run(0.2f);
        Assert.Equal(1, MainLoads());
    }

    [Fact]
    public void FirstGameCreatesRootOnceAndRootStartsTheServices()
    {
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3");
        OpenMain();
        ROOT root = ROOT.Root;
        // The main screen is placed under ROOT's object.
        Assert.Same(root.transform, main.transform.parent);
        Assert.True(IAP.IsReady());
        Assert.True(UTNotifications.Manager.Instance.Initialized);
        // The media manager lives on the same object as ROOT.
        Assert.Same(root, MovieManager.Instance.GetComponent<ROOT>());
        Assert.True(Layout.Until(() => RecordLocalization.IsReady() && root.GetComponent<BannerMy>() != null));
        ROOT.OpenGame("3");
        Assert.True(Layout.Until(() => Game.GetCurrGame() != main && Game.GetCurrGame() != null));
        // Opening a level reuses the same ROOT rather than making a new one.
        Assert.Same(root, ROOT.Root);
        // The session-start event was sent exactly once across both screens.
        Assert.Single(AnalyticsService.Events, e => e.Key == "session-start");
    }

    [Theory]
    [InlineData(Language.Unknown, SystemLanguage.Russian, Language.Russian)]
    [InlineData(Language.English, SystemLanguage.Russian, Language.English)]
    public void RootTakesStoredLanguageElseDeviceLanguage(Language stored, SystemLanguage device, Language expected)
    {
        ACCOUNT.SetLanguage(stored);
        ACCOUNT.Save();
        // Reset clears the in-memory account, so ROOT has to read the saved language back.
        ACCOUNT.Reset();
        TestEnv.Serve();
        EngineHost.SystemLanguage = device;
        ROOT.initROOT();
        // A stored Unknown falls back to the device language; a stored English is kept over a
        // Russian device.
        Assert.Equal(expected, ACCOUNT.language);
    }

    [Fact]
    public void StartScreenTapOpensMainAfterFade()
    {
        TestEnv.Serve();
        EngineHost.RegisterScene("start", () => {
            var cam = Layout.Camera();
            // Orthographic size 384 makes the view 768 units tall, centred on the origin.
            cam.orthographicSize = 384;
            cam.transform.position = new Vector3(0, 0, -10);
            var go = new GameObject("start");
            var game = go.AddComponent<GameStart>();
            // The collider is 2000 units square, so the screen-centre tap lands on it.
            go.AddComponent<BoxCollider>().size = new Vector3(2000, 2000, 1);
            go.AddComponent<TouchObject>().OnTapEvent = new UnityEvent();
            go.GetComponent<TouchObject>().OnTapEvent.AddListener(game.OnTap);
        });
        SceneManager.LoadScene("start");
        Assert.True(Layout.Until(() => Game.GetCurrGame() != null && Game.GetCurrGame().IsStarted()));
        var centre = new Vector2(512, 384);
        // Press and release 0.07 s apart form a tap on the start screen.
        EngineHost.SetMouse(centre, true);
        EngineHost.Run(0.07f);
        EngineHost.SetMouse(centre, false);
        EngineHost.Run(0.07f);
        Assert.Equal(0, MainLoads());
        EngineHost.Run(0.5f);
        // Main does not load right after the tap but does within the next half second, after the
        // fade.
        Assert.Equal(1, MainLoads());
    }

    // ---- the main screen

    GameMain main;

    void OpenMain()
    {
        TestEnv.Serve();
        // Each load of main builds a new GameMain and stores it in the field, so tests see the
        // newest instance.
        EngineHost.RegisterScene("main", () => {
            Layout.Camera();
            var go = new GameObject("main");
            main = go.AddComponent<GameMain>();
            main.interfaceGame = Layout.Interface(go.transform);
            main.progressMovie = Layout.Bar(go.transform, "progressMovie");
            main.textVersion = Layout.Text(go.transform, "version");
            main.textLanguage = Layout.Text(go.transform, "language");
            var menu = new GameObject("MENU-LANGUAGE");
            menu.transform.SetParent(go.transform);
            main.menuLanguage = menu.AddComponent<Menu>();
        });
        SceneManager.LoadScene("main");
        // Fails the test unless main is built and started.
        Assert.True(Layout.Until(() => main != null && main.IsStarted()));
    }

    [Theory]
    [InlineData(false, "language: english", "free version")]
    [InlineData(true, "язык: русский", "полная версия")]
    public void MainScreenTextsInAccountLanguage(bool russianFull, string language, string version)
    {
        ACCOUNT.SetLanguage(russianFull ? Language.Russian : Language.English);
        if (russianFull) ACCOUNT.SetFull();
        ACCOUNT.Save();
        OpenMain();
        Assert.Equal(language, main.textLanguage.text);
        Assert.Equal(version, main.textVersion.text);
    }

    [Fact]
    public void MainScreenMovieBarMovesWhileMediaLoadsAndHidesWhenDone()
    {
        OpenMain();
        ProgressBar bar = main.progressMovie;
        Assert.True(bar.gameObject.activeSelf);
        // The bar moves above 0 while media loads, then hides within 60 s once loading is done.
        Assert.True(Layout.Until(() => bar.value > 0f && bar.gameObject.activeSelf));
        Assert.True(Layout.Until(() => !bar.gameObject.activeSelf, 60f));
        Assert.True(MovieManager.IsReady());
        // Back on the main screen with the media complete: no bar.
        GameMain first = main;
        ROOT.OpenMain();
        // Waits for the second GameMain instance to start before reading its bar.
        Assert.True(Layout.Until(() => main != first && main.IsStarted()));
        Assert.False(main.progressMovie.gameObject.activeSelf);
    }

    [Fact]
    public void MainScreenLanguageMenuAndBackOpensExitOnlyWithNoMenuOpen()
    {
        Layout.Menus();
        OpenMain();
        Assert.False(main.menuLanguage.IsActive());
        main.OnLanguage();
        Assert.True(main.menuLanguage.IsActive());
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        // Escape with the language menu open does not open the exit menu.
        Assert.DoesNotContain(Menu.GetActiveMenues(), m => m.name == "MENU-EXIT");
        main.menuLanguage.SwitchOff();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        // With no menu open, Escape opens the exit menu.
        Assert.Contains(Menu.GetActiveMenues(), m => m.name == "MENU-EXIT");
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void MainScreenVersionOpensPurchaseOnlyOnFreeAccount(bool full, bool opens)
    {
        if (full) ACCOUNT.SetFull();
        OpenMain();
        main.OnVersion();
        EngineHost.Run(1f);
        // On a free account the version button opens purchase; a full account opens nothing.
        Assert.Equal(opens, EngineHost.OpenedScenes.Contains("purchase"));
    }

    [Theory]
    [InlineData(0, false, null)]       // no level reached yet: the games list
    [InlineData(1, false, "scene-2")]  // the next level
    [InlineData(8, false, null)]       // a free account past the free levels: the games list
    [InlineData(8, true, "scene-9")]
    public void MainScreenGamesOpensNextLevelOrGamesList(int won, bool full, string scene)
    {
        // Wins three-star results on levels 1 through won; with won 0 the loop adds none.
        for (int i = 1; i <= won; i++) ACCOUNT.AddResults(i.ToString(), 3);
        if (full) ACCOUNT.SetFull();
        OpenMain();
        main.OnGames();
        EngineHost.Run(1f);
        if (scene != null) {
            Assert.Contains(scene, EngineHost.OpenedScenes);
        } else {
            // When no level opens, the games list menu is active and no level scene was opened.
            Assert.True(main.interfaceGame.menuIndex.IsActive());
            Assert.DoesNotContain(EngineHost.OpenedScenes, s => s.StartsWith("scene-"));
        }
    }
}
