// Stand-in for the Unity engine (UnityEngine): Application, Screen and Resources (host settings, Resources folder, registered prefabs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English, Russian
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1024 by 768 and 160 dpi unless the host calls EngineHost.SetScreen, whereas
        /// Unity reports the real display.
        /// </summary>
        internal static int w = 1024, h = 768;
        internal static float dpiValue = 160;

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        public static float dpi { get { return dpiValue; } }
        /// <summary>
        /// Setting orientation here only stores the value and rotates nothing, unlike Unity, where
        /// it asks the device to turn the screen.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        internal static void Reset()
        {
            w = 1024; h = 768; dpiValue = 160;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Application
    {
        internal static string dataPath;

        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static string version { get; internal set; } = "1.0";
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;

        // The active scene.
        public static string loadedLevelName { get { return SceneManager.active; } }

        // PERSISTENT_DATA_PATH (or the host's choice), else <working directory>/persistent; created on first use.
        public static string persistentDataPath
        {
            get
            {
                // Unity gives a fixed per-platform folder; this stub takes the host's path, then
                // the PERSISTENT_DATA_PATH variable, then <working directory>/persistent, and
                // creates the folder on every read.
                string p = dataPath ?? Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static void LoadLevel(string name) { SceneManager.LoadScene(name, LoadSceneMode.Single); }

        // Recorded in EngineHost.OpenedUrls.
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }

        internal static void Reset()
        {
            dataPath = null;
            platform = RuntimePlatform.LinuxPlayer;
            version = "1.0";
            systemLanguage = SystemLanguage.English;
        }
    }

    public class TextAsset : Object
    {
        byte[] data;

        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>();
        static readonly string[] extensions = { "xml", "txt", "json", "bytes" };

        // An object the host registered under that path, else a TextAsset from the Resources folder next to
        // the program (<path>.xml/.txt/.json/.bytes), else null.
        public static Object Load(string path)
        {
            Object o;
            if (registered.TryGetValue(path, out o) && o != null) return o;
            TextAsset t;
            if (texts.TryGetValue(path, out t)) return t;
            foreach (string ext in extensions)
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + "." + ext);
                if (!File.Exists(file)) continue;
                t = new TextAsset(File.ReadAllBytes(file));
                t.name = Path.GetFileName(path);
                texts[path] = t;
                return t;
            }
            return null;
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already done, unlike Unity, which frees
        /// unreferenced assets in the background.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }

        internal static void Reset() { registered.Clear(); texts.Clear(); }
    }
}
