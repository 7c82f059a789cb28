// Services (issue 11): reminders, media download and voice, other apps, background sound. The servers are
// the content-server stand-in; the device's notifications are the UTNotifications stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest
{
    /// <summary>
    /// Base address of the media files; file names are appended to it.
    /// </summary>
    const string Media = "http://media.cartoon-studio.example/media/";
    const string Catalog = "http://www.games-catalog.example/other-apps/";

    // ---- helpers

    // An Ogg Vorbis file: the identification header (sample rate) and a last page with the sample count.
    static byte[] Ogg(int rate, long samples)
    {
        var b = new List<byte>();
        // Writes one page holding a single segment; the body length is cast to a byte, so bodies
        // must stay under 256 bytes (here 30 and 1).
        void Page(long granule, byte[] body)
        {
            b.AddRange(Encoding.ASCII.GetBytes("OggS"));
            b.Add(0); b.Add(2);
            b.AddRange(BitConverter.GetBytes(granule));
            b.AddRange(new byte[12]);
            b.Add(1); b.Add((byte)body.Length);
            b.AddRange(body);
        }
        // Identification packet: type 1, the "vorbis" tag, and the sample rate written at offset
        // 12.
        var id = new byte[30];
        id[0] = 1;
        Encoding.ASCII.GetBytes("vorbis").CopyTo(id, 1);
        id[11] = 1;
        BitConverter.GetBytes(rate).CopyTo(id, 12);
        Page(0, id);
        // The last page's granule position carries the total sample count.
        Page(samples, new byte[1]);
        return b.ToArray();
    }

    /// <summary>
    /// Path of a file under the game's data folder, where downloads and caches land.
    /// </summary>
    static string Saved(string name) { return Path.Combine(TestEnv.DataPath, name); }

    // A server answering every request with 503 and a plain body; http_proxy points at it.
    static System.Net.HttpListener Busy()
    {
        // Listens on a free port on every host name.
        int port = TestEnv.FreePort();
        var busy = new System.Net.HttpListener();
        busy.Prefixes.Add("http://*:" + port + "/");
        busy.Start();
        // A background thread answers each request with 503 and the body "busy"; once the listener
        // is disposed GetContext throws, the catch swallows it and the thread ends.
        new System.Threading.Thread(() => { try { while (true) { var c = busy.GetContext(); c.Response.StatusCode = 503; c.Response.Close(Encoding.ASCII.GetBytes("busy"), false); } } catch (Exception) { } }) { IsBackground = true }.Start();
        // Pointing http_proxy at the listener routes the game's requests through it, so every
        // download gets the 503.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        return busy;
    }

    /// <summary>
    /// Notifications the manager currently holds as scheduled.
    /// </summary>
    static List<UTNotifications.ScheduledNotification> Scheduled { get { return UTNotifications.Manager.Instance.Scheduled; } }

    // Where CorrectTime puts a reminder: inside 9:00-21:00, else the next 9:00.
    static DateTime InWindow(DateTime t)
    {
        // For example 7:15 becomes 9:00 the same day, 22:30 becomes 9:00 the next day, 14:00
        // stays; exactly 21:00 moves to the next day.
        if (t.Hour < 9) return t.Date.AddHours(9);
        if (t.Hour >= 21) return t.Date.AddDays(1).AddHours(9);
        return t;
    }

    /// <summary>
    /// Records each string passed to CatchMessage; the music test parents it under ROOT and looks
    /// for "DICTOR-OFF".
    /// </summary>
    public class Heard : MonoBehaviour
    {
        public List<string> messages = new List<string>();
        void CatchMessage(string message) { messages.Add(message); }
    }

    // ---- reminders

    [Fact]
    public void PauseSchedulesTheLevelReminderAndTheDayReminders()
    {
        TestEnv.Serve();
        // A notification scheduled before ROOT starts; the empty list after init shows start-up
        // cancels earlier ones.
        UTNotifications.Manager.Instance.ScheduleNotification(60, "old", "old", 1);
        ACCOUNT.AddResults("1", 3); // level 2 reached
        ROOT.initROOT();
        Assert.Empty(Scheduled);
        EngineHost.Step();

        EngineHost.Pause(true);
        DateTime now = DateTime.Now;
        // One level reminder (id 100) and three day reminders (201-203), with badge numbers
        // counting up from 1.
        Assert.Equal(new[] { 100, 201, 202, 203 }, Scheduled.Select(n => n.id));
        Assert.Equal(new[] { 1, 2, 3, 4 }, Scheduled.Select(n => n.badgeNumber));
        Assert.Equal("Task 2", Scheduled[0].title);
        Assert.Equal("Help Kit and Kate find a things they need in the box for a new adventure!", Scheduled[0].text);
        Assert.Equal("You have not been long!", Scheduled[1].title);
        // Each reminder is due 12 hours, 3, 7 and 14 days ahead, moved into the window, and
        // checked to within 3 s.
        var ahead = new[] { TimeSpan.FromHours(12), TimeSpan.FromDays(3), TimeSpan.FromDays(7), TimeSpan.FromDays(14) };
        for (int i = 0; i < 4; i++) {
            DateTime at = now.AddSeconds(Scheduled[i].triggerInSeconds);
            Assert.InRange((at - InWindow(now + ahead[i])).TotalSeconds, -3, 3);
            // Adding 2 s keeps a trigger rounded to whole seconds from falling just before 9:00;
            // the upper bound allows 21:00 plus those 2 s.
            Assert.InRange(at.AddSeconds(2).TimeOfDay, TimeSpan.FromHours(9), new TimeSpan(21, 0, 2)); // seconds are whole
        }
    }

    [Fact]
    public void RemindersOnlyOnPauseOrQuitOnceALevelWasReached()
    {
        TestEnv.Serve();
        ROOT.initROOT();
        EngineHost.Step();
        EngineHost.Pause(true);
        // Pausing before any level was reached schedules nothing.
        Assert.Empty(Scheduled); // no level reached yet

        ACCOUNT.AddResults("1", 1);
        EngineHost.Pause(false);
        // Resuming schedules nothing even once a level is reached.
        Assert.Empty(Scheduled);
        EngineHost.Pause(true);
        EngineHost.Pause(true);
        // Two pauses in a row leave 4 reminders, not 8: the second replaces the first.
        Assert.Equal(4, Scheduled.Count); // not stacked
        UTNotifications.Manager.Instance.CancelAllNotifications();
        EngineHost.Quit();
        // After cancelling all, quitting schedules the same 4 again.
        Assert.Equal(4, Scheduled.Count);
    }

    // ---- media download and voice

    [Fact]
    public void MediaDownloadsOneAtATimeInListOrderThenCompletes()
    {
        string www = TestEnv.Serve();
        var files = new[] { "ep11-dictor-kit-n-kate-en.ogg", "ep11-scene1-intro-en.ogg", "EP11_ENG.mp4", "ep11-2-en.mp4", "ep11-dictor-end-en.ogg" };
        foreach (string f in files) TestEnv.Put(www, Media + f, Ogg(8000, 8000));
        // The title voice is already on disk, so it is counted as handled but is not in the
        // expected download order.
        File.WriteAllBytes(Saved("ep11-dictor-title-en.ogg"), Ogg(8000, 8000)); // already there: not loaded again
        ROOT.initROOT();
        int completed = 0;
        MovieManager.Instance.onLoadComplete.AddListener(() => completed++);

        var order = new List<string>();
        float rateAtThird = -1;
        // Steps up to 300 frames until the media report ready, noting each file the moment it
        // appears on disk.
        for (int i = 0; i < 300 && !MovieManager.IsReady(); i++) {
            EngineHost.Step();
            foreach (string f in files.Where(f => File.Exists(Saved(f)) && !order.Contains(f))) order.Add(f);
            // Samples the loaded rate when the second file has appeared; 3 of 45 is about 0.0667,
            // compared to 4 decimals.
            if (order.Count == 2 && rateAtThird < 0) rateAtThird = MovieManager.GetLoadedRate();
        }
        Assert.Equal(files, order);
        // start, main (on disk) and the scene-1 intro handled of 45 listed (5 page voices, the cartoon,
        // 30 level voices, 9 level videos).
        Assert.Equal(3f / 45f, rateAtThird, 4);
        Assert.Equal(1f, MovieManager.GetLoadedRate());
        // The completion event fires once for the whole list.
        Assert.Equal(1, completed);
        // The addresses that failed count as handled but leave no file.
        Assert.Equal(6, Directory.GetFiles(TestEnv.DataPath).Count(f => f.EndsWith(".ogg") || f.EndsWith(".mp4")));
    }

    [Fact]
    public void LanguageChangeStartsAgainWithThatLanguagesFiles()
    {
        string www = TestEnv.Serve();
        // Only the Russian voice of this file is served; the rest answer not found.
        TestEnv.Put(www, Media + "ep11-dictor-kit-n-kate-ru.ogg", Ogg(8000, 8000));
        // The server's strings give the end page no voice: the list still completes.
        TestEnv.Put(www, "http://data.kids-apps.example/data-apps/studio.rendanor.snowman.localization.xml", Encoding.UTF8.GetBytes(
            "<ArrayOfStringLocalized><StringLocalized><key>dictor-url-end</key><en></en><ru></ru></StringLocalized></ArrayOfStringLocalized>"));
        ROOT.initROOT();
        int completed = 0;
        MovieManager.Instance.onLoadComplete.AddListener(() => completed++);
        Assert.True(Layout.Until(() => MovieManager.IsReady(), 10f));

        ACCOUNT.SetLanguage(Language.Russian);
        EngineHost.Step();
        // Changing the language restarts the list, so the rate drops back under 0.1 on the next
        // step.
        Assert.True(MovieManager.GetLoadedRate() < 0.1f);
        Assert.True(Layout.Until(() => MovieManager.IsReady(), 10f));
        Assert.True(File.Exists(Saved("ep11-dictor-kit-n-kate-ru.ogg")));
        // Completion fired once per language: English first, then Russian.
        Assert.Equal(2, completed);

        // A server error's body is no clip: nothing is saved.
        using (Busy()) {
            ACCOUNT.SetLanguage(Language.English);
            EngineHost.Step();
            Assert.True(Layout.Until(() => MovieManager.IsReady(), 10f));
        }
        // Every request got 503, so the English voice is not saved even though the list completes.
        Assert.False(File.Exists(Saved("ep11-dictor-kit-n-kate-en.ogg")));
    }

    [Fact]
    public void VoiceWaitsForItsFileThenPlaysWithTheFilesLength()
    {
        TestEnv.Serve();
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3");
        ROOT.initROOT();
        ROOT.OpenGame("3");
        Assert.True(Layout.Until(() => Menu.GetActiveMenues().OfType<MenuGameTask>().Any()));
        EngineHost.Run(2f);
        // With the file missing, the task menu is up but the voice has not played after 2 s.
        Assert.DoesNotContain("ep11-scene3-intro-en", EngineHost.PlayedClips);

        // 20000 samples at 8000 per second give the 2.5 s clip length asserted below.
        File.WriteAllBytes(Saved("ep11-scene3-intro-en.ogg"), Ogg(8000, 20000));
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("ep11-scene3-intro-en"), 2f));
        var menu = Menu.GetActiveMenues().OfType<MenuGameTask>().First();
        Assert.Equal(2.5f, menu.GetComponent<AudioSource>().clip.length, 3);

        // The same menu asks for the next level's voice: it loads too.
        File.WriteAllBytes(Saved("ep11-scene6-intro-en.ogg"), Ogg(8000, 8000));
        Layout.Level<GamePlaceTo>("scene-6");
        ROOT.OpenGame("6");
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("ep11-scene6-intro-en"), 3f));
        // The same task menu instance plays the next level's voice; Single shows no second menu
        // was opened.
        Assert.Same(menu, Menu.GetActiveMenues().OfType<MenuGameTask>().Single());

        // Another voice asked while the first still loads is the one given.
        AudioClip got = null;
        // Two requests on the same object in a row: only the later clip reaches the callback, as
        // its name shows.
        AudioLoader.Get(menu.gameObject, Media + "ep11-scene3-intro-en.ogg", c => got = c);
        AudioLoader.Get(menu.gameObject, Media + "ep11-scene6-intro-en.ogg", c => got = c);
        Assert.True(Layout.Until(() => got != null, 2f));
        Assert.Equal("ep11-scene6-intro-en", got.name);
    }

    // ---- other apps

    static byte[] AppsXml(params string[] idAndIcon)
    {
        // Each argument is "id|icon"; one without a '|' makes the index 1 lookup throw.
        var apps = new RecordApps { apps = idAndIcon.Select(s => new RecordAppsData { app_id = s.Split('|')[0], icon_url = s.Split('|')[1] }).ToArray() };
        var ms = new MemoryStream();
        new XmlSerializer(typeof(RecordApps)).Serialize(ms, apps);
        return ms.ToArray();
    }

    /// <summary>
    /// Shared by the other-app tests and filled by GetApps' callback.
    /// </summary>
    static RecordApps apps;
    static Texture[] icons;

    static void GetApps()
    {
        // Cleared first so the wait below sees this call's result and not an earlier one; icons is
        // overwritten by the same callback.
        apps = null;
        OtherApps.GetApps((a, t) => { apps = a; icons = t; });
        Assert.True(Layout.Until(() => apps != null, 3f));
    }

    [Fact]
    public void OtherAppsListAndIconsComeFromTheServerAndIconsAreCachedAsPng()
    {
        string www = TestEnv.Serve();
        // Icon addresses are relative to the catalog base, including a subfolder.
        TestEnv.Put(www, Catalog + "other-apps.xml", AppsXml("app.a|a.png", "app.b|icons/b.png"));
        TestEnv.Put(www, Catalog + "a.png", AdsTests.Png(4, 4));
        TestEnv.Put(www, Catalog + "icons/b.png", AdsTests.Png(5, 6));
        GetApps();
        Assert.Equal(new[] { "app.a", "app.b" }, apps.apps.Select(a => a.app_id));
        Assert.Equal(new[] { 4, 5 }, icons.Select(t => t.width));
        // Icons are cached under the data folder with ".png" appended to their name, keeping the
        // subfolder.
        Assert.Equal(AdsTests.Png(4, 4), File.ReadAllBytes(Saved("a.png.png")));
        Assert.Equal(AdsTests.Png(5, 6), File.ReadAllBytes(Saved("icons/b.png.png")));
        // The downloaded list is saved for use when the server fails.
        Assert.True(File.Exists(Saved("other-apps.xml")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    [InlineData(true, true)]
    public void WithoutTheServerTheSavedListElseTheBuiltInOne(bool saved, bool noList = false)
    {
        string www = TestEnv.Serve();
        // The list address serves plain text that does not parse, so the saved or built-in list is
        // used.
        if (noList) TestEnv.Put(www, Catalog + "other-apps.xml", Encoding.UTF8.GetBytes("Service unavailable"));
        if (saved) File.WriteAllBytes(Saved("other-apps.xml"), AppsXml("app.saved|s.png"));
        GetApps();
        // A saved list wins over the built-in appsLocal one.
        var expected = saved ? new[] { "app.saved" } : RecordApps.appsLocal.Select(a => a.app_id).ToArray();
        Assert.Equal(expected, apps.apps.Select(a => a.app_id));
        // No icon is served for these lists, so every texture is null.
        Assert.All(icons, Assert.Null);
        // The list file exists afterwards even when the built-in list was used.
        Assert.True(File.Exists(Saved("other-apps.xml")));
    }

    [Fact]
    public void CachedIconIsUsedWhenItsDownloadFailsButANameLeadingOutsideIsNotCached()
    {
        string www = TestEnv.Serve();
        // A unique name each run, so a file left by an earlier run cannot satisfy the check.
        string evil = "evil-" + Guid.NewGuid().ToString("N") + ".png";
        // Two folders above the data folder: where "../../" in the icon name would land if used as
        // a cache path.
        string outside = Path.GetFullPath(Path.Combine(TestEnv.DataPath, "..", "..", evil + ".png"));
        // The icon address resolves two levels up from the catalog folder, to the host's root,
        // where the evil icon is served.
        TestEnv.Put(www, Catalog + "other-apps.xml", AppsXml("app.a|a.png", "app.evil|../../" + evil));
        string icon = TestEnv.Put(www, Catalog + "a.png", AdsTests.Png(4, 4));
        string evilIcon = TestEnv.Put(www, "http://www.games-catalog.example/" + evil, AdsTests.Png(7, 7));
        try {
            GetApps();
            // Both icons load (widths 4 and 7), but nothing is written outside the data folder.
            Assert.Equal(new[] { 4, 7 }, icons.Select(t => t.width));
            Assert.False(File.Exists(outside));

            File.Delete(icon);
            File.Delete(evilIcon);
            // Deleting the served icons and moving past an hour forces a new load whose icon
            // downloads fail.
            EngineHost.Step(3601f); // the last result is over an hour old
            GetApps();
            Assert.Equal(4, icons[0].width);
            // The first icon comes from the cache; the evil one was not cached, so it is null.
            Assert.Null(icons[1]);
        } finally {
            // Removes the outside file if one was written, so a failure does not leave it behind.
            File.Delete(outside);
        }
    }

    [Fact]
    public void ResultUnderAnHourOldIsGivenAgainWithoutLoading()
    {
        string www = TestEnv.Serve();
        TestEnv.Put(www, Catalog + "other-apps.xml", AppsXml("app.a|a.png"));
        GetApps();
        TestEnv.Put(www, Catalog + "other-apps.xml", AppsXml("app.new|a.png"));
        RecordApps again = null;
        // Within the hour the callback runs at once with the earlier list, ignoring the changed
        // server file.
        OtherApps.GetApps((a, t) => again = a);
        Assert.Equal("app.a", again.apps.Single().app_id);

        // Past the hour the list is loaded again and the new app shows.
        EngineHost.Step(3601f);
        GetApps();
        Assert.Equal("app.new", apps.apps.Single().app_id);
    }

    // ---- background sound

    [Fact]
    public void LevelEnvironmentMusicStarts()
    {
        TestEnv.Serve();
        var env = EngineHost.MakeAudioClip("env-3", 60f);
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3", g => g.soundEnvironment = env);
        ROOT.initROOT();
        ROOT.OpenGame("3");
        // Waits until the sound manager exists and its source plays the level's environment clip.
        Assert.True(Layout.Until(() => SoundManager.MANAGER != null && SoundManager.MANAGER.GetComponent<AudioSource>().isPlaying, 3f));
        Assert.Equal("env-3", SoundManager.MANAGER.GetComponent<AudioSource>().clip.name);
        Assert.Contains("env-3", EngineHost.PlayedClips);
    }

    [Fact]
    public void NewClipWaitsForTheOldToFadeOutAndStartsAtTheSetVolume()
    {
        SoundManager.init();
        var manager = SoundManager.MANAGER;
        var source = manager.GetComponent<AudioSource>();
        var a = EngineHost.MakeAudioClip("a", 60f);
        var b = EngineHost.MakeAudioClip("b", 60f);
        manager.startSound(a);
        EngineHost.Step();
        Assert.True(source.isPlaying);

        manager.startSound(b);
        // Starting b while a plays fades a out first: after 0.5 s a is still set at a partial
        // volume, and b takes over within another second.
        EngineHost.Run(0.5f);
        Assert.Same(a, source.clip);
        Assert.InRange(source.volume, 0.3f, 0.7f);
        Assert.True(Layout.Until(() => source.clip == b, 1f));
        // Each clip was played once, a then b.
        Assert.Equal(new[] { "a", "b" }, EngineHost.PlayedClips);

        manager.setVolume(0.4f);
        manager.startSound(a);
        Assert.True(Layout.Until(() => source.clip == a, 1f));
        // The clip started after setVolume plays at the set 0.4, not at full volume.
        Assert.Equal(0.4f, source.volume);
    }

    [Fact]
    public void MusicOffMutesAtLevelStartKeepsTheClipAndUnmuteStartsIt()
    {
        TestEnv.Serve();
        ACCOUNT.SetMusicState(false);
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3", g => g.soundEnvironment = EngineHost.MakeAudioClip("env-3", 60f));
        Layout.Level<GamePlaceTo>("scene-6", g => g.soundEnvironment = EngineHost.MakeAudioClip("env-6", 60f));
        ROOT.initROOT();
        // Parented under ROOT so it receives the messages sent there.
        var heard = new GameObject("heard").AddComponent<Heard>();
        heard.transform.SetParent(ROOT.Root.transform);
        ROOT.OpenGame("3");
        EngineHost.Run(1f);
        // With music off in the account, the manager is muted when the level starts.
        Assert.True(SoundManager.MANAGER.isMuted);
        ROOT.OpenGame("6");
        EngineHost.Run(1f);
        // No environment clip was played in either level while muted.
        Assert.DoesNotContain(EngineHost.PlayedClips, c => c.StartsWith("env"));
        Assert.Contains("DICTOR-OFF", heard.messages); // the kept clip stopped

        SoundManager.MANAGER.Unmute();
        // Unmuting plays the clip kept for the current level.
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Contains("env-6"), 1f));
        SoundManager.MANAGER.Mute();
        EngineHost.Run(1.5f);
        Assert.False(SoundManager.MANAGER.GetComponent<AudioSource>().isPlaying);
        SoundManager.MANAGER.Unmute();
        // Mute stops the source within 1.5 s, and the next unmute plays the same clip again,
        // making two plays.
        Assert.True(Layout.Until(() => EngineHost.PlayedClips.Count(c => c == "env-6") == 2, 1f));
    }

    [Fact]
    public void OneClipNameStartedTwiceWithinAQuarterSecondSoundsOnce()
    {
        var one = new GameObject("one");
        var two = new GameObject("two");
        Assert.NotNull(ObjBase.PlayAudio(one, EngineHost.MakeAudioClip("pop", 1f)));
        // A second clip with the same name on another object, started at once, returns null and is
        // not played.
        Assert.Null(ObjBase.PlayAudio(two, EngineHost.MakeAudioClip("pop", 1f)));
        // A different name plays at once.
        Assert.NotNull(ObjBase.PlayAudio(two, EngineHost.MakeAudioClip("ding", 1f)));
        EngineHost.Run(0.3f);
        // After 0.3 s, past the quarter second, the same name plays again.
        Assert.NotNull(ObjBase.PlayAudio(two, EngineHost.MakeAudioClip("pop", 1f)));
        Assert.Equal(new[] { "pop", "ding", "pop" }, EngineHost.PlayedClips);
    }
}
