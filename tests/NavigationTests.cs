/*
 * Drives ROOT's message routing and the in-level HUD buttons, and checks which scene, address or
 * level each request ends in through the scene and address lists EngineHost records. Opened sends
 * one message, steps one frame and reports any scene opened in that frame. Play builds the menus
 * and a level scene, initialises ROOT, opens the level, waits for a menu and accepts the task, so
 * HUD tests start from a running Game. Every test initialises ROOT, directly or through Play,
 * before sending messages or opening games.
 */
using System.Linq;
using Stubs.Store;
using UnityEngine;
using Xunit;

// The level catalogue and navigation: ROOT.MessageManager and the HUD's buttons (InterfaceGame).
public class NavigationTests : GameTest
{
    // The servers answer "not found" at once (the content-server stand-in over an empty folder).
    public NavigationTests() { TestEnv.Serve(); }

    // The scene that message opens (null when none).
    static string Opened(string message)
    {
        // Counting the scenes first means only a scene opened by this message counts; a message
        // that opens none, or opens one after the single step, yields null.
        int n = EngineHost.OpenedScenes.Count;
        ROOT.Root.MessageManager(message);
        EngineHost.Step();
        return EngineHost.OpenedScenes.Count > n ? EngineHost.OpenedScenes.Last() : null;
    }

    // Opens level id (a plain Game) through ROOT and accepts its task.
    static Game Play(string id)
    {
        Layout.Menus();
        Layout.Level<Game>("scene-" + id);
        ROOT.initROOT();
        ROOT.OpenGame(id);
        // Waits, within the limit given to Layout.Until, for a menu to open, then accepts the task
        // menu so the returned Game is playing.
        Assert.True(Layout.Until(() => Menu.HasOpenMenu(), 3));
        Menu.GetMenu("MENU-TASK", null).GetComponent<MenuGameTask>().OnAccept();
        return Game.GetCurrGame();
    }

    [Fact]
    public void OpenGameOpensAFreeLevelElsePurchaseUntilTheAccountIsFull()
    {
        // Levels 1 and 2 get three results each; level 2 then opens its scene, while level 3 still
        // leads to the purchase scene.
        ACCOUNT.AddResults("1", 3);
        ACCOUNT.AddResults("2", 3);
        ROOT.initROOT();
        Assert.Equal("scene-2", Opened("MESSAGE_OPEN_GAME:2"));
        Assert.Equal("purchase", Opened("MESSAGE_OPEN_GAME:3"));

        // Once the account is owned in full, the same level 3 message opens its scene.
        Layout.OwnFull();
        Assert.Equal("scene-3", Opened("MESSAGE_OPEN_GAME:3"));
    }

    [Fact]
    public void NextAndRestartFollowTheCurrentLevelAndNextAfterTheLastIsEnd()
    {
        ROOT.initROOT();
        ROOT.OpenGame("1");
        // Next moves from level 1 to scene-2, and restart then reopens scene-2, so restart follows
        // the level that next moved to, not the one first opened.
        Assert.Equal("scene-2", Opened(Game.MESSAGE_NEXT_GAME));
        Assert.Equal("scene-2", Opened(Game.MESSAGE_RESTART_GAME));
        // After scene-15 is opened by name, next leads to the end scene.
        ROOT.OpenScene("scene-15");
        Assert.Equal("end", Opened(Game.MESSAGE_NEXT_GAME));
    }

    [Theory]
    [InlineData("MESSAGE_MAIN_MENU", "index")]
    [InlineData("MESSAGE_INDEX_MENU", "index")]
    [InlineData("MESSAGE_BUY_MENU", "purchase")]
    [InlineData("MESSAGE_OTHER_APPS", "other-apps")]
    [InlineData("MESSAGE_LOCKED", "purchase-unlock")]
    public void MenuMessagesOpenTheirScene(string message, string scene)
    {
        ROOT.initROOT();
        Assert.Equal(scene, Opened(message));
    }

    [Fact]
    public void AddressMessageOpensItOnce()
    {
        ROOT.initROOT();
        // An address message opens no scene, so Opened returns null; the address list then holds
        // each address once, in the order sent.
        Assert.Null(Opened("http://kids-apps.example/app"));
        Assert.Null(Opened("https://kids-apps.example/app"));
        Assert.Equal(new[] { "http://kids-apps.example/app", "https://kids-apps.example/app" }, EngineHost.OpenedUrls);
    }

    [Fact]
    public void OtherMessagesReachTheLevelButPlayIsDropped()
    {
        Game game = Play("1");
        game.messageToWin = "PLAY";
        // ROOT drops PLAY even when it is the level's win message, so the level stays unfinished;
        // DONE is passed on and finishes it.
        ROOT.Root.MessageManager("PLAY");
        Assert.False(game.Finished());
        game.messageToWin = "DONE";
        ROOT.Root.MessageManager("DONE");
        Assert.True(game.Finished());
    }

    [Fact]
    public void HudCloseGoesToMain()
    {
        Game game = Play("1");
        game.interfaceGame.OnButtonClose();
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("main"), 2));
        EngineHost.Step();
        // Unity's equality reports a destroyed object as null, so this checks that the level was
        // destroyed after the step.
        Assert.True(game == null);
    }

    [Fact]
    public void HudMenuShowsTheGamesList()
    {
        Game game = Play("1");
        Assert.False(game.interfaceGame.menuIndex.IsActive());
        game.interfaceGame.OnButtonMenu();
        Assert.True(game.interfaceGame.menuIndex.IsActive());
    }

    [Theory]
    [InlineData("2", "scene-video")]
    [InlineData("1", "scene-2")]
    public void HudNextGoesToTheVideoOfTheLevelElseTheNextLevel(string id, string scene)
    {
        // Play already opened the level's own scene, so a count above one means the button opened
        // another: level 2 leads to its video scene, level 1 to scene-2.
        Play(id).interfaceGame.OnButtonNext();
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Count > 1, 2));
        Assert.Equal(scene, EngineHost.OpenedScenes.Last());
    }

    [Fact]
    public void HudReplayOpensTheSameLevelAgain()
    {
        Game game = Play("1");
        game.interfaceGame.OnButtonReplay();
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Count > 1, 2));
        // The list holds the level scene twice; after a step the first Game is destroyed and a new
        // one is current.
        Assert.Equal(new[] { "scene-1", "scene-1" }, EngineHost.OpenedScenes);
        EngineHost.Step();
        Assert.True(game == null);
        Assert.NotNull(Game.GetCurrGame());
    }

    [Fact]
    public void HudOpenGameHidesTheListClosesTheLevelAndOpensTheChosenOne()
    {
        Game game = Play("1");
        InterfaceGame hud = game.interfaceGame;
        hud.OnButtonMenu();
        hud.OpenGame("6");
        // The games list is hidden at once, before the chosen level's scene opens and the old
        // level is destroyed.
        Assert.False(hud.menuIndex.IsActive());
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("scene-6"), 2));
        EngineHost.Step();
        Assert.True(game == null);
    }
}
