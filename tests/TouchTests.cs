// Touch input through TouchObjectController (mouse and fingers) and the parts it drives.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Tests touch handling by feeding simulated mouse, finger and key input to the engine host,
/// stepping frames, and checking counters, transforms, animator triggers and played clips. Cam
/// makes screen offsets equal world coordinates, so each test can place parts at world positions
/// and press them with Scr offsets of the same numbers. Part builds each collider object while it
/// is inactive, so its setup is in place before activation. Mouse, Tap and Fingers set the input
/// state and advance frames. Root and Sink give parts a message path to send to and a child that
/// records what arrives.
/// </summary>
public class TouchTests : GameTest
{
    // A camera of one world unit per pixel: screen point Scr(x, y) is world point (x, y).
    internal static void Cam()
    {
        // Orthographic size is half the view height in world units, so 384 spans the 768-pixel
        // height implied by Scr at two pixels per... one unit per pixel, as a 1024×768 screen.
        var cam = Layout.Camera();
        cam.orthographicSize = 384;
        // Parts sit at z 0, so the camera at z −10 looks at them from in front.
        cam.transform.position = new Vector3(0, 0, -10);
    }

    /// <summary>
    /// Offsets are measured from the screen centre: Scr(−200, 0) is pixel (312, 384), which the
    /// camera maps to world (−200, 0).
    /// </summary>
    internal static Vector2 Scr(float x, float y) { return new Vector2(512 + x, 384 + y); }

    // An object with a 100-unit collider, set up while inactive (as a scene is loaded) and then activated.
    internal static T Part<T>(string name, float x, float y = 0, Transform parent = null, System.Action<T> setup = null) where T : Component
    {
        var go = new GameObject(name);
        // Components added to an inactive object wait for activation before they wake, so the
        // setup below runs before they do.
        go.SetActive(false);
        go.transform.SetParent(parent);
        go.transform.position = new Vector3(x, y, 0);
        // The box is centred on the object, so a part at x −200 covers −250 to −150.
        go.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
        var part = go.AddComponent<T>();
        if (setup != null) setup(part);
        // Activation comes last, so the components wake with the setup values already set.
        go.SetActive(true);
        return part;
    }

    internal static void Mouse(Vector2 p, bool down, int frames = 1)
    {
        EngineHost.SetMouse(p, down);
        // Each Step is one frame, and the input state set above holds for every one of them.
        for (int i = 0; i < frames; i++) EngineHost.Step();
    }

    /// <summary>
    /// Two frames down, then two frames up, with the pointer at one point throughout.
    /// </summary>
    internal static void Tap(Vector2 p) { Mouse(p, true, 2); Mouse(p, false, 2); }

    /// <summary>
    /// Only the fingers listed are present for that single frame.
    /// </summary>
    static void Fingers(params Touch[] t) { EngineHost.SetTouches(t); EngineHost.Step(); }

    // The game's root (messages go up to it and down to its children), with the content servers kept local.
    internal static Transform Root() { TestEnv.Serve(); ROOT.initROOT(); return ROOT.Root.transform; }

    // A child of the root that, hearing the message, sets a trigger and plays a clip of the message's name.
    internal static Animator Sink(string message)
    {
        var go = new GameObject("sink");
        // The sink is a child of the root, so messages sent down from the root reach it.
        go.transform.SetParent(ROOT.Root.transform);
        var anim = go.AddComponent<Animator>();
        // The item's trigger and clip both take the message's name, so sink.Triggers shows which
        // messages arrived.
        go.AddComponent<AnimatorPlayer>().items = new List<AnimatorPlayerItem> {
            new AnimatorPlayerItem { message = message, trigger = message, audios = new List<AudioClip> { EngineHost.MakeAudioClip(message, 0.2f) } } };
        return anim;
    }

