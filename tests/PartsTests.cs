// The parts scenes are built from: moving, animated, falling, bursting, sounding and interface parts.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TouchTests;

public class PartsTests : GameTest
{
    /// <summary>
    /// Makes a bare object under parent, or at the root when parent is null, at local x with y and
    /// z zero.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, float x = 0)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, 0, 0);
        return go;
    }

    /// <summary>
    /// Unity gives euler z from 0 to 360; this maps it to -180 to 180 so a turn the other way reads
    /// negative, e.g. 330 becomes -30.
    /// </summary>
    static float Z(Transform t) { float z = t.localRotation.eulerAngles.z; return z > 180 ? z - 360 : z; }
    static float X(Component c) { return c.transform.localPosition.x; }
    static AudioClip Clip(string name, float length = 0.5f) { return EngineHost.MakeAudioClip(name, length); }
    /// <summary>
    /// Sends the message down through ObjBase, then runs the engine for the given seconds so the
    /// parts react before the asserts.
    /// </summary>
    static void Say(string message, float seconds) { ObjBase.SendMessageDown(message); EngineHost.Run(seconds); }

    [Fact]
    public void MoveToLoopsFromItsStartPhaseAndObeysStartPauseReset()
    {
        var root = Root();
        var loop = Part<ObjectMoveTo>("loop", 0, 0, root, m => { m.moveVector = new Vector3(100, 0, 0); m.startPhase = 0.5f; m.loop = m.startOnAwake = true; });
        var said = Part<ObjectMoveTo>("said", 0, 200, root, m => { m.moveVector = new Vector3(100, 0, 0); m.messageToStart = "GO"; m.messageToPause = "HOLD"; m.messageToReset = "BACK"; });
        EngineHost.Step();
        // A start phase of 0.5 along the 100-unit move puts the looping part near x 50 after its
        // first step.
        Assert.InRange(X(loop), 50f, 56f);
        EngineHost.Run(0.6f);
        // After 0.6 s more the loop has wrapped past its end and is near its start again.
        Assert.InRange(X(loop), 0f, 15f);
        // said moves only once GO is sent; half a second puts it near halfway.
        Say("GO", 0.5f);
        float x = X(said);
        Assert.InRange(x, 40f, 60f);
        // HOLD freezes it exactly where it was; the next GO resumes from that point rather than
        // from the start.
        Say("HOLD", 0.5f);
        Assert.Equal(x, X(said));
        Say("GO", 0.2f);
        Assert.True(X(said) > x + 10);
        // BACK puts it back at its start position, y 200 included, within a short run.
        Say("BACK", 0.03f);
        Assert.Equal(new Vector3(0, 200, 0), said.transform.localPosition);
    }

    [Fact]
    public void PartsTurnPulseShakeAndSwingThenComeBack()
    {
        var root = Root();
        var sink = Sink("SWUNG");
        var rot = Part<ObjectRotate>("rot", 0, 0, null, o => { o.linear = true; o.loop = true; o.startOnAwake = true; });
        var scale = Part<ObjectScale>("scale", 0, 0, null, o => { o.scaleTo = 2; o.startOnAwake = true; });
        var shake = Part<ObjectShaker>("shake", 0, 0, null, o => { o.angleMax = 30; o.linear = true; o.dir = 1; o.startOnAwake = true; });
        var osc = Part<ObjectOscillator>("osc", 0, 0, root, o => { o.maxDY = 0; o.oscillNum = 1; o.dir = 1; o.startOnAwake = true; o.messageOnFinish = "SWUNG"; });
        var idle = Part<ObjectShaker>("idle", 0, 0, root, o => { o.messageToStop = "STILL"; o.transform.localRotation = Quaternion.Euler(0, 0, 20); });
        ObjBase.SendMessageDown("STILL");   // not started: keeps its rotation
        Assert.Equal(20f, Z(idle.transform), 3);
        // After a quarter second the linear looping turn is near 90 degrees, the scale is halfway
        // from 1 to 2, the shake with dir 1 has turned to near -30 (hence Z), and the oscillator
        // is near x 15.
        EngineHost.Run(0.25f);
        Assert.InRange(Z(rot.transform), 80f, 100f);
        Assert.InRange(scale.transform.localScale.x, 1.4f, 1.6f);
        Assert.InRange(Z(shake.transform), -32f, -24f);
        Assert.InRange(X(osc), 13f, 17f);
        // By 1.3 s the turn has looped on and stays mid-range, while scale, shake and oscillation
        // are each back at rest, and the oscillator, with oscillNum 1, has sent SWUNG once.
        EngineHost.Run(1.05f);
        Assert.InRange(Z(rot.transform), 60f, 120f);
        Assert.Equal(Vector3.one, scale.transform.localScale);
        Assert.Equal(0f, Z(shake.transform), 3);
        Assert.Equal(Vector3.zero, osc.transform.localPosition);
        Assert.Equal(new[] { "SWUNG" }, sink.Triggers);
        Assert.Equal(new[] { "SWUNG" }, EngineHost.PlayedClips);
    }

    [Fact]
    public void FollowersTrackTheirTarget()
    {
        var target = Obj("target").transform;
        var follow = Part<ObjectFollow>("follow", 10, 10, null, o => {
            o.objectFollow = target.gameObject; o.moveRate = new Vector3(0.5f, 1, 0); o.fadeRate = new Vector3(0.005f, 0, 0);
            o.gameObject.AddComponent<SpriteRenderer>();
        });
        var scaled = Part<ObjectFromToScale>("scaled", 0, 0, null, o => { o.target = Obj("scaleTarget", null, 100).transform; o.target.localScale = Vector3.one * 0.5f; });
        var core = Obj("core").transform;
        var tile = Part<ObjectTile>("tile", 0, 0, null, o => { o.core = core.gameObject; o.size = new Vector2(100, 0); });
        EngineHost.Step();
        target.position = new Vector3(100, 20, 0);
        scaled.transform.position = new Vector3(50, 0, 0);
        core.position = new Vector3(120, 0, 0);
        EngineHost.Step();
        // The target moved by (100, 20); the expected numbers match move rate (0.5, 1) applied
        // from (10, 10): 10 + 0.5 * 100 = 60 and 10 + 1 * 20 = 30, and fade rate 0.005 on x gives
        // alpha 1 - 0.005 * 100 = 0.5.
        Assert.Equal(new Vector3(60, 30, 0), follow.transform.localPosition);
        Assert.Equal(0.5f, ObjBase.GetAlpha(follow.gameObject), 3);
        // Halfway from x 0 to the target at x 100, the scale is halfway from 1 to the target's
        // 0.5, which gives 0.75.
        Assert.Equal(0.75f, scaled.transform.localScale.x, 3);
        // The tile lands on a multiple of its 100 size near the core: a core at 120 gives 100 and
        // a core at -10 gives 0.
        Assert.Equal(100f, X(tile));
        core.position = new Vector3(-10, 0, 0);
        EngineHost.Step();
        Assert.Equal(0f, X(tile));
    }

    [Fact]
    public void ListShowsOneChildAndMessageItemsForTheirTime()
    {
        // Only m carries a message and a one-second duration; a and b use -1.
        var list = Part<ObjectList>("list", 0, 0, Root(), l => l.objects = new[] { "a", "b", "m" }
            .Select(n => new ObjectList_Item { obj = Obj(n, l.transform), message = n == "m" ? "SHOW" : null, duration = n == "m" ? 1 : -1 }).ToList());
        var kids = Enumerable.Range(0, 3).Select(i => list.transform.GetChild(i).gameObject).ToArray();
        var other = Obj("other", list.transform);
        EngineHost.Step();
        // After the first step exactly one of a and b is shown; m and the child that is not in the
        // list stay hidden.
        var shown = kids.Take(2).Single(g => g.activeSelf);
        Assert.False(kids[2].activeSelf || other.activeSelf);
        EngineHost.Run(3f);
        // Three seconds on, the same item is still the one shown.
        Assert.True(shown.activeSelf);
        // SHOW makes m the only shown item; after its one second it is hidden and a single item is
        // shown again.
        ObjBase.SendMessageDown("SHOW");
        Assert.Equal(new[] { kids[2] }, kids.Where(g => g.activeSelf));
        EngineHost.Run(1.1f);
        Assert.Single(kids, g => g.activeSelf);
        Assert.False(kids[2].activeSelf);
    }

    [Fact]
    public void SnowFallFillsUpToCountWithFallingTurningFlakes()
    {
        // One child flake is placed under the snow part before it starts, with a count of five.
        var snow = Part<SnowFall>("snow", 0, 0, null, s => { s.count = 5; Obj("flake", s.transform); }).transform;
        EngineHost.Run(0.1f);
        var flakes = Enumerable.Range(0, snow.childCount).Select(i => snow.GetChild(i)).ToList();
        // After 0.1 s the part holds exactly five children, each with a looping move and a
        // rotation.
        Assert.Equal(5, flakes.Count);
        Assert.All(flakes, f => Assert.True(f.GetComponent<ObjectMoveTo>().loop && f.GetComponent<ObjectRotate>() != null));
        var ys = flakes.Select(f => f.localPosition.y).ToList();
        EngineHost.Run(0.5f);
        // Every flake's y has changed half a second later, so all of them are falling.
        Assert.All(flakes, f => Assert.NotEqual(ys[flakes.IndexOf(f)], f.localPosition.y));
    }

    [Fact]
    public void SpriteFramesGoThereAndBackAndAnimationSpeedFollowsMovement()
    {
        var frames = Part<AnimatedSpriteRenderer>("spr", 0, 0, null, a => {
            a.image = a.gameObject.AddComponent<Image>();
            a.caders = new[] { "s0", "s1", "s2" }.Select(EngineHost.MakeSprite).ToArray();
            a.delay = a.caderDelay = a.lastCaderDelay = 0.1f;
        });
        var walk = Part<Animation>("walker", 0, 0, null, a => { a.clip = EngineHost.MakeAnimationClip("walk", 1); a.gameObject.AddComponent<ObjectAnimatorOnMove>(); });
        var seen = new List<string>();
        // Each step moves the walker by one unit and records the frame name whenever it changes.
        for (int i = 0; i < 30; i++) {
            EngineHost.Step();
            walk.transform.localPosition += new Vector3(1, 0, 0);
            if (seen.LastOrDefault() != frames.image.sprite.name) seen.Add(frames.image.sprite.name);
        }
        // The frames run there and back without repeating the end frames: s0, s1, s2, s1, s0, s1.
        Assert.Equal(new[] { "s0", "s1", "s2", "s1", "s0", "s1" }, seen.Take(6));
        EngineHost.Step();
        // The step right after the last one-unit move reads a walk speed of 30; after the walker
        // stops moving, the speed drops to 0.
        Assert.Equal(30f, walk["walk"].speed, 1);
        // Stop holds whatever sprite is shown at that moment, so half a second later the same
        // sprite is still shown.
        frames.Stop();
        EngineHost.Step();
        var held = frames.image.sprite;
        EngineHost.Run(0.5f);
        Assert.Same(held, frames.image.sprite);
        Assert.Equal(0f, walk["walk"].speed);
    }

    [Fact]
    public void OutFlyAndSfxFadeAndFinish()
    {
        var coin = Obj("coin");
        coin.AddComponent<SpriteRenderer>();
        GameObject got = null;
        Vector3 at = Vector3.zero;
        // The coin flies to x 100 over 0.5 s; the callback keeps the object it gets and where that
        // object is when called.
        OutFly.Go(coin, new Vector3(100, 0, 0), 0.5f, g => { got = g; at = g.transform.position; });
        var sfx = Part<SFX>("puff", 0, 0, null, s => {
            s.gameObject.AddComponent<Animation>().clip = EngineHost.MakeAnimationClip("puff", 0.5f);
            s.gameObject.AddComponent<SpriteRenderer>();
            s.fade = true;
            s.onActivateAudio = Clip("poof");
        });
        // Alpha starts low so the test can see Activate bring it back to nearly full before the
        // fade.
        ObjBase.SetAlpha(sfx.gameObject, 0.2f);
        sfx.Activate();
        EngineHost.Run(0.25f);
        // At 0.25 s, half the flight, the coin is near x 50 and already fading.
        Assert.InRange(X(coin.transform), 40f, 60f);
        Assert.True(ObjBase.GetAlpha(coin) < 1f && ObjBase.GetAlpha(sfx.gameObject) > 0.9f);
        Assert.True(sfx.GetComponent<Animation>()["puff"].time > 0f);
        EngineHost.Run(0.4f);
        // After 0.65 s the callback has run with the coin at its target, the coin is destroyed,
        // the effect has faded to 0 and its sound has played once.
        Assert.Same(coin, got);
        Assert.Equal(new Vector3(100, 0, 0), at);
        Assert.True(coin == null);
        Assert.Equal(0f, sfx.GetAlpha());
        Assert.Equal(new[] { "poof" }, EngineHost.PlayedClips);
    }

    [Fact]
    public void SegmentsCoverTheViewAndEndWithTheLastAtItsDistance()
    {
        var strip = Obj("strip", null, 500).transform; // off the origin: distances count from its first segment
        var view = Obj("view", null, 500).transform;
        var segs = strip.gameObject.AddComponent<SegmentsController>();
        segs.viewport = view;
        segs.segsProtos = new List<GameObject> { Obj("proto", strip) };
        segs.segFirst = Obj("first", strip);
        segs.segLast = Obj("last", strip);
        segs.distance = 3000;
        System.Func<float[]> xs = () => Enumerable.Range(0, strip.childCount).Select(i => strip.GetChild(i))
            .Where(t => t.gameObject.activeSelf).Select(t => t.localPosition.x).OrderBy(x => x).ToArray();
        EngineHost.Step();
        // Segments sit every 1024 units around the view, from -2048 to 2048 local to the strip.
        Assert.Equal(new float[] { -2048, -1024, 0, 1024, 2048 }, xs());
        Assert.False(segs.IsSesComplete());
        // The view at world x 3500 is 3000 past the strip at 500, which equals distance.
        view.position = new Vector3(3500, 0, 0);
        EngineHost.Step();
        Assert.True(segs.IsSesComplete());
        // The strip now ends with segLast at 3072, the first multiple of 1024 at or past the 3000
        // distance, and the segments at -2048 and -1024 are no longer active.
        Assert.Equal(new float[] { 0, 1024, 2048, 3072 }, xs());
        Assert.Equal(3072f, X(segs.segLast.transform));
        // A further step leaves it complete.
        EngineHost.Step();
        Assert.True(segs.IsSesComplete());
    }

    [Fact]
    public void EdgePartsSitOnTheScreenEdges()
    {
        Cam();
        var topRight = Part<ObjectOnSide>("topRight", 0, 0, null, o => { o.alignX = ObjectOnSide.AlignX.RIGHT; o.alignY = ObjectOnSide.AlignY.TOP; });
        var bottomLeft = Part<ObjectOnSide>("bottomLeft", 0, 0, null, o => { o.alignX = ObjectOnSide.AlignX.LEFT; o.alignY = ObjectOnSide.AlignY.BOTTOM; });
        var banner = Obj("banner").AddComponent<ObjectUpperBanner>();
        EngineHost.Step();
        // Each part sits on its screen corner, half the view each way from the centre.
        Assert.Equal(new Vector3(512, 384, 0), topRight.transform.localPosition);
        Assert.Equal(new Vector3(-512, -384, 0), bottomLeft.transform.localPosition);
        Assert.Equal(-364f, banner.transform.position.y, 3);   // no banner: 20 above the bottom
        // Halving the orthographic size to 192 moves the bottom edge to -192, so the banner goes
        // to -172, still 20 above it.
        Camera.main.orthographicSize = 192;
        EngineHost.Step();
        Assert.Equal(-172f, banner.transform.position.y, 3);
    }

    [Fact]
    public void PieceFallsFasterLeansWithTiltAndFinishesAtItsBase()
    {
        // In portrait, a sideways acceleration makes the falling piece lean toward positive x.
        EngineHost.DeviceOrientation = DeviceOrientation.Portrait;
        EngineHost.Acceleration = new Vector3(1, 0, 0);
        var piece = Part<ObjectFallSimple>("piece", 0, 0, null, p => p.lifeTime = 1);
        int id = piece.gameObject.GetInstanceID(), killed = 0;
        Vector3 at = Vector3.one;
        piece.onKillAction = i => { killed = i; at = piece.transform.position; };
        EngineHost.Run(0.25f);
        float y1 = piece.transform.position.y;
        EngineHost.Run(0.25f);
        // Its drop more than doubles between 0.25 s and 0.5 s, so it speeds up as it falls.
        Assert.True(y1 < 0 && piece.transform.position.y < 2 * y1);
        Assert.InRange(X(piece), 15f, 30f);
        EngineHost.Run(0.6f);
        // Past its one-second life, the kill callback got the piece's own instance id, the piece
        // was back at the origin when the callback ran, and it is destroyed.
        Assert.Equal(id, killed);
        Assert.Equal(Vector3.zero, at);
        Assert.True(piece == null);
    }

    [Fact]
    public void BurstPiecesFlyAndComeBackWhenNotKilled()
    {
        Cam();
        var scene = Obj("scene").transform;
        var boom = Part<ObjectExplosionChilds>("boom", 0, 0, scene, e => {
            e.killOnExplode = false;
            e.audioAction = Clip("boom");
            // Two hidden pieces sit at local x -30 and 30 under the burst part.
            for (int i = 0; i < 2; i++) Obj("piece" + i, e.transform, i * 60 - 30).SetActive(false);
        });
        var pieces = new[] { boom.transform.GetChild(0), boom.transform.GetChild(1) };
        TouchObject.InitTouchObjectController();
        // A tap at the screen centre bursts the part: its pieces are shown, moved under the scene
        // and falling.
        Tap(Scr(0, 0));
        EngineHost.Run(0.2f);
        Assert.All(pieces, p => Assert.True(p.gameObject.activeSelf && p.parent == scene && p.position.y < -1));
        // Each piece turns either way at 0.5 to 1 times 0.02 * pieceSpeed: 5 to 10 degrees a second at 500.
        float[] z = pieces.Select(p => p.eulerAngles.z).ToArray();
        EngineHost.Step();
        // Adding 540, taking mod 360 and subtracting 180 wraps each angle change to -180 to 180
        // before dividing by the frame time, so crossing 0 or 360 still reads as a small turn.
        Assert.All(pieces.Select((p, i) => Mathf.Abs((p.eulerAngles.z - z[i] + 540) % 360 - 180) / Time.deltaTime), s => Assert.InRange(s, 5f, 10f));
        // The burst part itself is scaled to zero while its pieces fly.
        Assert.Equal(Vector3.zero, boom.transform.localScale);
        // With killOnExplode false the part survives, and half a second later its pieces are
        // hidden and back at world x -30 and 30.
        EngineHost.Run(0.5f);
        Assert.True(boom != null);
        Assert.All(pieces, p => Assert.False(p.gameObject.activeSelf));
        Assert.Equal(new[] { new Vector3(-30, 0), new Vector3(30, 0) }, pieces.Select(p => p.position));
    }

    [Fact]
    public void CatcherCatchesTaggedItemsHidesOnTapAndShowsAgain()
    {
        Cam();
        var catcher = Part<ObjectCatcher>("catcher", 0, 0, null, c => { c.anime = c.gameObject.AddComponent<Animator>(); c.timeUnhide = 0.5f; });
        var ball = Obj("snowball", null, 1000).AddComponent<BoxCollider>();
        ball.gameObject.tag = "ITEM";
        TouchObject.InitTouchObjectController();
        // The stick has no ITEM tag and is ignored; the tagged ball is caught.
        EngineHost.RaiseCollision(catcher.gameObject, Obj("stick", null, 1000).AddComponent<BoxCollider>());
        EngineHost.RaiseCollision(catcher.gameObject, ball);
        // A tap hides the catcher, and a catch while hidden gives no trigger; after 0.6 s, past
        // the 0.5 s unhide time, it shows and catches again.
        Tap(Scr(0, 0));
        EngineHost.RaiseCollision(catcher.gameObject, ball);
        EngineHost.Run(0.6f);
        EngineHost.RaiseCollision(catcher.gameObject, ball);
        Assert.Equal(new[] { "catch", "hide", "show", "catch" }, catcher.anime.Triggers);
    }

    [Fact]
    public void BodiesArePushedByTapsOnceTillTheyLandAndByAcceleration()
    {
        Cam();
        var rocket = Part<Rigidbody>("rocket", 1000, 0, null, r => { r.useGravity = false; r.gameObject.AddComponent<Acceleration>().acceleration = new Vector3(0, 10, 0); });
        // An upward acceleration of 10 for one second gives a speed near 10.
        EngineHost.Run(1f);
        Assert.InRange(rocket.velocity.y, 9.5f, 10.1f);
        var ball = Part<ObjectOnTap>("ball", 0, 0, null, t => {
            t.impulse = new Vector3(0, 5, 0); t.animatorTrigger = "hop";
            t.gameObject.AddComponent<Animator>();
            t.gameObject.AddComponent<Rigidbody>().useGravity = false;
        });
        var body = ball.GetComponent<Rigidbody>();
        TouchObject.InitTouchObjectController();
        // Only the first of these two taps pushes, because the impulse is blocked until the body
        // collides; every tap still fires the hop trigger.
        Tap(Scr(0, 0));
        Tap(Scr(0, 0));
        Assert.Equal(5f, body.velocity.y, 3);
        // The collision lifts the block, so the next tap adds 5 more, for 10.
        EngineHost.RaiseCollision(ball.gameObject, rocket.GetComponent<Collider>());
        Tap(Scr(0, 0));
        EngineHost.Step();
        Assert.Equal(10f, body.velocity.y, 3);
        Assert.Equal(new[] { "hop", "hop", "hop" }, ball.GetComponent<Animator>().Triggers);
        // Not blocked until a collision: every tap pushes.
        ball.blockImpulseUntilCollide = false;
        // With the block off, each of the two taps adds 5, for 20.
        Tap(Scr(0, 0));
        Tap(Scr(0, 0));
        EngineHost.Step();
        Assert.Equal(20f, body.velocity.y, 3);
    }

    [Fact]
    public void SoundPartsPlayAsSet()
    {
        var bell = Part<ObjectCollisionSound>("bell", 0, 0, null, b => b.items = new List<ObjectCollisionSound_Item> {
            new ObjectCollisionSound_Item { tag = "ROCK", sounds = new List<AudioClip> { Clip("ding") } } });
        var rock = Obj("rock", null, 1000).AddComponent<BoxCollider>();
        rock.gameObject.tag = "ROCK";
        // The untagged wood makes no sound; only the ROCK collision plays ding.
        EngineHost.RaiseCollision(bell.gameObject, Obj("wood", null, 1000).AddComponent<BoxCollider>());
        EngineHost.RaiseCollision(bell.gameObject, rock);
        Assert.Equal(new[] { "ding" }, EngineHost.PlayedClips);
        var player = Part<ObjectAudioPlayer>("radio", 0, 0, null, p => {
            p.gameObject.AddComponent<AudioSource>(); p.clips = new List<AudioClip> { Clip("a"), Clip("b") }; p.startOnAwake = true; });
        var set = new AudioClipSet { objBase = Obj("owner").AddComponent<ObjBase>(), audioClips = new[] { Clip("x", 1), Clip("y", 1) } };
        // Three Play calls on the set, with the player started and stopped in between, leave a, b,
        // x and y each once among the played clips.
        set.Play();
        set.Play();
        EngineHost.Run(0.6f);
        player.Stop();
        EngineHost.Run(0.6f);
        set.Play();
        Assert.Equal("a b ding x y", string.Join(" ", EngineHost.PlayedClips.OrderBy(c => c)));
        Assert.False(player.GetComponent<AudioSource>().isPlaying);
        // Stop on the set stops the audio of the ObjBase it belongs to.
        set.Stop();
        Assert.False(set.objBase.IsAudioPlaying());
        // A player with no AudioSource, switched off and on while sounds are muted, plays once they are back.
        ObjBase.mute = true;
        var bare = Part<ObjectAudioPlayer>("bird", 0, 0, null, p => { p.clips = new List<AudioClip> { Clip("tweet") }; p.startOnAwake = true; });
        bare.gameObject.SetActive(false);
        bare.gameObject.SetActive(true);
        ObjBase.mute = false;
        EngineHost.Run(0.6f);
        Assert.Contains("tweet", EngineHost.PlayedClips);
    }

    [Fact]
    public void InterfacePartsShowWhatTheyAreSet()
    {
        Root();
        EngineHost.Version = "2.3";
        var md = Obj("money").AddComponent<MoneyDisplay>();
        var texts = new[] { "ingame", "real", "special" }.Select(n => Layout.Text(md.transform, n)).ToArray();
        md.textIngame = texts[0]; md.textReal = texts[1]; md.textSpecial = texts[2];
        md.signIngame = Obj("coin", md.transform);
        System.Func<string> shown = () => string.Join(" ", texts.Select(t => t.gameObject.activeSelf ? t.text : "-")) + (md.signIngame.activeSelf ? " $" : "");
        // Real money is not set, so its text is hidden; the coin sign shows along with the in-game
        // amount.
        md.Set(new Money { ingame = 5, special = 2 });
        Assert.Equal("5 - 2 $", shown());
        // SetIngame shows only the in-game text and the sign.
        md.SetIngame(7);
        Assert.Equal("7 - - $", shown());
        // Null money hides every text and the sign.
        md.Set(null);
        Assert.Equal("- - -", shown());

        var vm = Obj("version").AddComponent<VersionMonitor>();
        vm.text = Layout.Text(vm.transform, "label");
        var btn = Obj("button").AddComponent<Button>();
        var label = Layout.Text(btn.transform, "label");
        label.color = Color.white;
        var helper = btn.gameObject.AddComponent<UTNotifications.ButtonHelper>();
        EngineHost.Step();
        // The version text starts hidden; each tap toggles it, showing 1.0 and the EngineHost
        // version 2.3.
        Assert.False(vm.text.gameObject.activeSelf);
        vm.OnTap();
        Assert.True(vm.text.gameObject.activeSelf && vm.text.text == "1.0 : 2.3");
        vm.OnTap();
        Assert.False(vm.text.gameObject.activeSelf);
        // While the button is not interactable, its label takes the helper's disabled colour, and
        // it gets its white back once the button is interactable again.
        btn.interactable = false;
        EngineHost.Step();
        Assert.Equal(helper.DisabledColor, label.color);
        btn.interactable = true;
        EngineHost.Step();
        Assert.Equal(Color.white, label.color);
    }

    [Fact]
    public void GafSceneGoesBackToMainOnMouseRelease()
    {
        Obj("gaf").AddComponent<GAFSceneController>();
        // Each tap is a press and release of the mouse; after two controllers and two taps, Main
        // has been opened only once.
        Tap(Scr(0, 0));
        Obj("gaf2").AddComponent<GAFSceneController>();
        Tap(Scr(0, 0));
        Assert.Equal(new[] { "Main" }, EngineHost.OpenedScenes);
    }
}
