// The tap and drag mini-games (issue 9): each level laid out as its scene, opened through ROOT, played with
// mouse input through the game's own touch system until won.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Records the messages that reach CatchMessage under ROOT, as the level's own listeners would.
public class TapGamesProbe : MonoBehaviour
{
    public List<string> got = new List<string>();
    void CatchMessage(string message) { got.Add(message); }
}

/// <summary>
/// Deriving from GameTest gives each test a fresh environment: its constructor runs TestEnv.Reset,
/// and Dispose stops the content server.
/// </summary>
public class TapGamesTests : GameTest
{
    // ---- helpers: scene objects, opening a level, input

    static GameObject Obj(string name, Transform parent, Vector3 pos, bool collider = false)
    {
        // The position is set after parenting, so it is local to parent.
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = pos;
        // Only objects that must be touched or dragged get a collider; objects that only mark a
        // position go without one.
        if (collider) go.AddComponent<BoxCollider>();
        return go;
    }

    // Opens the level through ROOT on an account whose full version the store confirms, accepts its
    // task and gives the running game.
    static T Open<T>(string id) where T : Game
    {
        // Menus and ROOT are set up before the full version is granted; the wait on ACCOUNT.IsFull
        // must succeed, so the test fails here if ownership never registers.
        Layout.Menus();
        ROOT.initROOT();
        Layout.OwnFull();
        Assert.True(Layout.Until(ACCOUNT.IsFull, 2));
        var game = Layout.Open<T>(id);
        // One more frame lets the level's start-up run before the caller inspects it.
        EngineHost.Step();
        return game;
    }

    /// <summary>
    /// Screen points come from Camera.main, so each layout puts the camera at z -10, in front of
    /// the z 0 plane, before anything is converted.
    /// </summary>
    static Vector2 Scr(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    // Held for two frames: touch objects update before the controller and see its state a frame late.
    static void Press(Vector3 world) { EngineHost.SetMouse(Scr(world), true); EngineHost.Step(); EngineHost.Step(); }

    // Moves the held pointer to world in a few frames.
    static void MoveTo(Vector3 from, Vector3 to, int frames = 5)
    {
        // The loop starts at i = 1, so the first step is already past from: with 5 frames from x 0
        // to x 2 the pointer visits 0.4, 0.8, 1.2, 1.6 and 2.0, one frame each, and ends exactly
        // on to.
        for (int i = 1; i <= frames; i++) {
            EngineHost.SetMouse(Scr(Vector3.Lerp(from, to, (float)i / frames)), true);
            EngineHost.Step();
        }
    }

    static void Release(Vector3 world)
    {
        // The button goes up at the point the pointer already rests on, so no extra motion comes
        // with the release.
        EngineHost.SetMouse(Scr(world), false);
        // A tenth of a second lets the drop or tap be handled before the caller asserts.
        EngineHost.Run(0.1f);
    }

    /// <summary>
    /// A tap is two held frames and a release at the same point, with no movement between.
    /// </summary>
    static void Tap(GameObject go) { Press(go.transform.position); Release(go.transform.position); }

    static void Drag(GameObject go, Vector3 to)
    {
        // The start is read before pressing, because a held item follows the pointer; the release
        // at to is what the game takes as the drop.
        Vector3 from = go.transform.position;
        Press(from);
        MoveTo(from, to);
        Release(to);
    }

    /// <summary>
    /// The win menu shows some time after the game finishes, so callers poll this through
    /// Layout.Until.
    /// </summary>
    static bool WinMenuOpen() { return Menu.GetActiveMenues().OfType<MenuGameWin>().Any(); }

    /// <summary>
    /// The tests below see this bar at 5 before any mistake and at 4 after one.
    /// </summary>
    static float FailsBar(Game game) { return game.interfaceGame.progressFails.value; }

    // ---- GamePlaceTo

    static GamePlaceTo_Item PlaceItem(Transform parent, string name, Vector3 pos, List<GameObject> places)
    {
        // Each item gets its own ok and wrong clips named after it, so the played clips show which
        // item's sound played, for example "b-wrong".
        return new GamePlaceTo_Item {
            item = Obj(name, parent, pos, true), places = places,
            audioOk = EngineHost.MakeAudioClip(name + "-ok", 0.2f), audioWrong = EngineHost.MakeAudioClip(name + "-wrong", 0.2f)
        };
    }

    // Two slots, each with its place (a silhouette at the slot's origin); both items may go to either.
    static void LayoutPlaceTo()
    {
        // The items start at x -3 and the slots at x 2, so drops near x 2 can reach a place and
        // drops in the middle of the screen cannot.
        Layout.Level<GamePlaceTo>("scene-3", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            var slot1 = Obj("slot1", g.transform, new Vector3(2, 1, 0));
            var slot2 = Obj("slot2", g.transform, new Vector3(2, -2, 0));
            var place1 = Obj("place1", slot1.transform, Vector3.zero);
            var place2 = Obj("place2", slot2.transform, Vector3.zero);
            // A drop must land close to a place: (2.3, 0.6) is 0.5 from place1 at (2, 1), which
            // the first test treats as inside this reach.
            g.placePrecision = 1f;
            // Both items list the same two places, so either item may fill either slot.
            g.items = new List<GamePlaceTo_Item> {
                PlaceItem(g.transform, "a", new Vector3(-3, 1, 0), new List<GameObject> { place1, place2 }),
                PlaceItem(g.transform, "b", new Vector3(-3, -2, 0), new List<GameObject> { place1, place2 }),
            };
        });
    }

