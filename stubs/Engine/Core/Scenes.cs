// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene loading by name; the host registers the layouts.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public class SceneManager
    {
        internal static readonly List<string> loaded = new List<string>();
        internal static readonly Dictionary<string, Action> layouts = new Dictionary<string, Action>();
        static readonly List<(string, LoadSceneMode, AsyncOperation)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static string active = "";

        public static int sceneCount { get { return loaded.Count; } }

        public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(sceneName, mode); }

        // Done when the scene has loaded at the end of the frame.
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Request(sceneName, LoadSceneMode.Single); }

        static AsyncOperation Request(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost.OpenedScenes.Add(name);
            pending.Add((name, mode, op));
            return op;
        }

        // The loads requested before this point (later ones wait for the next frame). Single unloads every scene object (not prefab templates); the scene's layout then runs with
        // Awake/OnEnable held back until all its objects exist, as when Unity loads a scene.
        internal static void ProcessLoads()
        {
            var requests = pending.ToArray();
            pending.Clear();
            foreach ((string name, LoadSceneMode mode, AsyncOperation op) in requests)
            {
                if (mode == LoadSceneMode.Single)
                {
                    World.DestroyScene();
                    loaded.Clear();
                }
                loaded.Add(name);
                active = name;
                Action layout;
                if (layouts.TryGetValue(name, out layout))
                {
                    World.deferDepth++;
                    try { layout(); }
                    catch (Exception e) { World.LogException(e); }
                    finally { World.deferDepth--; }
                    if (World.deferDepth == 0) World.RefreshAll();
                }
                op.done = true;
                World.ProcessDestroys();
            }
        }

        internal static void Reset() { loaded.Clear(); layouts.Clear(); pending.Clear(); active = ""; }
    }
}
