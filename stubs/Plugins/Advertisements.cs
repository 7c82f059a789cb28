// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements, legacy API): not supported here, never ready; Show answers Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return false; } }

        public static bool IsReady() { return false; }

        public static void Initialize(string gameId) { }

        /// <summary>No video can be shown: answers Failed at once.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(ShowResult.Failed);
        }
    }
}