    [Fact]
    public void TapIsAQuickPressAndReleaseOnTheObjectWithoutSliding()
    {
        Cam();
        var a = Part<TouchObject>("a", -200, 0, null, t => t.OnTapEvent = new UnityEvent());
        var b = Part<TouchObject>("b", 200);
        int taps = 0, touches = 0, tapsB = 0;
        a.OnTapEvent.AddListener(() => taps++);
        a.onTouchActionExtern = () => touches++;
        b.onTapActionExtern = () => tapsB++;
        TouchObject.InitTouchObjectController();
        Tap(Scr(-200, 0));
        Assert.Equal(1, taps);
        // A single tap raises the touch action more than once, so only a lower bound is checked.
        Assert.True(touches >= 2);
        Assert.Equal(0, tapsB);
        // Twenty frames down is too long to count as a tap.
        Mouse(Scr(-200, 0), true, 20); Mouse(Scr(-200, 0), false, 2);          // held 0.66 s
        Mouse(Scr(-200, 0), true); Mouse(Scr(-160, 0), true); Mouse(Scr(-200, 0), false, 2); // slid 40 px > 0.2 inch
        Assert.Equal(1, taps);
        // Locks are counted: after two Locks and one UnLock the tap below is still ignored, and
        // only the second UnLock lets taps through again.
        TouchObject.Lock(); TouchObject.Lock(); TouchObject.UnLock();
        Tap(Scr(-200, 0));
        Assert.Equal(1, taps);
        TouchObject.UnLock();
        Tap(Scr(-200, 0));
        Assert.Equal(2, taps);
    }

    [Fact]
    public void OneFingerTapsWhileAnotherHolds()
    {
        Cam();
        var a = Part<TouchObject>("a", -200);
        var b = Part<TouchObject>("b", 200);
        int tapsA = 0, tapsB = 0, touchesB = 0;
        a.onTapActionExtern = () => tapsA++;
        b.onTapActionExtern = () => tapsB++;
        b.onTouchActionExtern = () => touchesB++;
        TouchObject.InitTouchObjectController();
        Fingers(EngineHost.MakeTouch(0, Scr(-200, 0), TouchPhase.Began), EngineHost.MakeTouch(1, Scr(200, 0), TouchPhase.Began));
        // Finger 0 lifts while finger 1 stays down on b.
        Fingers(EngineHost.MakeTouch(0, Scr(-200, 0), TouchPhase.Ended), EngineHost.MakeTouch(1, Scr(200, 0), TouchPhase.Stationary));
        // The tap counts are checked only after time has run.
        EngineHost.Run(0.1f);
        Assert.Equal(1, tapsA);
        Assert.Equal(0, tapsB);
        // b reports touches while its finger is held, but no tap yet.
        Assert.True(touchesB > 0);
        Fingers(EngineHost.MakeTouch(1, Scr(200, 0), TouchPhase.Ended));
        EngineHost.Run(0.1f);
        Assert.Equal(1, tapsB);
    }

    [Fact]
    public void ExtendedObjectPlaysItsClipsInTurn()
    {
        Cam();
        var a = Part<TouchObjectExtended>("a", 0, 0, null, t => t.audioActions = new[] {
            EngineHost.MakeAudioClip("c0", 0.1f), EngineHost.MakeAudioClip("c1", 0.1f), EngineHost.MakeAudioClip("c2", 0.1f) });
        TouchObject.InitTouchObjectController();
        // Three 0.1 s clips cycle in order and wrap to c0 after c2. The expected list holds four
        // entries for five taps.
        for (int i = 0; i < 5; i++) { Tap(Scr(0, 0)); EngineHost.Run(0.3f); }
        Assert.Equal(new[] { "c0", "c1", "c2", "c0" }, EngineHost.PlayedClips);
        // This part is made after the controller was initialised and has no clips, but it still
        // reports its tap.
        var none = Part<TouchObjectExtended>("none", 300, 0, null, t => t.audioActions = new AudioClip[0]);
        int taps = 0;
        none.onTapActionExtern = () => taps++;
        Tap(Scr(300, 0));
        Assert.Equal(1, taps);
    }

