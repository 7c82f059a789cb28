// Stand-in for the Unity engine (UnityEngine): EngineHost, the host's control of the stand-in (frames, reset, input, settings, scenes, prefabs, log).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Every Debug line ("[Log] msg", "[Warning] msg", "[Error] msg").
        public static readonly List<string> Log = new List<string>();
        // Application.OpenURL calls.
        public static readonly List<string> OpenedUrls = new List<string>();
        // Scene names requested by SceneManager.LoadScene/LoadSceneAsync and Application.LoadLevel.
        public static readonly List<string> OpenedScenes = new List<string>();

        internal static void AddLog(string line)
        {
            lock (Log)
            {
                Console.WriteLine(line);
                Log.Add(line);
            }
        }

        static partial void ResetMedia();

        // ---- frames

        // One frame: time advances; Start for new components; physics; Update; EngineFrame; coroutines;
        // then the destroys and scene loads of the frame.
        public static void Step(float dt = 1f / 30f)
        {
            Input.BeginFrame();
            Time.frameCount++;
            Time.deltaTime = dt;
            World.timeD += dt;
            Time.time = (float)World.timeD;
            World.StartPhase();
            World.PhysicsPhase(dt);
            World.UpdatePhase();
            World.EngineFramePhase();
            WaitForRequests(); // a frame sees the requests started so far as finished, so runs are repeatable
            Coroutines.Resume();
            World.ProcessDestroys();
            SceneManager.ProcessLoads();
        }

        public static void Run(float seconds, float dt = 1f / 30f)
        {
            int n = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < n; i++) Step(dt);
        }

        // Steps until cond() is true (checked before the first frame and after each); false if maxSeconds pass first.
        public static bool RunUntil(Func<bool> cond, float maxSeconds = 10f, float dt = 1f / 30f)
        {
            if (cond()) return true;
            int n = (int)Math.Ceiling(maxSeconds / dt - 1e-4);
            for (int i = 0; i < n; i++)
            {
                Step(dt);
                if (cond()) return true;
            }
            return false;
        }

        // Destroys every object at once and clears all stand-in state: scenes, layouts, resources, input,
        // log, time, screen and platform settings, Random seed 0; then the media state.
        public static void Reset()
        {
            World.Clear();
            Time.time = 0; Time.deltaTime = 0; Time.frameCount = 0;
            SceneManager.Reset();
            Resources.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
            Camera.ResetCurrent();
            Physics.Reset();
            Random.InitState(0);
            OpenedUrls.Clear();
            OpenedScenes.Clear();
            ResetMedia();
            lock (Log) Log.Clear();
        }

        // Sends OnApplicationPause(paused) to every MonoBehaviour.
        public static void Pause(bool paused) { World.Broadcast("OnApplicationPause", paused); }

        // Sends OnApplicationQuit to every MonoBehaviour.
        public static void Quit() { World.Broadcast("OnApplicationQuit"); }

        // ---- input (read by the game in the frames that follow)

        // Mouse position and button 0; GetMouseButtonDown/Up come from the change between frames.
        public static void SetMouse(Vector2 pos, bool down) { Input.SetMouse(pos, down); }

        // The touches of the next frame; in later frames (unless set again) Ended/Canceled touches go and Began/Moved become Stationary.
        public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }

        public static Touch MakeTouch(int fingerId, Vector2 pos, TouchPhase phase, Vector2 delta = default(Vector2))
        {
            return new Touch { fingerId = fingerId, position = pos, phase = phase, deltaPosition = delta };
        }

        // GetKeyDown(key) is true during the next frame only.
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        public static Vector3 Acceleration { get { return Input.accel; } set { Input.accel = value; } }
        public static DeviceOrientation DeviceOrientation { get { return Input.orientation; } set { Input.orientation = value; } }
        public static float CompassHeading { get { return Input.heading; } set { Input.heading = value; } }
        // Input.location.isEnabledByUser (default false).
        public static bool LocationEnabledByUser { get { return Input.locationEnabled; } set { Input.locationEnabled = value; } }
        // The status Input.location.Start gives when enabled by the user (default Running).
        public static LocationServiceStatus LocationStartStatus { get { return Input.locationStartStatus; } set { Input.locationStartStatus = value; } }
        // Input.location.status now.
        public static LocationServiceStatus LocationStatus { get { return Input.locationStatus; } set { Input.locationStatus = value; } }

        // ---- settings

        public static void SetScreen(int width, int height, float dpi = 160f) { Screen.w = width; Screen.h = height; Screen.dpiValue = dpi; }
        public static RuntimePlatform Platform { get { return Application.platform; } set { Application.platform = value; } }
        public static string Version { get { return Application.version; } set { Application.version = value; } }
        public static SystemLanguage SystemLanguage { get { return Application.systemLanguage; } set { Application.systemLanguage = value; } }
        // Overrides PERSISTENT_DATA_PATH for Application.persistentDataPath (null: the setting, else <cwd>/persistent).
        public static string PersistentDataPath { get { return Application.dataPath; } set { Application.dataPath = value; } }

        // ---- scenes and resources

        // Called when that scene loads; the objects it makes are the scene's (Awake/OnEnable run after it returns).
        public static void RegisterScene(string name, Action layout) { SceneManager.layouts[name] = layout; }

        // Resources.Load(path) returns obj; a GameObject becomes a prefab template (kept out of the frame loop;
        // Instantiate gives live copies).
        public static void RegisterResource(string path, Object obj)
        {
            GameObject g = obj as GameObject;
            if (g != null) World.MarkAsset(g);
            Resources.registered[path] = obj;
        }

        // A new empty prefab template: components added to it (or to objects parented under it) get no Awake,
        // Update or other callbacks; Instantiate gives live copies.
        public static GameObject NewPrefab(string name)
        {
            GameObject g = new GameObject(name);
            g.isAsset = true;
            return g;
        }

        // ---- physics events (there is no collision solving: the host raises them)

        // Sends OnCollisionEnter(Collision) with other as the collider hit to the MonoBehaviours of target.
        public static void RaiseCollision(GameObject target, Collider other) { Send(target, "OnCollisionEnter", new Collision(other)); }

        // Sends OnTriggerEnter(other) to the MonoBehaviours of target.
        public static void RaiseTrigger(GameObject target, Collider other) { Send(target, "OnTriggerEnter", other); }

        static void Send(GameObject target, string name, object arg)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (Component c in target.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.awoken && !mb.destroyed) World.Invoke(mb, name, arg);
            }
        }
    }
}
