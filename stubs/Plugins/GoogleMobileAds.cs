// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api, pre-v6 API): every ad request fails with "No fill" on a later frame.
using System;
using System.Collections;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request)
        {
            // Unlike the real plug-in, which requests an ad from the network, this stub always
            // answers one frame later with OnAdFailedToLoad and "No fill", so OnAdLoaded,
            // OnAdOpening and OnAdClosed are never raised.
            AdFrames.Later(() => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }));
        }

        public void Show() { }
        public void Hide() { }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            AdFrames.Later(() => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }));
        }

        /// <summary>
        /// Always false here, since no ad ever loads.
        /// </summary>
        public bool IsLoaded() { return false; }
        public void Show() { }
    }

    /// <summary>Runs the ad answers on a later engine frame, from a coroutine on its own object.</summary>
    internal class AdFrames : MonoBehaviour
    {
        private static AdFrames runner;

        public static void Later(Action answer)
        {
            if (runner == null)
            {
                var go = new GameObject("GoogleMobileAds (stand-in)");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<AdFrames>();
            }
            runner.StartCoroutine(NextFrame(answer));
        }

        private static IEnumerator NextFrame(Action answer)
        {
            yield return null;
            answer();
        }
    }
}