    [Fact]
    public void KeyFiresTheTapOrTouchEvent()
    {
        // There is no camera or controller set up here, so only the simulators drive the events.
        var t = Part<TouchObject>("t", 0, 0, null, o => { o.OnTapEvent = new UnityEvent(); o.OnTouchEvent = new UnityEvent(); });
        // This simulator keeps its default type, which the first assertion shows to be a tap.
        var tapKey = t.gameObject.AddComponent<TouchObjectSimulator>();
        tapKey.keyCode = KeyCode.Return;
        var touchKey = t.gameObject.AddComponent<TouchObjectSimulator>();
        touchKey.keyCode = KeyCode.Escape;
        touchKey.touchType = TouchObjectSimulator.TouchType.TOUCH;
        int taps = 0, touches = 0;
        t.OnTapEvent.AddListener(() => taps++);
        t.OnTouchEvent.AddListener(() => touches++);
        EngineHost.PressKey(KeyCode.Return);
        // The tap is checked after 0.2 s, while the touch below is checked after a single frame.
        EngineHost.Run(0.2f);
        Assert.Equal(new[] { 1, 0 }, new[] { taps, touches });
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Step();
        Assert.Equal(new[] { 1, 1 }, new[] { taps, touches });
    }

    [Fact]
    public void HeldPressRepeatsTheDetectorActionUntilReleased()
    {
        Cam();
        var d = Part<TouchDetector>("d", 0);
        int fired = 0;
        d.SetOnDragAction(id => fired++, 0.2f);
        TouchObject.InitTouchObjectController();
        Mouse(Scr(0, 0), true);
        // The pointer-down is called directly, with a raycast that hits the detector itself.
        d.OnPointerDown(new PointerEventData(null) { pointerCurrentRaycast = new RaycastResult { gameObject = d.gameObject } });
        EngineHost.Run(0.1f);
        // Nothing fires within the first 0.1 s.
        Assert.Equal(0, fired);
        EngineHost.Run(0.55f);
        // Over 0.65 s at a 0.2 s interval, two or three firings are allowed, since frame timing
        // varies.
        Assert.True(fired >= 2 && fired <= 3, "fired " + fired);
        Mouse(Scr(0, 0), false, 2);
        int atRelease = fired;
        EngineHost.Run(1f);
        // The action stops on release.
        Assert.Equal(atRelease, fired);
    }

    [Fact]
    public void MousePointerFollowsAndTapsOncePerPress()
    {
        Cam();
        var p = Part<MousePointer>("pointer", 0, 0, null, m => m.anime = m.gameObject.AddComponent<Animator>());
        TouchObject.InitTouchObjectController();
        Mouse(Scr(100, 50), false, 2);
        // The pointer follows the mouse even without a press, and sits at z −9, one unit in front
        // of the camera.
        Assert.Equal(new Vector3(100, 50, -9), p.transform.position);
        Mouse(Scr(100, 50), true, 30);
        Mouse(Scr(100, 50), false, 2);
        Mouse(Scr(100, 50), true, 3);
        // A 30-frame hold and then a 3-frame press each give exactly one "tap" trigger.
        Assert.Equal(new[] { "tap", "tap" }, p.anime.Triggers);
    }

    [Fact]
    public void DragStaysInItsRectGoesBackAndScalesTowardTheTarget()
    {
        Cam();
        var board = new GameObject("board").transform;
        var target = new GameObject("target").transform;
        target.position = new Vector3(400, 0, 0);
        target.localScale = Vector3.one * 0.5f;
        // The drag's parent is the board at the origin, so the assertions read positions relative
        // to the board.
        var drag = Part<ObjectDrag>("drag", 0, 0, board, d => { d.dragDXY = new Vector2(100, 0); d.targetToScale = target; });
        int back = 0;
        drag.onBackAction = id => back = id;
        TouchObject.InitTouchObjectController();
        Mouse(Scr(0, 0), true, 3);
        // The pointer is taken 300 right and 80 up, well past the drag's 100-by-0 range.
        for (int x = 50; x <= 300; x += 50) Mouse(Scr(x, 80), true);
        Mouse(Scr(300, 80), true, 2);
        // The position is held to x 100 and y 0.
        Assert.Equal(new Vector3(100, 0, 0), drag.transform.localPosition);
        // 0.875 equals 1 + (0.5 − 1) × 100/400: a quarter of the way from its own scale to the
        // target's, matching 100 of the 400 units to the target.
        Assert.Equal(0.875f, drag.transform.localScale.x, 3);
        Mouse(Scr(300, 80), false, 3);
        EngineHost.Run(0.5f);
        Assert.Equal(Vector3.zero, drag.transform.localPosition);
        // On release it returns to the start, reports its own instance id to onBackAction, and
        // resets its scale.
        Assert.Equal(drag.gameObject.GetInstanceID(), back);
        Assert.Equal(1f, drag.transform.localScale.x, 3);
    }

