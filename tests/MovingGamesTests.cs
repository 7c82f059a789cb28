// The moving mini-games (catch, dive, free fly, roll down) and the cartoon scene, laid out as their scenes
// would be and driven through frames and input.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MovingGamesTests : GameTest
{
    static GameObject Child(Component parent, string name, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        // The position is set after parenting, so x and y are world coordinates, not offsets from
        // the parent.
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    static GameObject Child(GameObject parent, string name, float x = 0, float y = 0) { return Child(parent.transform, name, x, y); }

    // ---- catch

    GameObject catcher, launcher;
    /// <summary>
    /// The catch count bar, which the game fills by one for each caught snowball.
    /// </summary>
    ProgressBar caught;

    void CatchLevel(int maxCount, float catcherX)
    {
        Layout.Menus();
        Layout.Level<GameCatch>("scene-14", g => {
            // One launcher at (-300, -200) throws snowballs made from the single prototype toward
            // the catcher's row.
            launcher = Child(g, "launcher", -300, -200);
            g.launchers = new List<GameCatchLauncher> { new GameCatchLauncher {
                anime = launcher.AddComponent<Animator>(), launcher = launcher.transform, audio = Layout.Clip("throw") } };
            g.bulletsProtos = new List<GameObject> { EngineHost.NewPrefab("snowball") };
            catcher = Child(g, "catcher", catcherX, -200);
            g.catcher = catcher;
            g.maxCount = maxCount;
            g.onCatchAudio = new List<AudioClipLocalized> { Layout.Clip("caught") };
            caught = Layout.Bar(g.transform, "caught");
            g.progresses = new List<ProgressBar> { caught };
        });
        // Owning the full version lets level 14 open.
        Layout.OwnFull();
    }

    // The player keeps the catcher under the flying snowball.
    bool Chase(Game game)
    {
        // A snowball that is enabled and still directly under the game is in flight. Moving the
        // catcher onto it each frame makes the catch.
        foreach (var ball in game.GetComponentsInChildren<ObjectFallSimple>())
            if (ball.enabled && ball.transform.parent == game.transform) catcher.transform.position = ball.transform.position;
        return game.Finished();
    }

    /// <summary>
    /// Counts "launch" triggers set on the launcher's Animator, one for each throw.
    /// </summary>
    int Launches { get { return launcher.GetComponent<Animator>().Triggers.Count(t => t == "launch"); } }

    [Fact]
    public void CatchWinsAfterMaxCountCatches()
    {
        CatchLevel(3, 200);
        var game = Layout.Open<GameCatch>("14");
        // Three caught throws win, with no fails, so 3 stars.
        Assert.True(Layout.Until(() => Chase(game), 30));
        Assert.Equal(3, Launches);
        Assert.Equal(3f, caught.value);
        Assert.Contains("caught-en", EngineHost.PlayedClips);
        Assert.Equal(3, ACCOUNT.GetStars("14"));
        Assert.True(Layout.Until(() => Menu.GetActiveMenues().Any(m => m is MenuGameWin)));
    }

    [Fact]
    public void CatchCountsLostSnowballsAsFailsAndThrowsAgain()
    {
        // A catcher at x 500 is never reached without chasing, so snowballs fall past it.
        CatchLevel(1, 500);
        var game = Layout.Open<GameCatch>("14");
        var fails = game.interfaceGame.progressFails;
        // Each lost snowball takes one from the fails bar: two losses bring it from 5 to 3, and a
        // new throw follows.
        Assert.True(Layout.Until(() => fails.value == 3f, 30));
        Assert.False(game.Finished());
        Assert.True(Layout.Until(() => Launches == 3, 10));
        Assert.True(Layout.Until(() => Chase(game), 10));
        Assert.Equal(1f, caught.value);
        // The third throw is caught for the win. Two mistakes leave 3 on the fails bar, which
        // gives 2 stars.
        Assert.Equal(2, ACCOUNT.GetStars("14"));
    }

    [Fact]
    public void CatchLaunchDelayShrinksWithTheCount()
    {
        CatchLevel(4, 200);
        var game = Layout.Open<GameCatch>("14");
        float start = Time.time;
        Assert.True(Layout.Until(() => Launches == 1));
        // The first throw comes 3 s after the start.
        Assert.InRange(Time.time - start, 2.95f, 3.05f);
        Assert.True(Layout.Until(() => { Chase(game); return caught.value == 1f; }));
        float caughtAt = Time.time;
        Assert.True(Layout.Until(() => Launches == 2));
        // After the first catch the next throw comes 2.5 s later.
        Assert.InRange(Time.time - caughtAt, 2.45f, 2.55f);
    }

    // ---- dive

    GameObject diverGo, segLast, target;

    void DiveLevel(bool bubblesOnDiver)
    {
        Layout.Menus();
        Layout.Level<GameDive>("scene-11", g => {
            var course = Child(g, "course");
            var segs = course.AddComponent<SegmentsController>();
            segs.segsProtos = new List<GameObject> { Child(course, "water") };
            segs.segFirst = Child(course, "surface");
            segs.segLast = segLast = Child(course, "bottom");
            // Each segment is placed 768 units below the previous one.
            segs.segsShift = new Vector2(0, -768);
            segs.distance = 2000;
            diverGo = Child(g, "duck");
            diverGo.AddComponent<SphereCollider>().radius = 40;
            diverGo.AddComponent<Animator>();
            g.diver = diverGo.AddComponent<Rigidbody>();
            segs.viewport = diverGo.transform;
            g.segs = segs;
            g.progress = Layout.Bar(g.transform, "depth");
            g.bonusProto = EngineHost.NewPrefab("bubble");
            // With bubblesOnDiver the spawn rectangle has zero width at x 0, so bubbles appear in
            // the diver's column. A zero forceUp leaves bubbles as the only push.
            g.bonusRange = bubblesOnDiver ? new Rect(0, -300, 0, 600) : new Rect(-400, -300, 800, 600);
            if (bubblesOnDiver) g.forceUp = Vector3.zero;
            g.bonusCount = 3;
            g.bonusAudio = Layout.Clip("bubble");
            g.target = target = Child(g, "compass", 0, -2000);
        });
        Layout.OwnFull();
    }

    [Fact]
    public void DiveSteeredDownToTheTargetWins()
    {
        DiveLevel(false);
        // Gravity is set by each test: downward here so the diver sinks, zero in the bubble test.
        Physics.gravity = new Vector3(0, -300, 0);
        var game = Layout.Open<GameDive>("11");
        EngineHost.PressKey(KeyCode.LeftArrow);
        EngineHost.Run(2 / 30f);
        // Left input gives a negative x velocity and mirrors the diver by a negative x scale;
        // OnRight turns the mirroring back.
        Assert.True(game.diver.velocity.x < 0 && diverGo.transform.localScale.x < 0);
        game.OnRight();
        EngineHost.Step();
        Assert.True(diverGo.transform.localScale.x > 0);
        Assert.True(Layout.Until(() => game.Finished(), 15));
        // Reaching the target hides it.
        Assert.False(target.activeSelf);
        Assert.True(game.progress.value >= 2000);
        Assert.True(segLast.activeSelf);
        // The bottom segment ends up at -2304, three shifts of -768 below the course.
        Assert.Equal(-2304f, segLast.transform.localPosition.y, 1);
        Assert.Equal(3, ACCOUNT.GetStars("11"));
    }

    [Fact]
    public void DiveBubbleReachingTheDiverPushesItDownAndIsReplaced()
    {
        DiveLevel(true);
        Physics.gravity = Vector3.zero;
        var game = Layout.Open<GameDive>("11");
        EngineHost.Step();
        var bubbles = game.GetComponentsInChildren<ObjectMoveTo>().Select(b => b.gameObject).ToList();
        // Three bubbles exist after the first frame, and the diver is not yet moving vertically.
        Assert.Equal(3, bubbles.Count);
        Assert.Equal(0f, game.diver.velocity.y);
        Assert.True(Layout.Until(() => game.diver.velocity.y < 0, 20));
        Assert.Contains("bubble-en", EngineHost.PlayedClips);
        // The bubble that reached the diver is destroyed and a new one takes its place, so the
        // count stays at 3.
        Assert.Contains(bubbles, b => b == null);
        Assert.Equal(3, game.GetComponentsInChildren<ObjectMoveTo>().Length);
        Assert.False(game.Finished());
    }

    // ---- free fly

    void FlyLevel(float y, Vector2 dirFrom, Vector2 dirTo, Vector3? anchor = null)
    {
        Layout.Menus();
        Layout.Level<GameFreeFly>("scene-12", g => {
            var course = Child(g, "course");
            var segs = course.AddComponent<SegmentsController>();
            segs.segsProtos = new List<GameObject> { Child(course, "sky") };
            segs.segFirst = Child(course, "start");
            segs.segLast = Child(course, "pole");
            g.segs = segs;
            // The flyer starts at the given y with gravity off, so only the game's impulses move
            // it.
            g.flyer = Child(g, "balloon", 0, y).AddComponent<Rigidbody>();
            g.flyer.useGravity = false;
            segs.viewport = g.flyer.transform;
            if (anchor != null) {
                var rope = Child(g, "anchor", anchor.Value.x, anchor.Value.y).AddComponent<Rigidbody>();
                rope.useGravity = false;
                // A spring joint ties the flyer to a gravity-free anchor body.
                g.flyer.gameObject.AddComponent<SpringJoint>().connectedBody = rope;
            }
            g.forceMode = ForceMode.Impulse;
            // Every push has strength 400 and comes 0.5 s after the last one.
            g.forceMin = g.forceMax = 400;
            g.forceDirFrom = dirFrom;
            g.forceDirTo = dirTo;
            g.impulseDepayMin = g.impulseDepayMax = 0.5f;
            // Up and down inputs change the vertical velocity by 50; pushes above yMax 250 lose
            // their upward part.
            g.impulseUpDown = 50;
            g.yMax = 250;
            g.maxDistance = 600;
            g.progress = Layout.Bar(g.transform, "distance");
        });
        Layout.OwnFull();
    }

    [Fact]
    public void FreeFlyReachesMaxDistance()
    {
        FlyLevel(200, new Vector2(1, 0), new Vector2(1, 0));
        var game = Layout.Open<GameFreeFly>("12");
        game.OnUp();
        EngineHost.Step();
        // OnUp adds 50 to the vertical velocity, and OnDown takes it back to 0.
        Assert.Equal(50f, game.flyer.velocity.y, 2);
        game.OnDown();
        EngineHost.Step();
        Assert.Equal(0f, game.flyer.velocity.y, 2);
        float vx = game.flyer.velocity.x;
        var pushes = new List<float> { vx };
        Assert.True(Layout.Until(() => {
            // A push shows up as a jump of more than 1 in x velocity between frames. The first
            // four jumps are about 100, 200, 300 and 400.
            if (game.flyer.velocity.x > vx + 1) pushes.Add(game.flyer.velocity.x - vx);
            vx = game.flyer.velocity.x;
            return game.Finished();
        }, 20));
        // Each push moves from the last size toward the drawn 400 by at most a quarter of the larger.
        Assert.Equal(new[] { 100, 200, 300, 400 }, pushes.Take(4).Select(Mathf.RoundToInt));
        Assert.True(game.progress.value >= 600);
        // Finishing sets the course length to the game's maxDistance of 600.
        Assert.Equal(600f, game.segs.distance);
        Assert.Equal(3, ACCOUNT.GetStars("12"));
    }

    // Below yMin the push turns upward; above yMax it loses its upward part.
    [Theory]
    [InlineData(-100f, -1f, 1)]
    [InlineData(300f, 1f, 0)]
    public void FreeFlyImpulsesKeepTheFlyerBetweenYMinAndYMax(float y, float dirY, int sign)
    {
        // At y -100 a downward push ends with upward speed. At y 300, above yMax, an upward push
        // ends with no vertical speed.
        FlyLevel(y, new Vector2(1, dirY), new Vector2(1, dirY));
        var game = Layout.Open<GameFreeFly>("12");
        EngineHost.Run(2 / 30f);
        Assert.True(game.flyer.velocity.x > 0);
        Assert.Equal(sign, System.Math.Sign(game.flyer.velocity.y));
    }

    [Fact]
    public void FreeFlyPastTheRopeLengthPushesOnlySidewaysAndWaits()
    {
        // The flyer starts 600 above the anchor. The test expects the first push to be purely
        // sideways and no further push for the next 4.8 s.
        FlyLevel(200, new Vector2(1, 1), new Vector2(1, 1), new Vector3(0, -400, 0));
        var game = Layout.Open<GameFreeFly>("12");
        EngineHost.Run(2 / 30f);
        Vector3 v = game.flyer.velocity;
        Assert.True(v.x > 0);
        Assert.Equal(0f, v.y);
        EngineHost.Run(4.8f);
        Assert.Equal(v, game.flyer.velocity);
        EngineHost.Run(0.4f);
        // A new push arrives by 5.2 s after the first.
        Assert.NotEqual(v, game.flyer.velocity);
    }

    // ---- roll down

    GameObject first, track;

    // x: where the track and the roller's parent sit (the roller itself starts at the origin).
    void RollLevel(float x = 0)
    {
        Layout.Menus();
        Layout.Level<GameRollDown>("scene-5", g => {
            // The track and the roller's parent sit at x, while the roller itself is placed at the
            // world origin.
            track = Child(g, "track", x);
            var proto = Child(track, "slope");
            var stone = new GameObject("stone");
            stone.tag = "OBSTACLE";
            stone.transform.SetParent(proto.transform);
            g.segsProtos = new List<GameObject> { proto };
            // Each slope segment is placed 1024 right of and 512 below the previous one.
            g.segsShift = new Vector2(1024, -512);
            g.distance = 6000;
            g.segLast = Child(track, "end");
            g.finishLevel = Child(g.segLast.transform, "finish");
            g.onFinishLevelAudio = EngineHost.MakeAudioClip("finish", 1);
            g.roller = Child(Child(g, "rig", x), "compass").AddComponent<Rigidbody>();
            g.area = Child(g, "area");
            g.progress = Layout.Bar(g.transform, "distance");
            g.obstacleHelper = EngineHost.NewPrefab("hint");
        });
    }

    [Fact]
    public void RollDownRollsToTheFinish()
    {
        RollLevel(-3000);
        Physics.gravity = new Vector3(200, -100, 0);
        ROOT.initROOT();
        ROOT.OpenGame("5");
        Assert.True(Layout.Until(() => Menu.HasOpenMenu()));
        var game = (GameRollDown)Game.GetCurrGame();
        // Before the task is accepted the roller stays at the origin despite the gravity.
        EngineHost.Run(2);
        Assert.Equal(Vector3.zero, game.roller.transform.position);
        // Keeps a segment far left of the start; it must be destroyed by the time the level
        // finishes.
        first = Enumerable.Range(0, track.transform.childCount).Select(i => track.transform.GetChild(i).gameObject)
            .First(s => s.transform.localPosition.x < -700);
        ((MenuGameTask)Menu.GetActiveMenues()[0]).OnAccept();
        EngineHost.Run(1);
        // The area follows the roller's x position.
        Assert.Equal(game.roller.transform.position.x, game.area.transform.position.x, 0);
        Assert.True(Layout.Until(() => game.Finished(), 15));
        Assert.True(game.segLast.activeSelf);
        Assert.True(first == null);
        Assert.True(game.progress.value > 6000);
        Assert.Contains("finish", EngineHost.PlayedClips);
        Assert.Equal(3, ACCOUNT.GetStars("5"));
    }

    [Fact]
    public void RollDownStuckRollerGetsAHintOnTheNearestObstacle()
    {
        RollLevel();
        Physics.gravity = new Vector3(0, -100, 0);
        var game = Layout.Open<GameRollDown>("5");
        // A hint object is made a child of an obstacle once the roller is stuck on it, within 3 s.
        Assert.True(Layout.Until(() => GameObject.FindGameObjectsWithTag("OBSTACLE").Any(o => o.transform.childCount > 0), 3));
        var stone = GameObject.FindGameObjectsWithTag("OBSTACLE").First(o => o.transform.childCount > 0);
        var hint = stone.transform.GetChild(0).gameObject;
        Assert.True(hint.activeSelf);
        Assert.Equal(256f, stone.transform.parent.localPosition.x, 1);
        // Once the roller moves again the hint is hidden and moved back under the game.
        game.roller.velocity = new Vector3(300, 0, 0);
        EngineHost.Step();
        Assert.False(hint.activeSelf);
        Assert.Equal(game.transform, hint.transform.parent);
    }

    // ---- the cartoon scene

    const string CARTOON = "http://media.cartoon-studio.example/media/EP11_ENG.mp4";

    GameObject play, pause, replay, loading;

    static GameObject Button(Component parent, string name)
    {
        var go = Child(parent, name);
        // The Image lets the tests read the button's alpha.
        go.AddComponent<Image>();
        return go;
    }

    static float Alpha(GameObject button) { return button.GetComponent<Image>().color.a; }

    GameMovie OpenMovie(bool cartoonOnServer)
    {
        string www = TestEnv.Serve();
        // Serves three bytes as the cartoon, so the saved file can be compared byte for byte.
        if (cartoonOnServer) TestEnv.Put(www, CARTOON, new byte[] { 1, 2, 3 });
        Layout.Level<GameMovie>("movie", g => {
            g.player = Child(g, "screen").AddComponent<VideoPlayer>();
            play = Button(g, "play");
            pause = Button(g, "pause");
            replay = Button(g, "replay");
            loading = Child(g, "loading");
            g.buttonPlay = play; g.buttonPause = pause; g.buttonReplay = replay; g.objLoading = loading;
            g.progressLoad = Layout.Bar(g.transform, "load");
        });
        ROOT.initROOT();
        ROOT.OpenScene("movie");
        // One frame lets the scene's Game awake before it is fetched.
        EngineHost.Step();
        return (GameMovie)Game.GetCurrGame();
    }

    [Fact]
    public void MoviePlaysTheDownloadedCartoonAndBackRestoresTheMusic()
    {
        var movie = OpenMovie(true);
        Assert.False(MovieManager.IsReady());
        Assert.True(loading.activeSelf);
        Assert.False(play.activeSelf);
        // While loading, replay is dimmed to alpha 0.3 and OnPlay does nothing.
        Assert.Equal(0.3f, Alpha(replay), 3);
        movie.OnPlay();
        Assert.False(movie.player.isPlaying);

        Assert.True(Layout.Until(() => play.activeSelf, 20));
        Assert.True(MovieManager.IsReady());
        string local = Path.Combine(TestEnv.DataPath, "EP11_ENG.mp4");
        // After the download the player's url is the local file. Full paths are compared so the
        // form of the path does not matter.
        Assert.Equal(Path.GetFullPath(local), Path.GetFullPath(movie.player.url));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local));
        Assert.False(loading.activeSelf);
        Assert.Equal(1f, Alpha(replay), 3);

        Assert.True(Layout.Until(() => movie.IsStarted()));
        movie.OnPlay();
        Assert.True(movie.player.isPlaying);
        Assert.False(play.activeSelf);
        Assert.Equal(1f, Alpha(pause), 3);
        // Playing mutes the music, and going back unmutes it.
        Assert.True(SoundManager.MANAGER.isMuted);

        movie.OnBack();
        Assert.False(SoundManager.MANAGER.isMuted);
        Assert.False(movie.player.isPlaying);
        Assert.True(Layout.Until(() => EngineHost.OpenedScenes.Contains("main")));
    }

    [Fact]
    public void MovieWithoutTheDownloadedCartoonStreamsMovieUrl()
    {
        var movie = OpenMovie(false);
        Assert.True(Layout.Until(() => play.activeSelf, 20));
        // Without the downloaded file the player streams the server address, and nothing is saved.
        Assert.Equal(CARTOON, movie.player.url);
        Assert.False(File.Exists(Path.Combine(TestEnv.DataPath, "EP11_ENG.mp4")));
    }

    [Fact]
    public void MoviePauseAndReplayFollowThePlayer()
    {
        var movie = OpenMovie(true);
        Assert.True(Layout.Until(() => play.activeSelf && movie.IsStarted(), 20));
        movie.OnReplay();
        Assert.True(movie.player.isPrepared);
        movie.OnPlay();
        EngineHost.Run(1);
        movie.OnPause();
        Assert.False(movie.player.isPlaying);
        Assert.True(play.activeSelf);
        Assert.Equal(0.3f, Alpha(pause), 3);
        Assert.True(movie.player.time > 0);
        movie.OnReplay();
        // Replay after a pause rewinds to 0 and drops the prepared state until the player prepares
        // again.
        Assert.Equal(0.0, movie.player.time);
        Assert.False(movie.player.isPrepared);
        Assert.True(Layout.Until(() => movie.player.isPrepared && play.activeSelf));
    }

    [Fact]
    public void MovieBackLeavesMusicMutedThatWasMutedBefore()
    {
        ACCOUNT.SetMusicState(false);
        var movie = OpenMovie(true);
        Assert.True(SoundManager.MANAGER.isMuted);
        Assert.True(Layout.Until(() => play.activeSelf && movie.IsStarted(), 20));
        movie.OnPlay();
        movie.OnBack();
        // Music that was off before the movie stays muted after going back.
        Assert.True(SoundManager.MANAGER.isMuted);
    }
}