    [Fact]
    public void PlaceToIsWonWhenEveryItemIsPlaced()
    {
        LayoutPlaceTo();
        var game = Open<GamePlaceTo>("3");
        // Items and places are taken from the running game, since the layout callback's locals are
        // out of reach here.
        GameObject a = game.items[0].item, b = game.items[1].item;
        GameObject place1 = game.items[0].places[0], place2 = game.items[0].places[1];

        // (2.3, 0.6) lies 0.5 from place1 at (2, 1), within precision 1, so a snaps in.
        Drag(a, new Vector3(2.3f, 0.6f, 0));
        // A placed item is moved under the slot and onto its place, and the place's silhouette is
        // hidden.
        Assert.Same(place1.transform.parent, a.transform.parent);
        Assert.Equal(place1.transform.position, a.transform.position);
        Assert.False(place1.activeSelf);
        // The filled place is also taken out of b's list, so b cannot be put on top of a.
        Assert.DoesNotContain(place1, game.items[1].places);

        // A drop far from any place: the wrong sound, a mistake, and the item goes back.
        Vector3 home = b.transform.position;
        // (0, 3) is about 2.8 from place1 and 5.4 from place2, both beyond precision 1.
        Drag(b, new Vector3(0, 3, 0));
        Assert.Equal("b-wrong", EngineHost.PlayedClips.Last());
        Assert.Equal(4f, FailsBar(game));
        // The way back takes time; after 0.5 s b is at its start again.
        EngineHost.Run(0.5f);
        Assert.Equal(home, b.transform.position);

        // (1.8, -2.2) is 0.28 from place2; with both items placed the level is finished and still
        // earns 3 stars after one mistake.
        Drag(b, new Vector3(1.8f, -2.2f, 0));
        Assert.Equal(place2.transform.position, b.transform.position);
        Assert.True(game.Finished());
        Assert.Equal(3, ACCOUNT.GetStars("3"));
        Assert.True(Layout.Until(WinMenuOpen, 3));
    }

    [Fact]
    public void PlaceToHoldsOneItemAndTakesTheNearestFreePlace()
    {
        LayoutPlaceTo();
        var game = Open<GamePlaceTo>("3");
        // With precision 5 both places are within reach of the drops below, so the choice between
        // them falls to distance.
        game.placePrecision = 5f;
        GameObject a = game.items[0].item, b = game.items[1].item;
        GameObject place1 = game.items[0].places[0], place2 = game.items[0].places[1];
        // Reversing a's list puts place2 first, so a landing on place1 shows that the nearer place
        // wins, not the first listed.
        game.items[0].places.Reverse();

        // While a is held, b cannot be taken; a goes to the nearer place, not the first listed.
        Press(a.transform.position);
        // While a is held, b's collider is off, so a second item cannot be grabbed.
        Assert.False(b.GetComponent<Collider>().enabled);
        // (2, 0.2) is 0.8 from place1 at (2, 1) and 2.2 from place2 at (2, -2).
        MoveTo(a.transform.position, new Vector3(2, 0.2f, 0));
        Release(new Vector3(2, 0.2f, 0));
        Assert.True(b.GetComponent<Collider>().enabled);
        Assert.Equal(place1.transform.position, a.transform.position);

        // Dropped on the taken place, b goes to the free one within reach.
        Drag(b, place1.transform.position);
        Assert.Equal(place2.transform.position, b.transform.position);
        Assert.True(game.Finished());
    }

