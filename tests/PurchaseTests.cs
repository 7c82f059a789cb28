/*
 * Drives the purchase screen and its parental gate end to end. Open lays out the menus and the
 * purchase level, boots ROOT, posts the buy-menu message and waits until GameIAP is the current,
 * started game. Buy and restore go through the gate: Answer parses the gate's division question
 * and clicks a button whose text matches the quotient or one whose text differs. Dark samples the
 * screen fader so tests can follow the fade between scenes. Each test then checks account state,
 * played clips, opened scenes or unlocked levels.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Stubs.Store;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The purchase screen (GameIAP) and the parental gate (MenuParentGate).
public class PurchaseTests : GameTest
{
    /// <summary>
    /// Product id that the owned-product theory marks as owned in the store, so buy or restore
    /// finds it already paid.
    /// </summary>
    const string Full = "studio.rendanor.snowman.full";

    // The servers answer "not found" at once (the content-server stand-in over an empty folder).
    public PurchaseTests() { TestEnv.Serve(); }

    // Lays out the purchase scene and opens it through ROOT; it starts at once (no level, no task).
    static GameIAP Open()
    {
        Layout.Menus();
        // The callback wires the cost text and three plain button objects into the screen before
        // it starts; the buttons are parented under the screen's object.
        Layout.Level<GameIAP>("purchase", g => {
            g.textCost = Layout.Text(g.transform, "cost");
            g.buttonBuy = new GameObject("buy");
            g.buttonRestore = new GameObject("restore");
            g.buttonAds = new GameObject("ads");
            foreach (GameObject b in new[] { g.buttonBuy, g.buttonRestore, g.buttonAds }) b.transform.SetParent(g.transform);
        });
        ROOT.initROOT();
        // The screen opens through ROOT's message handling, not by loading the scene directly, so
        // the test follows the same route as the menus.
        ROOT.Root.MessageManager(Game.MESSAGE_BUY_MENU);
        // Fails the test unless GameIAP becomes the current game and reports started within the
        // given limit.
        Assert.True(Layout.Until(() => Game.GetCurrGame() is GameIAP && Game.GetCurrGame().IsStarted(), 2));
        return (GameIAP)Game.GetCurrGame();
    }

    static MenuParentGate Gate() { return Menu.GetMenu("MENU-PARENT", null).GetComponent<MenuParentGate>(); }

    // Clicks the button with the right answer to the gate's question, or one with a wrong answer.
    static void Answer(bool right)
    {
        // The question text must be exactly "a : b = ", anchored at both ends, or the next assert
        // fails.
        Match m = Regex.Match(Gate().textQuestion.text, @"^(\d+) : (\d+) = $");
        Assert.True(m.Success);
        int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value);
        // The gate is expected to ask only whole divisions; for "12 : 4 = " the remainder is 0 and
        // the answer string is "3".
        Assert.Equal(0, a % b);
        string answer = (a / b).ToString();
        // The predicate compares "text equals answer" with right: with right true it picks the
        // first button showing "3", with right false the first showing anything else; First throws
        // if no button fits.
        Gate().buttons.First(x => (x.GetComponentInChildren<Text>().text == answer) == right).OnPointerClick(new PointerEventData(null));
    }

    /// <summary>
    /// Alpha of the fader on the DARKNESS object: the tests read 1 as fully dark and 0 as clear.
    /// </summary>
    static float Dark() { return GameObject.Find("DARKNESS").GetComponent<Darkness.Fader>().alpha; }

    [Fact]
    public void PriceShowsOnceTheStoreIsReady()
    {
        ROOT.initROOT();
        // Resets the store after ROOT init so the screen opens with no price known yet.
        StoreService.Reset();
        GameIAP game = Open();
        EngineHost.Run(0.5f);
        // Half a second after opening, with the store not initialised, the cost still shows the
        // placeholder.
        Assert.Equal("...", game.textCost.text);
        // Initialising IAP afterwards must make the screen pick up the price on its own within a
        // second.
        IAP.Init();
        Assert.True(Layout.Until(() => game.textCost.text == "for $2.99", 1));
    }

    [Fact]
    public void BuyAsksTheGateThenTheUnpaidStoreLeavesTheAccountFree()
    {
        GameIAP game = Open();
        game.OnBuy();
        Assert.True(Gate().IsActive());
        Answer(true);
        Assert.Contains("correct-en", EngineHost.PlayedClips);
        // After a correct answer the gate stays up for at least 1.8 s, then closes within the next
        // half second.
        EngineHost.Run(1.8f);
        Assert.True(Gate().IsActive());
        Assert.True(Layout.Until(() => !Gate().IsActive(), 0.5f));
        // The screen then fades to full dark and back while no further scene is opened and the
        // account stays free.
        Assert.True(Layout.Until(() => Dark() == 1f, 1));
        Assert.True(Layout.Until(() => Dark() == 0f, 1));
        Assert.False(ACCOUNT.IsFull());
        Assert.Equal(new[] { "purchase" }, EngineHost.OpenedScenes);
    }

    [Fact]
    public void WrongAnswerPlaysItsSoundAndAsksANewQuestion()
    {
        GameIAP game = Open();
        game.OnBuy();
        string question = Gate().textQuestion.text;
        Answer(false);
        // A wrong answer plays its clip and, within 0.6 s, the gate shows a different question.
        Assert.Contains("wrong-en", EngineHost.PlayedClips);
        EngineHost.Run(0.6f);
        Assert.NotEqual(question, Gate().textQuestion.text);
        EngineHost.Run(3f);
        Assert.True(Gate().IsActive());
        // The gate stays up after 3 more seconds and the screen never darkens, so a wrong answer
        // does not end the gate.
        Assert.Equal(0f, Dark());
        Answer(true);
        Assert.True(Layout.Until(() => !Gate().IsActive(), 3));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OwnedProductMakesTheAccountFullAndOpensTheNextGame(bool restore)
    {
        // Three-star results on levels 1 and 2 make level 3 the next game, which the theory
        // expects to open.
        ACCOUNT.AddResults("1", 3);
        ACCOUNT.AddResults("2", 3);
        GameIAP game = Open();
        // Marked owned after the screen opened, so the buy or restore path, not start-up,
        // discovers the ownership.
        StoreService.SetOwned(Full, true);
        if (restore) game.OnRestore(); else game.OnBuy();
        Answer(true);
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("scene-3"), 5));
        Assert.True(ACCOUNT.IsFull());
    }

    [Fact]
    public void GateDoesNotOpenOverAnotherMenu()
    {
        GameIAP game = Open();
        Menu.OpenMenu("MENU-EXIT");
        game.OnBuy();
        game.OnRestore();
        // With the exit menu already open, neither buy nor restore adds the gate: the exit menu is
        // the only active menu.
        Assert.Equal(new[] { "MENU-EXIT" }, Menu.GetActiveMenues().Select(m => m.name));
    }

    [Fact]
    public void AdsUnlockTheNextTierWithoutTheGateThenPlayAnOwnAdAndOpenTheNextGame()
    {
        // The own ad shows this prefab from resources; the test closes it by hand to finish the
        // ad.
        EngineHost.RegisterResource("BannerMyShow", EngineHost.NewPrefab("BannerMyShow").AddComponent<BannerMyShowController>().gameObject);
        ACCOUNT.AddResults("1", 3);
        ACCOUNT.AddResults("2", 3);
        // Levels 1 and 2 are won and the ad config serves one own ad, so a rewarded video becomes
        // available.
        AdsTests.ServeConfig(AdsTests.Own("own1"));
        GameIAP game = Open();
        Assert.True(Layout.Until(() => BANNER.providerMyAds != null && BANNER.providerMyAds.hasRewardedVideo(), 2));
        // Before watching, 2 levels are unlocked; OnAds raises this to 8 at once, with no gate
        // menu opened.
        Assert.Equal(2, ACCOUNT.GetLevelsUnlocked());
        Assert.True(game.buttonAds.activeSelf);
        game.OnAds();
        Assert.False(Menu.HasOpenMenu());
        Assert.Equal(8, ACCOUNT.GetLevelsUnlocked());
        Assert.Single(EngineHost.PlayedMovies);
        // Volume drops to 0 while the ad movie plays and returns to 1 after the banner closes and
        // the next game opens.
        Assert.Equal(0f, SoundManager.MANAGER.GetVolume());
        EngineHost.Run(1f);
        // A second later nothing new has opened: the next game waits for the ad to close.
        Assert.Equal(new[] { "purchase" }, EngineHost.OpenedScenes);
        GameObject.Find("BannerMyShow(Clone)").GetComponent<BannerMyShowController>().Close();
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("scene-3"), 2));
        Assert.Equal(1f, SoundManager.MANAGER.GetVolume());
        Assert.False(ACCOUNT.IsFull());
    }

    [Fact]
    public void AdsButtonIsHiddenAtTheLastTierAndCloseGoesToMain()
    {
        GameIAP game = Open();
        // A fresh account already reports 8 levels unlocked, so there is no tier left to unlock
        // and the ads button is hidden.
        Assert.Equal(8, ACCOUNT.GetLevelsUnlocked());
        Assert.False(game.buttonAds.activeSelf);
        game.OnClose();
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("main"), 2));
        EngineHost.Step();
        // After one more step the screen's object is destroyed; Unity's overloaded == reports a
        // destroyed object as null.
        Assert.True(game == null);
    }
}