    [Fact]
    public void RotorTurnsByFingerWithItsLinkedRotorAndSaysOncePastTheAngle()
    {
        Cam();
        var root = Root();
        var sink = Sink("TURNED");
        var gear = new GameObject("gear");
        // The child arm is added during setup. The assertion below shows the rotor gave it an
        // ObjectRotorChild once it was activated.
        var rotor = Part<ObjectRotor>("rotor", 0, 0, root, r => {
            new GameObject("arm").transform.SetParent(r.transform);
            // The linked rotor is found by its object name, "gear".
            r.linkedNames = new[] { "gear" };
            r.checkRotationAngle = 45;
            r.checkRotationMessage = "TURNED";
        });
        Assert.NotNull(rotor.transform.GetChild(0).GetComponent<ObjectRotorChild>());
        TouchObject.InitTouchObjectController();
        EngineHost.Run(1f);
        // The pointer runs round a 200-unit circle from 0° to 180° in 9° steps, resting on the
        // first point for two frames.
        for (int a = 0; a <= 180; a += 9) Mouse(Scr(200 * Mathf.Cos(a * Mathf.PI / 180), 200 * Mathf.Sin(a * Mathf.PI / 180)), true, a == 0 ? 2 : 1);
        EngineHost.Step();
        Assert.Equal(180f, rotor.transform.eulerAngles.z, 0);
        Assert.Equal(180f, gear.transform.eulerAngles.z, 0);
        // Turning 180°, past the 45° check, sends the message only once.
        Assert.Equal(new[] { "TURNED" }, sink.Triggers);
        // A finger crossing the left side (180 to -180) turns on without a jump.
        var second = Part<ObjectRotor>("second", 0, 0, root, r => { r.checkRotationAngle = 45; r.checkRotationMessage = "TURNED"; });
        Mouse(Scr(0, 0), false, 2);
        // From 157° to 220° in seven 9° steps is 63°. It crosses the point where angles wrap from
        // 180 to −180, yet the turn comes out as a steady 63.
        for (int a = 157; a <= 220; a += 9) Mouse(Scr(200 * Mathf.Cos(a * Mathf.PI / 180), 200 * Mathf.Sin(a * Mathf.PI / 180)), true, a == 157 ? 2 : 1);
        Assert.Equal(63f, second.transform.eulerAngles.z, 0);
        Assert.Equal(new[] { "TURNED", "TURNED" }, sink.Triggers);
    }

    [Fact]
    public void SlidePastItsSizeFiresTheSlideActionAndHides()
    {
        Cam();
        var s = Part<ObjectOnSlideAction>("s", 0, 0, null);
        int slides = 0;
        s.onSlideAction = () => slides++;
        TouchObject.InitTouchObjectController();
        Mouse(Scr(0, 0), true, 2);
        // Moving 90 up and then 60 right stays under the 100-unit size, so nothing fires.
        Mouse(Scr(0, 90), true, 2);
        Mouse(Scr(60, 0), true, 2);
        Assert.Equal(0, slides);
        // One slide fires once while the finger stays; the next is measured from where it fired.
        Mouse(Scr(-110, 0), true, 5);
        Assert.Equal(1, slides);
        s.onSlideHide = true;
        Mouse(Scr(-170, 0), true);
        // −170 is only 60 past −110, where the last slide fired.
        Assert.Equal(1, slides);
        Mouse(Scr(-220, 0), true);
        // −220 is 110 past −110, so it fires again, and with onSlideHide set the object is
        // deactivated.
        Assert.Equal(2, slides);
        Assert.False(s.gameObject.activeSelf);
    }
}