    // ---- GameFoodNofood

    static bool HoldsFood(TouchObject cell)
    {
        // An empty cell counts as holding no food; spawned copies keep the "food" prefix before
        // the "(Clone)" suffix.
        return cell.transform.childCount > 0 && cell.transform.GetChild(0).name.StartsWith("food");
    }

    [Fact]
    public void FoodNofoodIsWonAfterEveryRound()
    {
        Layout.Level<GameFoodNofood>("scene-13", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            // Four food prefabs for two rounds: each round shows the next two food items in order,
            // and junk fills the other cells.
            g.correctItems = Enumerable.Range(0, 4).Select(i => EngineHost.NewPrefab("food" + i)).ToList();
            g.wrongItems = Enumerable.Range(0, 2).Select(i => EngineHost.NewPrefab("junk" + i)).ToList();
            g.cellsContainer = Obj("cells", g.transform, Vector3.zero).AddComponent<Animator>();
            // Four cells at x -3, -1, 1 and 3, each touchable.
            g.cells = Enumerable.Range(0, 4).Select(i => Obj("cell" + i, g.cellsContainer.transform, new Vector3(2 * i - 3, 0, 0), true).AddComponent<TouchObject>()).ToList();
            g.soundsCorrect = new List<AudioClipLocalized> { Layout.Clip("yes") };
            g.soundsWrong = new List<AudioClipLocalized> { Layout.Clip("no") };
            g.progress = Layout.Bar(g.transform, "food-progress");
            g.rounds = 2;
        });
        var game = Open<GameFoodNofood>("13");

        // A wrong item: a mistake, and the cell is emptied without moving the progress; it takes no
        // more taps this round.
        var wrong = game.cells.First(c => !HoldsFood(c));
        Tap(wrong.gameObject);
        // The second tap checks that the emptied cell stays inert: there is no second mistake, and
        // the bar stays at 4.
        Tap(wrong.gameObject);
        Assert.Equal(0, wrong.transform.childCount);
        // Localized clips are recorded with a language suffix, here "-en".
        Assert.Equal("no-en", EngineHost.PlayedClips.Last());
        Assert.Equal(4f, FailsBar(game));
        Assert.Equal(0f, game.progress.value);

