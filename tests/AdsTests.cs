// Ads (issue 11): the configuration from the ads server, the ad-network stand-ins that give no ad, and the
// studio's own ads chosen by language, app and schedule and shown through the "BannerMyShow" layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class AdsTests : GameTest
{
    const string ConfigUrl = "http://www.ads-config.example/data-apps/studio.rendanor.snowman.ads";
    const string App = "studio.rendanor.snowman";

    // ---- helpers

    internal static RecordAdsData Own(string id, string lang = "en", int delayMins = 30, params string[] apps)
    {
        return new RecordAdsData {
            ads_id = id, language = lang, delay_mins = delayMins, app_ids = apps.Length > 0 ? apps.ToList() : null,
            pic_url = "http://www.ads-config.example/pics/" + id + ".png", video_url = "http://www.ads-config.example/video/" + id + ".mp4",
            goto_url_android = "http://play.example/" + id, goto_url_ios = "http://ios.example/" + id };
    }

    // The saved (encoded) form of obj, as the game writes it.
    internal static byte[] Encoded(object obj)
    {
        XMLStoreClass.SaveToEncrypted(obj, "encode.tmp");
        string path = Path.Combine(TestEnv.DataPath, "encode.tmp");
        byte[] bytes = File.ReadAllBytes(path);
        File.Delete(path);
        return bytes;
    }

    internal static byte[] Png(int w, int h)
    {
        var b = new byte[33];
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h; b[24] = 8; b[25] = 6;
        return b;
    }

    // Serves the configuration and the pictures of its own ads.
    internal static void ServeConfig(params RecordAdsData[] ads)
    {
        string www = TestEnv.Serve();
        TestEnv.Put(www, ConfigUrl, Encoded(new RecordAds { ads = ads }));
        foreach (var a in ads.Where(a => a.pic_url != null)) TestEnv.Put(www, a.pic_url, Png(3, 2));
    }

    // The "BannerMyShow" prefab: picture, video player (with its surface), close button (the tests call the
    // buttons' handlers GoTo and Close).
    static void ShowLayout()
    {
        var prefab = EngineHost.NewPrefab("BannerMyShow");
        var show = prefab.AddComponent<BannerMyShowController>();
        show.image = Child(prefab, "image").AddComponent<RawImage>();
        var player = Child(prefab, "player");
        show.player = player.AddComponent<VideoPlayer>();
        player.AddComponent<RawImage>();
        show.buttonClose = Child(prefab, "close");
        EngineHost.RegisterResource("BannerMyShow", prefab);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static BannerMyShowController Shown()
    {
        var go = GameObject.Find("BannerMyShow(Clone)");
        return go != null ? go.GetComponent<BannerMyShowController>() : null;
    }

    // Starts the game and waits for an own ad to be ready.
    static void StartWithAdReady()
    {
        ShowLayout();
        ROOT.initROOT();
        Assert.True(Layout.Until(() => BANNER.HasRewardedVideo(), 5f));
    }

    // Shows the rewarded own ad, plays its video to the end; gives the controller showing it.
    static BannerMyShowController ShowAndPlay(Action<int> onComplete)
    {
        BANNER.ShowRewardedVideo(onComplete);
        var show = Shown();
        Assert.NotNull(show);
        Assert.True(Layout.Until(() => show.player.isPlaying, 2f));
        EngineHost.EndVideo(show.player);
        Assert.True(Layout.Until(() => show.buttonClose.activeSelf, 3f));
        return show;
    }

    static List<RecordAdsState> States()
    {
        return (List<RecordAdsState>)XMLStoreClass.LoadFromEncrypted(typeof(List<RecordAdsState>), "ads.states");
    }

    static bool Logged(string line) { lock (EngineHost.Log) return EngineHost.Log.Any(l => l.Contains(line)); }

    // ---- the job

    [Fact]
    public void OwnAdFromServerConfigIsShownAndGoToOpensItsLink()
    {
        var ad = Own("own1", "en", 30, App);
        ServeConfig(ad);
        StartWithAdReady();
        Assert.NotNull(ROOT.Root.GetComponent<BannerMy>());
        Assert.NotNull(ROOT.Root.GetComponent<BannerAdmob>());
        Assert.NotNull(ROOT.Root.GetComponent<BannerUnityAds>());
        var saved = (RecordAds)XMLStoreClass.LoadFromEncrypted(typeof(RecordAds), App + ".ads");
        Assert.Equal("own1", saved.ads.Single().ads_id);

        int result = -2;
        var show = ShowAndPlay(r => result = r);
        Assert.Equal(3, show.image.texture.width);
        Assert.Equal(ad.video_url, show.player.url);
        show.GoTo();
        EngineHost.Step();

        Assert.Equal(new[] { "http://play.example/own1" }, EngineHost.OpenedUrls);
        Assert.Equal(1, result);
        Assert.Null(Shown());
        var state = States().Single();
        Assert.Equal("own1", state.ads_id);
        Assert.True(state.clicked);
        Assert.True(Logged("{ads_id=own1, clicked=True"));
        Assert.Contains(Stubs.Analytics.AnalyticsService.Events, e => e.Key == "MyBanner.own1" && e.Value["value"] == "FirstClick");
    }

    // ---- rules and error paths

    [Fact]
    public void IdsApplyOnlyToEntriesForThisAppOrForAllApps()
    {
        ServeConfig(
            new RecordAdsData { app_ids = new List<string> { App }, id_Android_app_id = "mine", id_UnityAds_android = "unity-mine" },
            new RecordAdsData { id_Android_banner = "banner-all" },
            new RecordAdsData { app_ids = new List<string> { "studio.other" }, id_Android_app_id = "other", id_Android_banner = "banner-other" },
            Own("own1", "en", 30, App));
        string pic = Path.Combine(TestEnv.DataPath, "www", "www.ads-config.example", "pics", "own1.png");
        File.Move(pic, pic + ".away");
        ROOT.initROOT();
        Assert.True(Layout.Until(() => ROOT.Root.GetComponent<BannerMy>() != null, 3f));
        BANNER.PrintAdsData();
        Assert.True(Logged("id_Android_app_id = mine"));
        Assert.True(Logged("id_Android_banner = banner-all"));
        Assert.True(Logged("id_UnityAds_android = unity-mine"));
        // The own ad after the entries of ids: not ready while its picture fails, ready once a request gets it.
        EngineHost.WaitForRequests();
        EngineHost.Run(1f);
        Assert.False(BANNER.HasRewardedVideo());
        File.Move(pic + ".away", pic);
        BANNER.RequestRewardedVideo();
        Assert.True(Layout.Until(() => BANNER.HasRewardedVideo(), 5f));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FailedDownloadUsesTheSavedConfigElseTheDefaults(bool saved)
    {
        TestEnv.Serve(); // no configuration on the server
        if (saved) XMLStoreClass.SaveToEncrypted(new RecordAds { ads = new[] { new RecordAdsData { id_Android_app_id = "saved-app" } } }, App + ".ads");
        ROOT.initROOT();
        Assert.True(Layout.Until(() => ROOT.Root.GetComponent<BannerMy>() != null, 3f));
        BANNER.PrintAdsData();
        string expected = saved ? "saved-app" : "YOUR_ADMOB_ANDROID_APP_ID";
        Assert.True(Logged("id_Android_app_id = " + expected));
        var file = (RecordAds)XMLStoreClass.LoadFromEncrypted(typeof(RecordAds), App + ".ads");
        Assert.Equal(expected, file.ads.Single().id_Android_app_id);
    }

    [Fact]
    public void AdNetworksWithoutAdsAreCopedWith()
    {
        TestEnv.Serve();
        ROOT.initROOT();
        EngineHost.Run(40f);
        // The interstitial that failed to load is asked for again.
        lock (EngineHost.Log) Assert.True(EngineHost.Log.Count(l => l.Contains("HandleFailedToReceiveAd")) > 1);
        Assert.False(BANNER.HasInterstitial());
        Assert.False(BANNER.RequiredInterstitial());
        bool closed = false;
        BANNER.ShowInterstitial(() => closed = true);
        Assert.True(closed);
        // No own ad and no Unity Ads video: the rewarded video answers at once without a reward.
        Assert.False(BANNER.HasRewardedVideo());
        int result = -2;
        BANNER.ShowRewardedVideo(r => result = r);
        Assert.Equal(-1, result);
    }

    [Fact]
    public void NextOwnAdMatchesTheLanguageAndTheApp()
    {
        ServeConfig(Own("ru-here", "ru", 30, App), Own("en-other", "en", 30, "studio.other"), Own("en-here", "en", 30, App));
        StartWithAdReady();
        ShowAndPlay(null).GoTo();
        Assert.Equal(new[] { "http://play.example/en-here" }, EngineHost.OpenedUrls);
    }

    [Fact]
    public void OwnAdReturnsDelayMinsAfterShownAndADayAfterAClick()
    {
        long Ago(double hours) { return DateTime.UtcNow.AddHours(-hours).ToFileTime(); }
        XMLStoreClass.SaveToEncrypted(new List<RecordAdsState> {
            new RecordAdsState { ads_id = "clicked-23h", date = Ago(23), clicked = true },
            new RecordAdsState { ads_id = "closed-10m", date = Ago(10 / 60.0) },
            new RecordAdsState { ads_id = "clicked-25h", date = Ago(25), clicked = true } }, "ads.states");
        ServeConfig(Own("clicked-23h"), Own("closed-10m"), Own("clicked-25h"));
        StartWithAdReady();
        int result = -2;
        ShowAndPlay(r => result = r).Close();
        EngineHost.Step();
        // Only the ad clicked more than a day ago was due; closed now, it waits its delay_mins again.
        Assert.Equal(0, result);
        Assert.Empty(EngineHost.OpenedUrls);
        Assert.Contains(Stubs.Analytics.AnalyticsService.Events, e => e.Key == "MyBanner.clicked-25h" && e.Value["value"] == "Closed");
        Assert.False(States().Single(s => s.ads_id == "clicked-25h").clicked);
        EngineHost.Run(1f);
        Assert.False(BANNER.HasRewardedVideo());
    }

    [Fact]
    public void RewardedVideoIsRequiredOnlyAfterItsDelay()
    {
        ServeConfig(Own("now", "en", 0, App));
        StartWithAdReady();
        Assert.False(BANNER.RequiredRewardedVideo());
        EngineHost.Run(180f, 1f);
        Assert.True(BANNER.RequiredRewardedVideo());
        ShowAndPlay(null).Close();
        EngineHost.Run(1f);
        Assert.True(BANNER.HasRewardedVideo()); // delay_mins 0: the ad is due again at once
        // Its video fails: the picture and the close button show all the same.
        BANNER.ShowRewardedVideo(null);
        EngineHost.FailVideo(Shown().player, "unreachable");
        Assert.True(Layout.Until(() => Shown().buttonClose.activeSelf && Shown().image.gameObject.activeSelf, 3f));
        Shown().Close();
        EngineHost.Run(1f);
        Assert.False(BANNER.RequiredRewardedVideo());
        EngineHost.Run(180f, 1f);
        Assert.True(BANNER.RequiredRewardedVideo());
        // Shown and closed before, then clicked: the first click; on an iPhone, the iOS link.
        EngineHost.Platform = RuntimePlatform.IPhonePlayer;
        ShowAndPlay(null).GoTo();
        Assert.Contains(Stubs.Analytics.AnalyticsService.Events, e => e.Key == "MyBanner.now" && e.Value["value"] == "FirstClick");
        Assert.Equal(new[] { "http://ios.example/now" }, EngineHost.OpenedUrls);
    }
}
