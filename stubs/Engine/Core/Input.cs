// Stand-in for the Unity engine (UnityEngine): Input as set by the host (mouse, touches, keys, sensors, location).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, KeypadEnter = 271, UpArrow = 273, DownArrow = 274,
        RightArrow = 275, LeftArrow = 276, Home = 278, Menu = 319
    }

    /// <summary>
    /// LandscapeLeft is 2 here but 3 in Unity, which also has PortraitUpsideDown and further
    /// members, so stored or cast numbers differ.
    /// </summary>
    public enum DeviceOrientation { Unknown, Portrait, LandscapeLeft }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public class Compass
    {
        internal Compass() { }

        public bool enabled { get; set; }
        public float trueHeading { get { return Input.heading; } }
    }

    public class LocationService
    {
        internal LocationService() { }

        public bool isEnabledByUser { get { return Input.locationEnabled; } }
        public LocationServiceStatus status { get { return Input.locationStatus; } }

        // Running (or the host's choice) when the user has enabled location, else Failed.
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            // The status changes at once, with none of the Initializing period Unity passes
            // through, unless the host sets LocationStartStatus to Initializing.
            Input.locationStatus = Input.locationEnabled ? Input.locationStartStatus : LocationServiceStatus.Failed;
        }
    }

    public static class Input
    {
        static Vector2 hostMouse;
        static bool hostHeld, held, down, up;
        static readonly List<Touch> touchList = new List<Touch>();
        static bool touchesFresh;
        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static Vector3 frameMouse;
        internal static Vector3 accel;
        internal static DeviceOrientation orientation;
        internal static float heading;
        internal static bool locationEnabled;
        internal static LocationServiceStatus locationStatus, locationStartStatus = LocationServiceStatus.Running;
        static Compass compassObj = new Compass();
        static LocationService locationObj = new LocationService();

        public static Vector3 mousePosition { get { return frameMouse; } }
        /// <summary>
        /// Only button 0 is tracked: buttons 1 and 2 always read false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static Vector3 acceleration { get { return accel; } }
        public static DeviceOrientation deviceOrientation { get { return orientation; } }
        public static Compass compass { get { return compassObj; } }
        public static LocationService location { get { return locationObj; } }

        internal static void SetMouse(Vector2 pos, bool isDown) { hostMouse = pos; hostHeld = isDown; }

        internal static void SetTouches(Touch[] list) { touchList.Clear(); touchList.AddRange(list); touchesFresh = true; }

        internal static void PressKey(KeyCode key) { pendingKeys.Add(key); }

        // Input for the frame about to run: what the host set before it.
        internal static void BeginFrame()
        {
            frameMouse = hostMouse;
            down = hostHeld && !held;
            up = !hostHeld && held;
            held = hostHeld;
            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            if (!touchesFresh) AgeTouches();
            touchesFresh = false;
        }

        // Touches a frame has seen age unless the host sets new ones: Ended/Canceled ones go, Began/Moved become Stationary.
        static void AgeTouches()
        {
            touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touchList.Count; i++)
            {
                Touch t = touchList[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                touchList[i] = t;
            }
        }

        internal static void Reset()
        {
            hostMouse = Vector2.zero; frameMouse = Vector3.zero;
            hostHeld = held = down = up = false;
            touchList.Clear(); touchesFresh = false; pendingKeys.Clear(); keysDown.Clear();
            accel = Vector3.zero; orientation = DeviceOrientation.Unknown; heading = 0;
            locationEnabled = false;
            locationStatus = LocationServiceStatus.Stopped;
            locationStartStatus = LocationServiceStatus.Running;
            compassObj = new Compass();
            locationObj = new LocationService();
        }
    }
}