        for (int round = 0; round < 2; round++) {
            var food = game.cells.Where(HoldsFood).ToList();
            Assert.Equal(2, food.Count);
            // Round r must show food 2r and 2r+1: food0 and food1 first, then food2 and food3.
            Assert.Equal(new[] { "food" + 2 * round + "(Clone)", "food" + (2 * round + 1) + "(Clone)" },
                food.Select(c => c.transform.GetChild(0).name).OrderBy(n => n));
            Tap(food[0].gameObject);
            // Tapping the same food twice counts once: the progress rises by one, to 2r+1.
            Tap(food[0].gameObject);
            Assert.Equal(2f * round + 1, game.progress.value);
            Tap(food[1].gameObject);
            Assert.Equal(2f * round + 2, game.progress.value);
            // After both foods, the cells container gets the hide trigger, and 1.2 s is left for
            // the next round to be laid out.
            Assert.Contains("hide", game.cellsContainer.Triggers);
            EngineHost.Run(1.2f);
        }
        // After two rounds the progress stands at 4, and the level is won with one mistake.
        Assert.True(game.Finished());
        Assert.Equal(3, ACCOUNT.GetStars("13"));
        Assert.True(Layout.Until(WinMenuOpen, 3));
    }

    // ---- GameHiddenObjects

    static void LayoutHidden()
    {
        // Two cells but three items: the tests expect two items shown and placed on the cells, and
        // the third hidden.
        Layout.Level<GameHiddenObjects>("scene-2", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            g.cellPlacesList = new List<Transform> { Obj("cellA", g.transform, new Vector3(3, 3, 0)).transform, Obj("cellB", g.transform, new Vector3(3, -3, 0)).transform };
            g.itemsList = Enumerable.Range(0, 3).Select(i => new GameHiddenObjects_Item {
                target = Obj("target" + i, g.transform, new Vector3(4, 0, 0)),
                item = Obj("thing" + i, g.transform, new Vector3(-4, 2 * i - 2, 0), true).AddComponent<TouchObject>(),
            }).ToList();
            foreach (var it in g.itemsList) it.target.AddComponent<Animator>();
            // The transporter sits at z -1 with a hook child; the tests compare only its x and y
            // with a target.
            g.transporter = Obj("transporter", g.transform, new Vector3(0, -4, -1)).AddComponent<Animator>();
            Obj("hook", g.transporter.transform, Vector3.zero);
            // This message is sent on each delivery, and the probe collects it.
            g.onOkMessage = "FOUND";
        });
    }

    [Fact]
    public void HiddenObjectsIsWonWhenEveryChosenItemIsDelivered()
    {
        LayoutHidden();
        var game = Open<GameHiddenObjects>("2");
        // The probe is added after opening, so it sees only messages caused by the taps below.
        var probe = game.gameObject.AddComponent<TapGamesProbe>();
        // With no star on the level, the first two items in list order are the chosen ones.
        var chosen = game.itemsList.Take(2).ToList();
        var cells = new[] { new Vector3(3, 3, 0), new Vector3(3, -3, 0) };
        // The chosen targets land on the two cells in either order, so both sides are sorted by y
        // before comparing.
        Assert.Equal(cells.OrderBy(v => v.y), chosen.Select(i => i.target.transform.localPosition).OrderBy(v => v.y));
        Assert.False(game.itemsList[2].target.activeSelf);
        Assert.False(game.itemsList[2].item.GetComponent<Collider>().enabled);

        Tap(chosen[0].item.gameObject);
        // The tap sets the transporter going; the carried item is destroyed once delivered, and
        // Layout.Until waits for that.
        Assert.Contains("go", game.transporter.Triggers);
        Assert.True(Layout.Until(() => chosen[0].item == null, 2));
        Vector3 at = game.transporter.transform.position;
        // The transporter has stopped on the target, compared to 3 decimals in x and y.
        Assert.Equal(chosen[0].target.transform.position.x, at.x, 3);
        Assert.Equal(chosen[0].target.transform.position.y, at.y, 3);
        Assert.Contains("ok", chosen[0].target.GetComponent<Animator>().Triggers);
        Assert.Contains("FOUND", probe.got);
        Assert.False(game.Finished());

        Tap(chosen[1].item.gameObject);
        // Delivering the second chosen item finishes the level; the hidden third item is never
        // needed.
        Assert.True(Layout.Until(() => game.Finished(), 2));
        Assert.Contains("ok", chosen[1].target.GetComponent<Animator>().Triggers);
        Assert.Equal(3, ACCOUNT.GetStars("2"));
        Assert.True(Layout.Until(WinMenuOpen, 3));
    }

    [Fact]
    public void HiddenObjectsPicksDistinctItemsOnceTheLevelHasAStar()
    {
        // With one star already saved, the shown pair is checked only by count, by its colliders
        // and by covering both cells at y -3 and 3.
        ACCOUNT.AddResults("2", 1);
        LayoutHidden();
        var game = Open<GameHiddenObjects>("2");
        var shown = game.itemsList.Where(i => i.target.activeSelf).ToList();
        Assert.Equal(2, shown.Count);
        Assert.All(shown, i => Assert.True(i.item.GetComponent<Collider>().enabled));
        Assert.Equal(new[] { -3f, 3f }, shown.Select(i => i.target.transform.localPosition.y).OrderBy(y => y));
    }

    // ---- GameKateTales

    [Fact]
    public void KateTalesAsksAnswersAndIsWonAfterTheLastItem()
    {
        Layout.Level<GameKateTales>("scene-7", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            var buttons = Obj("buttons", g.transform, Vector3.zero);
            g.buttonsContainer = buttons.AddComponent<Animator>();
            // Two items, each with ask, answer, ok and wrong clips and its own button, at x -2 and
            // 2.
            g.items = Enumerable.Range(0, 2).Select(i => new GameKateTales_Item {
                clipAsk = Layout.Clip("ask" + i), clipAnswer = Layout.Clip("answer" + i), clipOk = Layout.Clip("ok" + i), clipWrong = Layout.Clip("wrong" + i),
                button = Obj("button" + i, buttons.transform, new Vector3(4 * i - 2, -3, 0), true).AddComponent<TouchObject>(),
            }).ToList();
            g.kit = Obj("kit", g.transform, Vector3.zero).AddComponent<Animator>();
            g.kate = Obj("kate", g.transform, Vector3.zero).AddComponent<Animator>();
            g.bgMovie = Obj("movie", g.transform, Vector3.zero).AddComponent<Animator>();
        });
        var game = Open<GameKateTales>("7");
        var items = game.items;

        // Until the ask and the answer have played, taps are ignored.
        Tap(items[1].button.gameObject);
        // The early tap costs nothing: the bar is still 5.
        Assert.Equal(5f, FailsBar(game));
        Assert.True(Layout.Until(() => game.buttonsContainer.Triggers.Contains("show"), 4));
        // The buttons show only after ask0 and then answer0 have played, in that order.
        Assert.Equal(new[] { "ask0-en", "answer0-en" }, EngineHost.PlayedClips.Where(c => c.StartsWith("ask") || c.StartsWith("answer")));

        // The other item's button is a mistake.
        Tap(items[1].button.gameObject);
        // While item 0 is asked, item 1's button is wrong: kate gets the wrong trigger, item 0's
        // wrong clip plays, and one mistake is counted.
        Assert.Contains("wrong", game.kate.Triggers);
        Assert.Equal("wrong0-en", EngineHost.PlayedClips.Last());
        Assert.Equal(4f, FailsBar(game));

        Tap(items[0].button.gameObject);
        // The right button brings the ok trigger and the background movie, then ok0, then item 1's
        // answer and a second show of the buttons.
        Assert.Contains("ok", game.kate.Triggers);
        Assert.True(game.bgMovie.gameObject.activeSelf);
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("ok0-en"), 2));
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("answer1-en"), 5));
        Assert.True(Layout.Until(() => game.buttonsContainer.Triggers.Count(t => t == "show") == 2, 2));
        Assert.False(game.Finished());

        Tap(items[1].button.gameObject);
        // Answering the last item finishes the level, and its ok clip plays.
        Assert.True(Layout.Until(() => game.Finished(), 4));
        Assert.Contains("ok1-en", EngineHost.PlayedClips);
        Assert.Equal(3, ACCOUNT.GetStars("7"));
        Assert.True(Layout.Until(WinMenuOpen, 3));
    }

    // ---- GameCompass

    // Moves the held finger around centre from angle a to angle b (degrees) in steps of 10.
    static void Turn(Vector3 centre, float a, float b)
    {
        // Steps of at most 10 degrees: from 0 to 80 gives n = 8 steps of 10; from 0 to 85 gives n
        // = 9 steps of about 9.44.
        int n = Mathf.CeilToInt(Mathf.Abs(b - a) / 10f);
        for (int i = 1; i <= n; i++) {
            float t = (a + (b - a) * i / n) * Mathf.PI / 180f;
            // The finger stays 3 units from centre, at angle t counterclockwise from +x.
            EngineHost.SetMouse(Scr(centre + 3 * new Vector3(Mathf.Cos(t), Mathf.Sin(t), 0)), true);
            EngineHost.Step();
        }
    }

    /// <summary>
    /// Maps 0..360 onto -180..180: 300 becomes -60, and 180 stays 180.
    /// </summary>
    static float Signed(float angle) { return angle > 180 ? angle - 360 : angle; }

    [Fact]
    public void CompassIsWonWhenTheRotorIsTurnedToTheArrow()
    {
        Layout.Level<GameCompass>("scene-4", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            // With precision 3, stopping 10 degrees short of the arrow must not win, while
            // reaching it must.
            g.precision = 3f;
            g.arrow = Obj("arrow", g.transform, new Vector3(0, 0, 0));
            g.compass = Obj("compass", g.transform, new Vector3(0, 0, 0), true).AddComponent<ObjectRotor>();
            g.loading = Obj("loading", g.transform, Vector3.zero).AddComponent<Animator>();
            g.helper = Obj("helper", g.transform, Vector3.zero);
        });
        var game = Open<GameCompass>("4");
        Assert.Contains("hide", game.loading.Triggers);
        Assert.True(game.compass.enabled);
        Assert.True(game.helper.activeSelf);
        // The arrow is aimed at start-up; the test needs it only between 45 and 120 degrees either
        // way.
        float arrow = Signed(game.arrow.transform.eulerAngles.z);
        Assert.InRange(Mathf.Abs(arrow), 45, 120);

        Vector3 centre = game.compass.transform.position;
        // The finger starts at angle 0, 3 units right of centre, where Turn begins.
        Press(centre + new Vector3(3, 0, 0));
        // Stop 10 degrees short: at 70 for an arrow at 80, or at -70 for one at -80.
        Turn(centre, 0, arrow - 10 * Mathf.Sign(arrow));
        Assert.False(game.Finished());
        Turn(centre, arrow - 10 * Mathf.Sign(arrow), arrow);
        Release(centre + new Vector3(3, 0, 0));
        Assert.True(game.Finished());
        // Once won, the rotor no longer turns by touch.
        Assert.False(game.compass.enabled);
        Assert.Equal(3, ACCOUNT.GetStars("4"));
        Assert.True(Layout.Until(WinMenuOpen, 3));

        // The location service coming up later switches to the real compass: the rotor is not turned by touch.
        game = Open<GameCompass>("4");
        EngineHost.LocationEnabledByUser = true;
        EngineHost.CompassHeading = 90;
        game.StartCoroutine(game.InitializeLocation());
        EngineHost.Step();
        Assert.False(game.compass.enabled);
        Assert.False(game.Finished());
    }

    // ---- GameAssemble

    static GameAssemble_AssembleItem DressItem(Transform parent, string name, Vector3 pos, AssembleItem mode, bool drag)
    {
        // Menu items get a collider and drag; slots get neither.
        var go = Obj(name, parent, pos, drag);
        if (drag) go.AddComponent<ObjectDrag>();
        if (drag) go.GetComponent<Collider>().enabled = false; // taken only once its menu has shown
        // The mode ties a menu item to the slot of the same mode.
        var item = go.AddComponent<GameAssemble_AssembleItem>();
        item.mode = mode;
        return item;
    }

    // One ball of three frames (the last carries the hat and eyes slots) rolled between x -2 and 2,
    // its place up right; two menus (hats, eyes) of one item each; both modes required.
    static void LayoutAssemble(float placeX = 3, float placeY = 1)
    {
        Layout.Level<GameAssemble>("scene-1", g => {
            Camera.main.transform.position = new Vector3(0, 0, -10);
            // The finished figure is saved under this file name, which the last two tests read and
            // write.
            g.fileName = "snowman.xml";
            g.itemsRequired = new List<AssembleItem> { AssembleItem.HatSanta, AssembleItem.EyesGlasses };
            // A drop must reach the ball's place within 0.5, and a menu item must reach its slot
            // within 0.7.
            g.placePrecision = 0.5f;
            g.slotPrecision = 0.7f;
            var rolls = Obj("rolls", g.transform, new Vector3(0, -2, 0));
            // rollRange (2, 0) lets the ball roll along x only.
            var ball = new GameAssemble_Roller { rolls = new List<GameObject>(), rollRange = new Vector2(2, 0), place = Obj("place", g.transform, new Vector3(placeX, placeY, 0)) };
            // The three frames share one position, and only the last can be dragged.
            for (int i = 0; i < 3; i++) ball.rolls.Add(Obj("roll" + i, rolls.transform, Vector3.zero, true));
            ball.rolls[2].AddComponent<ObjectDrag>();
            // The slots sit under the last frame: the hat at local (0, 1) and the eyes at (0,
            // 0.2).
            DressItem(ball.rolls[2].transform, "slotHat", new Vector3(0, 1, 0), AssembleItem.HatSanta, false);
            DressItem(ball.rolls[2].transform, "slotEyes", new Vector3(0, 0.2f, 0), AssembleItem.EyesGlasses, false);
            g.balls = new List<GameAssemble_Roller> { ball };
            g.itemsSlots = new List<GameAssemble_AssembleItem>();
            g.buttonsContainer = Obj("buttons", g.transform, new Vector3(-6, 0, 0)).AddComponent<Animator>();
            g.buttons = new List<GameAssemble_Button>();
            foreach (var m in new[] { AssembleItem.HatSanta, AssembleItem.EyesGlasses }) {
                var menu = Obj("menu-" + m, g.transform, new Vector3(-5, 0, 0));
                // Each menu item sits at local (0, 2) under its menu at (-5, 0), so at world (-5,
                // 2).
                DressItem(menu.transform, m == AssembleItem.HatSanta ? "hat" : "glasses", new Vector3(0, 2, 0), m, true);
                g.buttons.Add(new GameAssemble_Button { button = Obj("button-" + m, g.buttonsContainer.transform, Vector3.zero), container = menu.AddComponent<Animator>() });
            }
            g.audioAdviseRoll = Layout.Clip("roll");
            g.audioAdvisePlace = Layout.Clip("place");
            g.audioDressComplete = Layout.Clip("dressed");
            g.audioOk = new List<AudioClipLocalized> { Layout.Clip("fine") };
            g.audioItemPlaced = new List<AudioClip> { EngineHost.MakeAudioClip("placed", 0.2f) };
            g.onBuildCompleteMessage = "BUILT";
            g.onItemPlacedMessage = "WORN";
        });
    }

    /// <summary>
    /// Searches direct children only, gives the first match, and gives null when there is none.
    /// </summary>
    static Transform Child(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
            if (parent.GetChild(i).name == name) return parent.GetChild(i);
        return null;
    }

    static GameObject MenuItem(GameAssemble game, int i, string item) { return Child(game.buttons[i].container.transform, item).gameObject; }

    static Vector3 Slot(GameAssemble game, AssembleItem mode)
    {
        // A slot is found by mode among the last frame's items; menu items are not under that
        // frame.
        return game.balls[0].rolls[2].GetComponentsInChildren<GameAssemble_AssembleItem>().First(s => s.mode == mode).transform.position;
    }

    [Fact]
    public void AssembleIsRolledPlacedDressedWonAndSaved()
    {
        LayoutAssemble();
        var game = Open<GameAssemble>("1");
        var probe = game.gameObject.AddComponent<TapGamesProbe>();
        var ball = game.balls[0];
        GameObject last = ball.rolls[2];
        Assert.False(ball.place.activeSelf);
        EngineHost.Run(1.2f);

        // Swiping back and forth above the ball rolls it through its frames (3 x 2 units in all).
        Vector3 a = new Vector3(0, 3, 0), l = new Vector3(-2, 3, 0), r = new Vector3(2, 3, 0);
        Press(a);
        MoveTo(a, r); MoveTo(r, l, 8);
        Assert.False(ball.place.activeSelf);
        MoveTo(l, r, 8);
        Release(r);
        Assert.True(ball.place.activeSelf);
        // Once rolled, the last frame can be taken.
        Assert.True(last.GetComponent<Collider>().enabled);
        Vector3 rolled = last.transform.position;

        // A drop beside the place: the ball goes back; on the place it stays.
        Drag(last, new Vector3(0, 1, 0));
        EngineHost.Run(0.5f);
        Assert.Equal(rolled, last.transform.position);
        // A drop 0.3 off the place is within 0.5: the ball stays, the earlier frames hide, and an
        // ok clip plays.
        Drag(last, ball.place.transform.position + new Vector3(0.3f, 0, 0));
        EngineHost.Run(0.5f);
        Assert.Equal(ball.place.transform.position, last.transform.position);
        Assert.False(ball.rolls[0].activeSelf);
        Assert.Contains("fine-en", EngineHost.PlayedClips);

        Assert.Contains("BUILT", probe.got);

        // Dressing opens the first menu.
        Assert.True(Layout.Until(() => MenuItem(game, 0, "hat").GetComponent<Collider>().enabled, 3));
        Drag(MenuItem(game, 0, "hat"), Slot(game, AssembleItem.HatSanta));
        // A worn item's menu copy shrinks to scale zero, and a "hat" child appears at the hat
        // slot's local (0, 1).
        Assert.Equal(Vector3.zero, MenuItem(game, 0, "hat").transform.localScale);
        var hat = Child(last.transform, "hat");
        Assert.Equal(new Vector3(0, 1, 0), hat.localPosition);
        Assert.Contains("placed", EngineHost.PlayedClips);
        Assert.Contains("WORN", probe.got);
        Assert.False(game.Finished());

        // The second menu opens through its button's container.
        game.OnButton(game.buttons[1].container);
        Assert.True(Layout.Until(() => MenuItem(game, 1, "glasses").GetComponent<Collider>().enabled, 3));
        // A nudge is free; a drop far from its slot and from its menu place is a mistake.
        Drag(MenuItem(game, 1, "glasses"), MenuItem(game, 1, "glasses").transform.position + new Vector3(0.5f, 0, 0));
        EngineHost.Run(0.5f);
        Assert.Equal(5f, FailsBar(game));
        // (-1, -3) is far from both the eyes slot and the menu place at (-5, 2), so it counts as
        // one mistake.
        Drag(MenuItem(game, 1, "glasses"), new Vector3(-1, -3, 0));
        Assert.Equal(4f, FailsBar(game));
        EngineHost.Run(0.5f);
        Drag(MenuItem(game, 1, "glasses"), Slot(game, AssembleItem.EyesGlasses));
        Assert.True(game.Finished());
        Assert.Equal(3, ACCOUNT.GetStars("1"));
        Assert.True(Layout.Until(WinMenuOpen, 3));

        // The saved record maps each mode's name to the name of the item worn.
        var saved = (RecordAssemble)XMLStoreClass.LoadFromXml(typeof(RecordAssemble), "snowman.xml");
        Assert.Equal("hat", saved.GetItem("HatSanta"));
        Assert.Equal("glasses", saved.GetItem("EyesGlasses"));
    }

    [Fact]
    public void AssembleSavedFigureIsRestoredShownElsewhereAndReset()
    {
        // A saved figure and a 2-star result, made before opening, let the level open already
        // finished.
        var record = new RecordAssemble();
        record.AddItem("HatSanta", "hat");
        record.AddItem("EyesGlasses", "glasses");
        XMLStoreClass.SaveToXml(record, "snowman.xml");
        ACCOUNT.AddResults("1", 2);
        LayoutAssemble(1, -1); // a place near the ball's start
        var game = Open<GameAssemble>("1");
        EngineHost.Run(1.2f);
        GameObject last = game.balls[0].rolls[2];
        Assert.True(game.Finished());
        // The figure is restored on its place, dressed, with the menu copies shrunk.
        Assert.Equal(game.balls[0].place.transform.position, last.transform.position);
        Assert.NotNull(Child(last.transform, "hat"));
        Assert.NotNull(Child(last.transform, "glasses"));
        Assert.Equal(Vector3.zero, MenuItem(game, 0, "hat").transform.localScale);
        Assert.Equal(2f, FailsBar(game)); // the saved result: 2 stars, within 3 mistakes
        // A restored level is not a win, so no win menu opens.
        Assert.False(WinMenuOpen());

        // Another scene shows the saved figure from its resources.
        EngineHost.RegisterResource("dress/hat", EngineHost.NewPrefab("hat"));
        var shown = new GameObject("figure").AddComponent<ObjectAssembled>();
        shown.fileName = "snowman.xml";
        shown.resourcePath = "dress/";
        shown.places = new List<GameAssemble_AssembleItem> { DressItem(shown.transform, "eyesPlace", Vector3.zero, AssembleItem.EyesGlasses, false),
            DressItem(shown.transform, "hatPlace", Vector3.zero, AssembleItem.HatSanta, false) };
        EngineHost.Step();
        Assert.Equal(0, shown.places[0].transform.childCount);   // no "dress/glasses" resource: the place stays empty
        Assert.Equal("hat(Clone)", shown.places[1].transform.GetChild(0).name);

        // Replay resets the figure: the file goes and the level opens unfinished.
        game.interfaceGame.OnButtonReplay();
        Assert.True(Layout.Until(() => Game.GetCurrGame() != game && Menu.GetActiveMenues().OfType<MenuGameTask>().Any(), 5));
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(TestEnv.DataPath, "snowman.xml")));
        Assert.False(Game.GetCurrGame().Finished());
    }
}
