/*
 * Adapts the Unity Ads SDK to the BANNER rewarded-video calls: init starts the SDK where it is
 * supported, and showRewardedVideo plays an ad without a placement id and reports the outcome
 * through the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
	
public class BannerUnityAds : BANNER {
    private Action<int> onShowComplete = null;

    public override void init(string game_id) {
        if (Advertisement.isSupported) {
            Advertisement.Initialize(game_id);
        }

    }

    public override bool hasRewardedVideo() {
        return Advertisement.IsReady();
    }

    public override void showRewardedVideo(Action<int> onComplete) {
        if (hasRewardedVideo()) {
            onShowComplete = onComplete;
            ShowOptions so = new ShowOptions { 
                resultCallback = HandleShowResult
            };
            Advertisement.Show(null, so);
        } else if (onComplete != null) {
            onComplete(-1);
        }
    }

    /// <summary>
    /// Finished maps to 1, while Skipped and Failed both leave -1. The callback is cleared after
    /// one use so a later result can't reach an earlier caller.
    /// </summary>
    private void HandleShowResult(ShowResult result) {
        int res = -1;
        switch (result) {
            case ShowResult.Finished: 
                res = 1;
                FLURRY.sendEvent("UnityAdsVideo", "complete");
            break;
            case ShowResult.Skipped: 
                FLURRY.sendEvent("UnityAdsVideo", "skipped");
            break;
            case ShowResult.Failed:
                FLURRY.sendEvent("UnityAdsVideo", "failed");
                res = -1;
            break;
            
        }
        if (onShowComplete != null) {
            onShowComplete(res);
        }
        onShowComplete = null;
    }

    public override string Name {
        get {
            return "UnityAds";
        }
    }
}
