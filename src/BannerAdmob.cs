/*
 * Wraps the Google Mobile Ads banner and interstitial for the BANNER facade. init creates a bottom
 * SmartBanner and an InterstitialAd only for the non-null ids, then starts the first interstitial
 * load. showBanner requests a banner, and the loaded callback displays it if it is still wanted; a
 * failed load arms the base class retry timer so Update calls refreshAd later. Closing an
 * interstitial or leaving the app through it runs the queued callbacks, sends
 * MESSAGE_INTERSTITIAL_FINISHED and requests the next ad.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using GoogleMobileAds.Api;
	
public class BannerAdmob : BANNER {
    
	/// <summary>
	/// Logging for routine events does nothing; only failures reach OutDebugWarning.
	/// </summary>
	private void OutDebug(object obj) {
	}
	
	private void OutDebugWarning(object obj) {
		Debug.LogWarning(obj);
	}

    private AlignType align;

    private string interstitial_id = null;
    private string banner_id = null;

    private bool visible = false;

	private BannerView bannerView = null;
	private InterstitialAd bannerInterstitial = null;

	private UnityEvent onInterstitialComplete = null;

    /// <summary>
    /// Guarded by initialized, so a second call keeps the first ids and handlers.
    /// </summary>
    public override void init(string app_id, string banner_id, string interstitial_id, AlignType align) {
        if (initialized) {
            return;
        }
        OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.init --- AdMob BANNER INIT: app_id=" + app_id + " banner_id=" + banner_id + " interstitial=" + interstitial_id);

        this.align = align;
        this.interstitial_id = interstitial_id;
        this.banner_id = banner_id;

		// Initialize the Google Mobile Ads SDK.
		MobileAds.Initialize(app_id);
		if (banner_id != null) {
			bannerView = new BannerView(banner_id, AdSize.SmartBanner, AdPosition.Bottom);

			// Called when an ad request has successfully loaded.
			bannerView.OnAdLoaded += OnAdLoaded;
			// Called when an ad request failed to load.
			bannerView.OnAdFailedToLoad += OnAdFailedToLoad;
			// Called when an ad is clicked.
			bannerView.OnAdOpening += OnAdOpening;
			// Called when the user returned from the app after an ad click.
			bannerView.OnAdClosed += OnAdClosed;

		}

		if (interstitial_id != null) {
			bannerInterstitial = new InterstitialAd(interstitial_id);
            bannerInterstitial.OnAdLoaded += HandleOnAdLoaded;
            bannerInterstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
            bannerInterstitial.OnAdOpening += HandleOnAdOpened;
            bannerInterstitial.OnAdClosed += HandleOnAdClosed;
            bannerInterstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;
            requestInterstitial();
		}
		
        initialized = true;
		

	}

	/// <summary>
	/// Loads only when the banner is not already marked visible, so repeated calls don't stack
	/// requests. Clearing lastRequestTime stops the retry timer until the next failure, and the
	/// size is computed before the ad arrives.
	/// </summary>
	public override void showBanner() {
        lastRequestTime = -1f;
      
		if (!visible && bannerView != null) {
			visible = true;
            calcBannerSize();
            AdRequest request = new AdRequest.Builder().Build();
            bannerView.LoadAd(request);
            OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.showBanner ... LoadAd");
		} 

    }

    /// <summary>
    /// Clearing visible also keeps a load still in flight from being displayed, since OnAdLoaded
    /// checks this flag.
    /// </summary>
    public override void hideBanner() {
		visible = false;
		if (bannerView != null) {
			bannerView.Hide();
		}
        OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.hideBanner - BANNER OFF");
    }




	/// <summary>
	/// Turns screen dpi into a scale factor with a fixed divisor; the banner height thresholds
	/// below are multiplied by it.
	/// </summary>
	private static float GetDensity() {
		return Screen.dpi / 164.83f;
	}

	/// <summary>
	/// Picks 32, 50 or 90 scaled units by screen height. For example, at 329.66 dpi the factor is
	/// 2, so a 1280-pixel-high screen falls in the middle band (800 &lt; 1280 &lt;= 1440) and gets
	/// 100 pixels.
	/// </summary>
	private static float getBannerH() {
		float s = GetDensity();

		if (Screen.height <= 400f * s) {
			return 32f * s;
		} else if (Screen.height <= 720f * s) {
			return 50f * s;
		} else {
			return 90f * s;
		}
	}

    private void calcBannerSize() {
        bannerW = Screen.width;

		bannerH = getBannerH();
    }

    /// <summary>
    /// Called by the base Update after a failed load; because the failure cleared visible,
    /// showBanner passes its guard and issues a fresh request.
    /// </summary>
    public override void refreshAd() {
        OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.refreshAd");
		showBanner();
    }

	public override bool isVisible() {
		return visible;
	}

	//========================================
    // Called when an ad request has successfully loaded.
    private void OnAdLoaded(object sender, EventArgs args)
    {
        OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.OnAdLoaded ++ RECEIVED ++");
        // The ad is shown only if hideBanner was not called while the request was in flight;
        // resetting refreshTime restarts the retry backoff at its minimum.
        if (visible) {
            bannerView.Show();
        }
        lastRequestTime = -1f;
        ResetRefreshTime();
    }

	private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        OutDebugWarning("ad-ad-ad-ad-ad BannerAdmobAndroid.OnAdFailedToLoad -- FAILED RECEIVE -- args=" + (args != null && args.Message != null ? args.Message : "NULL") );
        // Marking the banner not visible lets the next refreshAd reload it, and the timestamp
        // below arms the retry timer in Update.
        visible = false;
        
		lastRequestTime = Time.time; // немного подождать перед следующим запросом
	}

	private void OnAdOpening(object sender, EventArgs args) {
		OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.OnAdOpening");
	}

	private void OnAdClosed(object sender, EventArgs args) {
		OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.OnAdClosed");
	}

	private void dismissingScreenEvent() {
		OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.dismissingScreenEvent");
	}
	
	private void leavingApplicationEvent() {
		OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.leavingApplicationEvent");
	}
	
	private void presentingScreenEvent() {
		OutDebug("ad-ad-ad-ad-ad BannerAdmobAndroid.presentingScreenEvent");
	}

	//================================================================ INTERSTITIAL ADS
	public override bool hasInterstitial() {
		return (bannerInterstitial != null && bannerInterstitial.IsLoaded());
	}

	public override void requestInterstitial() {
		OutDebug("adi-adi-adi-adi-adi requestInterstitial: exist=" + (bannerInterstitial != null).ToString());
		if (bannerInterstitial != null) {
			AdRequest request = new AdRequest.Builder().Build();
			bannerInterstitial.LoadAd(request);
		}
	}

	/// <summary>
	/// Callbacks collect on one UnityEvent and are cleared only when an interstitial finishes, so
	/// each caller queued before the finish is notified once. With nothing loaded, the finish path
	/// runs right away.
	/// </summary>
	public override void showInterstitial(UnityAction onComplete) {
		OutDebug("adi-adi-adi-adi-adi showInterstitial: exist=" + (bannerInterstitial != null).ToString() + 
		         " loaded=" + (bannerInterstitial != null && bannerInterstitial.IsLoaded()).ToString());
        if (onInterstitialComplete == null) {
            onInterstitialComplete = new UnityEvent();
        }
        if (onComplete != null) {
			onInterstitialComplete.AddListener(onComplete);
		}
		if (bannerInterstitial != null && bannerInterstitial.IsLoaded()) {
			bannerInterstitial.Show();
		} else {
			ShowInterstitialFinished();
		}
	}

	public void HandleOnAdLoaded(object sender, EventArgs args) {
		OutDebug("adi-adi-adi-adi-adi HandleAdLoaded event received");
		// Stamping the request time here, and likewise on failure, holds off the base Update's
		// preload request.
		lastInterstitialRequestTime = Time.time;
        ResetRefreshTime();
	}
	
	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
		OutDebugWarning("adi-adi-adi-adi-adi !!!!!!! HandleFailedToReceiveAd event received with message: " + args.Message);
		lastInterstitialRequestTime = Time.time;
	}
	
	public void HandleOnAdOpened(object sender, EventArgs args) {
		OutDebug("adi-adi-adi-adi-adi HandleAdOpened event received");

	}
	
	/// <summary>
	/// Closing and leaving the app both finish the show. If both fire, the second call finds no
	/// listeners, so callbacks run once, but the message and a new request are sent again.
	/// </summary>
	public void HandleOnAdClosed(object sender, EventArgs args) {
		OutDebug("adi-adi-adi-adi-adi HandleAdClosed event received");
		ShowInterstitialFinished();
	}
	
	public void HandleOnAdLeavingApplication(object sender, EventArgs args) {
		OutDebug("adi-adi-adi-adi-adi HandleAdLeavingApplication event received");
        ShowInterstitialFinished();
	}

    /// <summary>
    /// Listeners are invoked before they are removed, and requestInterstitial runs last so the next
    /// ad starts loading as soon as this one is done.
    /// </summary>
    private void ShowInterstitialFinished() {
        SendMessage(MESSAGE_INTERSTITIAL_FINISHED);
        
        if (onInterstitialComplete != null) {
			onInterstitialComplete.Invoke();
			onInterstitialComplete.RemoveAllListeners();
		}
		requestInterstitial();
    }


	public override string Name {
        get {
            return "BannerAdmobAndroid";
        }
    }
}
