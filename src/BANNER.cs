/*
 * Static facade and base class that shows banner, interstitial and rewarded-video ads through
 * several provider components. Init or Create first gets a RecordAds config: a coroutine downloads
 * it once per run, with the stored copy and then the compiled-in ids as fallbacks. InitAds copies
 * matching ids into the static fields and adds the in-house, Unity Ads and AdMob providers to
 * ROOT.Root. Static methods then route each request to the first ready provider in a fixed
 * priority and throttle interstitials and videos by show time.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;
using System.IO;

/// <summary>
/// Each subclass overrides only the virtuals its network supports; the rest fall back to the no-op
/// or false defaults below.
/// </summary>
public class BANNER : ObjBase {
	private const string xml_url = "http://www.ads-config.example/data-apps/";
	/// <summary>
	/// Null until a config is downloaded, loaded from storage or built from defaults; Init and
	/// Create test it for null to decide whether the loading chain still has to run.
	/// </summary>
	private static RecordAds recordAds = null;

    /// <summary>
    /// BannerAdmob passes this to SendMessage when an interstitial ends, so components on the same
    /// GameObject can react by defining a method with this name.
    /// </summary>
    public const string MESSAGE_INTERSTITIAL_FINISHED = "MESSAGE_INTERSTITIAL_FINISHED";

	public enum AlignType { 
		BOTTOM, 
		TOP,
		CENTER,
		CUSTOM
	}

	public enum Orientation { 
		PORTRAIT, 
		LANDSCAPE 
	}

	// For Amazon Ads
	private const string id_Amazon = null;
	private const string id_Amazon_ChartBoost = null;
	private const string id_Amazon_ChartBoostKey = null;

	//********************************************
	private static string id_Android_app_id = "YOUR_ADMOB_ANDROID_APP_ID";
	private static string id_Android_banner = "YOUR_ADMOB_ANDROID_BANNER_ID";
	private static string id_Android_interstitial = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID";
	
	private static string id_iOS_app_id = "YOUR_ADMOB_IOS_APP_ID";
	private static string id_iOS_banner = "YOUR_ADMOB_IOS_BANNER_ID";
	private static string id_iOS_interstitial = "YOUR_ADMOB_IOS_INTERSTITIAL_ID";

	private static string id_UnityAds_android = "YOUR_UNITY_ADS_ANDROID_GAME_ID";
	private static string id_UnityAds_iOS = "YOUR_UNITY_ADS_IOS_GAME_ID";
    //********************************************

	private static bool showBannerOnStart = false;

	/// <summary>
	/// Holds the download coroutine and is never reset, so at most one download starts per run;
	/// later Init calls made while recordAds is still null do nothing.
	/// </summary>
	private static IEnumerator ieLoadAdsFromUrl = null;
	private static void LoadAdsFromUrl() {
		if (ieLoadAdsFromUrl == null) {
			string url = xml_url + AdsFileName + Tools.DefaultURLSfx();
			ieLoadAdsFromUrl = IELoadAdsFromUrl(url);
			ROOT.Root.StartCoroutine(ieLoadAdsFromUrl);
		}
	}
	
	private static IEnumerator IELoadAdsFromUrl(string url) {
		WWW www = new WWW(url);
		yield return www;
		// On success the response text overwrites the stored file, which LoadAds then parses; any
		// failure passes null so the completion handler can fall back.
		if (www.error == null && www.text != null) {
			File.WriteAllText(XMLStoreClass.getPath() + AdsFileName, www.text);
			
			OnLoadAdsFromUrlComplete(LoadAds(AdsFileName));
		} else {
			OnLoadAdsFromUrlComplete(null);
		}

	}

	/// <summary>
	/// Falls back in two steps: a null result reloads the previously stored file, and if that is
	/// also null SaveAds builds a record from the compiled-in ids. Either way the record is saved
	/// before InitAds uses it.
	/// </summary>
	private static void OnLoadAdsFromUrlComplete(RecordAds res) {
		if (res == null) {
			Debug.Log(". . . . . . BANNER data load complete: FAIL");
			LoadAds();
		} else {
			Debug.Log(". . . . . . BANNER data load complete: SUCCESS");
			recordAds = res;
			
		}
		SaveAds();

		InitAds();

	}

	/// <summary>
	/// With recordAds already set, this reapplies the ids at once and, when showBanner is true,
	/// shows the banner. Otherwise the work runs after the download, so on a first call the
	/// providers are still null when Init returns.
	/// </summary>
	public static void Init(bool showBanner = true) {
		showBannerOnStart = showBanner;
		if (recordAds == null) {
			LoadAdsFromUrl();
		} else {
			InitAds();
		}
	}

	private static void InitAds() {
		if (recordAds != null && recordAds.ads != null) {
			// Entries apply in array order, so a later matching entry overrides earlier ones field
			// by field; an entry with no app_ids applies to every app.
			foreach (RecordAdsData ads in recordAds.ads) {
				if (ads.app_ids == null || ads.app_ids.Count < 1 || ads.app_ids.Contains("studio.rendanor.snowman")) {
                    if (ads.id_Android_app_id != null) {
                        id_Android_app_id = ads.id_Android_app_id;
                    }
                    if (ads.id_Android_banner != null) {
                        id_Android_banner = ads.id_Android_banner;
                    }
                    if (ads.id_Android_interstitial != null) {
                        id_Android_interstitial = ads.id_Android_interstitial;
                    }
                    if (ads.id_iOS_app_id != null) {
                        id_iOS_app_id = ads.id_iOS_app_id;
                    }
					if (ads.id_iOS_banner != null) {
                        id_iOS_banner = ads.id_iOS_banner;
                    }
					if (ads.id_iOS_interstitial != null) {
                        id_iOS_interstitial = ads.id_iOS_interstitial;
                    }
                    if (ads.id_UnityAds_android != null) {
                        id_UnityAds_android = ads.id_UnityAds_android;
                    }
                    if (ads.id_UnityAds_iOS != null) {
                        id_UnityAds_iOS = ads.id_UnityAds_iOS;
                    }
				}
			}
		}
		
        // Each provider initializer skips when its component already exists, so repeated InitAds
        // calls refresh the id fields but never re-create providers with the new ids.
        InitMyAds();
		InitUnityAds();
		if (showBannerOnStart) {
			CreateAdMob();
		} else {
			InitAdMob();
		}
	}

	public static void PrintAdsData() {
        Debug.Log("id_Android_app_id = " + id_Android_app_id);
        Debug.Log("id_Android_banner = " + id_Android_banner);
        Debug.Log("id_Android_interstitial = " + id_Android_interstitial);
        Debug.Log("id_iOS_app_id = " + id_iOS_app_id);
        Debug.Log("id_iOS_banner = " + id_iOS_banner);
        Debug.Log("id_iOS_interstitial = " + id_iOS_interstitial);
        Debug.Log("id_UnityAds_android = " + id_UnityAds_android);
        Debug.Log("id_UnityAds_iOS = " + id_UnityAds_iOS);
	}

    private static void InitMyAds() {
        Debug.Log("BANNER: InitMyAds");
        if (providerMyAds == null) {
            providerMyAds = ROOT.Root.gameObject.AddComponent<BannerMy>();
            providerMyAds.init(recordAds);
        }    
    }
    
	private static void InitUnityAds() {
        Debug.Log("InitUnityAds");
		if (providerUnityAds == null) {
			if (id_UnityAds_android != null || id_UnityAds_iOS != null) {
                // Every platform other than iPhone, including the editor, uses the Android game
                // id; a component is added only if at least one of the two ids is non-null.
                string game_id = Application.platform == RuntimePlatform.IPhonePlayer ? id_UnityAds_iOS : id_UnityAds_android;
				providerUnityAds = ROOT.Root.gameObject.AddComponent<BannerUnityAds>();
				providerUnityAds.init(game_id);
			}
		}

	}
	
	/// <summary>
	/// A single BannerAdmob instance serves as both banner and interstitial provider; it is
	/// registered only in the roles whose id is non-null, and nothing is added without an app id.
	/// </summary>
	private static void InitAdMob() {
        Debug.Log("InitAdMob");
        if (provider == null) {
			string app = null;
			string banner = null;
			string inter = null;

            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                app = id_iOS_app_id;
                banner = id_iOS_banner;
                inter = id_iOS_interstitial;
            } else {
            app = id_Android_app_id;
            banner = id_Android_banner;
            inter = id_Android_interstitial;
            }

			if (app != null && (banner != null || inter != null)) {
				BannerAdmob bAM = ROOT.Root.gameObject.AddComponent<BannerAdmob>();
				bAM.init(app, banner, inter, AlignType.BOTTOM);
				if (banner != null) {
					provider = bAM;
				}
				if (inter != null) {
					providerInterstitial = bAM;
				}
			}
		}
	}

	public static float minInterstitialDelay = 120f;
	public static float minVideoDelay = 180f;

	/// <summary>
	/// Provider slots filled by InitAds; each stays null when its ids are missing, and every static
	/// entry point checks for null before delegating.
	/// </summary>
	public static BANNER provider = null;
	public static BANNER providerInterstitial = null;
	public static BANNER providerUnityAds = null;
    public static BANNER providerMyAds = null;

	/// <summary>
	/// Starts at minus half the delay, so the first interstitial becomes due after 60 seconds: with
	/// the default 120, now - (-60) &gt;= 120 once now reaches 60.
	/// </summary>
	private static float lastInterstitialTime = -minInterstitialDelay / 2f;
	private static float lastVideoTime = 0f;

	public static string GetProviderName_Interstitial() {
		if (providerInterstitial != null) {
			return providerInterstitial.Name;
		}
		return "NULL";
	}
	public static string GetProviderName_RewardedVideo() {
		if (providerUnityAds != null) {
			return providerUnityAds.Name;
		} else if (providerInterstitial != null) {
			return providerInterstitial.Name;
		}
		return "NULL";
	}

	public static Vector2 getSize() {
		if (provider != null) {
			return provider.bannerSize();
		} 
		return Vector2.zero;
	}

	public static void Create() {
		showBannerOnStart = true;
		if (recordAds == null) {
			Init();
		} else {
			CreateAdMob();
		}
	}

	/// <summary>
	/// If InitAdMob still leaves provider null because there is no app id or no banner id, nothing
	/// is shown.
	/// </summary>
	private static void CreateAdMob() {
		if (provider != null) {
			provider.showBanner();
		} else {
			InitAdMob();
			if (provider != null) {
				provider.showBanner();
			}
		}
	}

	public static void HideBanner() {
		if (provider != null) {
			provider.hideBanner();
		}
	}

	public static void ShowBanner() {
		if (provider != null) {
			provider.showBanner();
		}
	}

	/// <summary>
	/// Clearing showBannerOnStart keeps a later InitAds from showing the banner again until
	/// Init(true) or Create runs.
	/// </summary>
	public static void Close() {
		showBannerOnStart = false;
		if (provider != null) {
			provider.hideBanner();
		}
		if (providerInterstitial != null) {
			providerInterstitial.hideBanner();
		}
	}

    /// <summary>
    /// The in-house provider counts only when it actually has an ad ready; once Unity Ads exists,
    /// its answer alone decides and the interstitial provider is never asked.
    /// </summary>
    public static bool HasRewardedVideo() {
        if (providerMyAds != null && providerMyAds.hasRewardedVideo()) {
            return true;
        } else if (providerUnityAds != null) {
            return providerUnityAds.hasRewardedVideo();
        } else if (providerInterstitial != null) {
            return providerInterstitial.hasRewardedVideo();
        }
        return false;
	}
    
    /// <summary>
    /// Init with its default argument sets showBannerOnStart to true, so when a config is already
    /// loaded this also shows the banner. On a first call the providers don't exist yet and nothing
    /// is requested.
    /// </summary>
    public static void RequestRewardedVideo() {
        Init();

        if (providerMyAds != null) {
            providerMyAds.videoRequested = true;
            providerMyAds.requestRewardedVideo();
        }
        // The in-house provider is always asked, but only one of Unity Ads and the interstitial
        // provider is, in that order.
        if (providerUnityAds != null) {
            providerUnityAds.videoRequested = true;
            providerUnityAds.requestRewardedVideo();
        } else if (providerInterstitial != null) {
			providerInterstitial.videoRequested = true;
			providerInterstitial.requestRewardedVideo();
		}
	}

	/// <summary>
	/// Follows the same priority as HasRewardedVideo, and onComplete gets -1 when nothing can be
	/// shown. A show also stamps lastInterstitialTime, so no interstitial is required within
	/// minInterstitialDelay after a video.
	/// </summary>
	public static void ShowRewardedVideo(Action<int> onComplete) {
        if (providerMyAds != null && providerMyAds.hasRewardedVideo()) {
            providerMyAds.showRewardedVideo(onComplete);
            lastInterstitialTime = lastVideoTime = Time.time;
        } else if (providerUnityAds != null) {
            if (providerUnityAds.hasRewardedVideo()) {
                providerUnityAds.showRewardedVideo(onComplete);
                lastInterstitialTime = lastVideoTime = Time.time;
            } else if (onComplete != null) {
                onComplete(-1);
            }
        } else if (providerInterstitial != null) {
            providerInterstitial.showRewardedVideo(onComplete);
            lastInterstitialTime = lastVideoTime = Time.time;
        } else {
            if (onComplete != null) {
                onComplete(-1);
            }
        } 
	}

    /// <summary>
    /// The test is strictly greater: exactly 180 seconds after the last video, or after start since
    /// lastVideoTime begins at 0, it still returns false.
    /// </summary>
    public static bool RequiredRewardedVideo() {
        if (Time.time - lastVideoTime > minVideoDelay) {
            if (HasRewardedVideo()) {
                return true;
            }
        }
        return false;
    }

	public static bool HasInterstitial() {
		if (providerInterstitial != null) {
			return providerInterstitial.hasInterstitial();
		}
		return false;
	}
	
	public static void RequestInterstitial() {
        Init();
		if (providerInterstitial != null) {
			providerInterstitial.requestInterstitial();
		}
	}

	/// <summary>
	/// When no interstitial is ready, onComplete runs at once so the caller's flow continues; the
	/// delay timer is stamped only when an ad is shown.
	/// </summary>
	public static void ShowInterstitial(UnityAction onComplete) {
		if (providerInterstitial != null && providerInterstitial.hasInterstitial()) {
			providerInterstitial.showInterstitial(onComplete);
			lastInterstitialTime = Time.time;
        } else if (onComplete != null) {
            onComplete();
        }
	}

	/// <summary>
	/// Uses &gt;=, unlike the strict test for videos, and also needs a loaded interstitial, so an
	/// ad that is due but not loaded returns false.
	/// </summary>
	public static bool RequiredInterstitial() {
		float now = Time.time;
		if (now - lastInterstitialTime >= minInterstitialDelay && HasInterstitial()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Falls back to the interstitial provider when there is no banner provider; the base isVisible
	/// returns true, so a subclass that doesn't override it always counts as visible.
	/// </summary>
	public static bool IsVisible() {
		if (provider != null) {
			return provider.isVisible();
		} else if (providerInterstitial != null) {
			return providerInterstitial.isVisible();
		}
		return false;
	}

	/// <summary>
	/// A negative value disables the refresh timer in Update; BannerAdmob sets it to Time.time
	/// after a failed banner load to arm a retry.
	/// </summary>
	protected float lastRequestTime = -1f;
	
	/// <summary>
	/// Backoff between banner retries: each refresh adds 5 seconds, giving 7, 12, 17 ... 42, and
	/// the next step (47) passes maxRefreshTime and wraps back to 7.
	/// </summary>
	private float refreshTime = minRefreshTime;
	protected void ResetRefreshTime() {
		refreshTime = minRefreshTime;
	}
	private void UpdateRefreshTime() {
		refreshTime += 5f;
		if (refreshTime > maxRefreshTime) {
			ResetRefreshTime();
		}
	}

    //virtual
    public virtual void init(string publisher_id, string banner_id, string interstitial_id, AlignType align) { }
    public virtual void init(string app_id, string app_key) { }
    public virtual void init(string app_id) { }

    public virtual void init(RecordAds ads) { }

    public virtual void showBanner() { }
	public virtual void hideBanner() { }

	public virtual void requestInterstitial() { }
	public virtual void showInterstitial(UnityAction onComplete) { }
	public virtual bool hasInterstitial() { return false; }

	/// <summary>
	/// The base only marks the request; an override calls this to keep videoRequested set.
	/// </summary>
	public virtual void requestRewardedVideo() {
		videoRequested = true;
	}
    public virtual void showRewardedVideo(Action<int> onComplete) { }
    public virtual bool hasRewardedVideo() { return false; }

	public virtual bool isVisible() { return true; }

	public Vector2 bannerSize() {
		return new Vector2(bannerW, bannerH);
	}

	
    public virtual string Name {
        get {
            return "default"; 
        }
    }

	public bool videoRequested = false;

	protected bool initialized = false;
	
	protected float bannerW = 0f;
	protected float bannerH = 0f;

	
	// REFRESH ADS 
	
	protected float lastInterstitialRequestTime = 0f;
	protected float lastVideoRequestTime = 0f;

	private const float minRefreshTime = 7f;
	private const float maxRefreshTime = 45f;

    public virtual void refreshAd() { }





	/// <summary>
	/// Each BANNER component runs this every frame. The first block retries the banner once
	/// refreshTime seconds have passed since the armed time, and widens the wait after each try.
	/// </summary>
	void Update() {
		if (lastRequestTime >= 0f) {
			if (Time.time - lastRequestTime > refreshTime) {
				lastRequestTime = Time.time;
				refreshAd();
				UpdateRefreshTime();
			}
		}

		// Checks the static IsVisible, so every provider instance, not only the banner one, tries
		// to preload its own interstitial at most every 15 real-time seconds while the shared
		// banner reports visible.
		if (IsVisible() && Time.realtimeSinceStartup - lastInterstitialRequestTime > 15f) {
            if (!hasInterstitial()) {
                requestInterstitial();
                lastInterstitialRequestTime = Time.realtimeSinceStartup;
            }
		}
	}


	//================================================ AD MANAGER
	private static string AdsFileName {
		get {
			return "studio.rendanor.snowman.ads";
		}
	}
	/// <summary>
	/// Builds a one-entry record from the current static ids only when nothing was loaded, then
	/// always writes recordAds to the encrypted store so the next run has a local fallback.
	/// </summary>
	private static void SaveAds() {
		if (recordAds == null) {
			recordAds = new RecordAds();
			recordAds.ads = new RecordAdsData[] {
				new RecordAdsData() {
					id_Android_app_id = id_Android_app_id,
					id_Android_banner = id_Android_banner,
					id_Android_interstitial = id_Android_interstitial,
					
					id_iOS_app_id = id_iOS_app_id,
					id_iOS_banner = id_iOS_banner,
					id_iOS_interstitial = id_iOS_interstitial,

                    id_UnityAds_android = id_UnityAds_android,
                    id_UnityAds_iOS = id_UnityAds_iOS
				}
			};
		}
		
		XMLStoreClass.SaveToEncrypted(recordAds, AdsFileName);
	}

	/// <summary>
	/// A null result from the store is passed on as null, and the callers treat it as a failed
	/// load.
	/// </summary>
	private static RecordAds LoadAds(string fileName) {
		object res = XMLStoreClass.LoadFromEncrypted(typeof(RecordAds), fileName);
		if (res != null) {
			return (RecordAds)res;
		}
		return null;
	}

	private static void LoadAds() {
		recordAds = LoadAds(AdsFileName);
	}
}
