// Saved progress: ACCOUNT over XMLStoreClass in persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class AccountTests : GameTest
{
    static string SaveFile { get { return Path.Combine(TestEnv.DataPath, "account.save"); } }

    // The saved format: base64 of the XML's bytes, each followed by a filler byte below 128.
    static string Decode(string saved)
    {
        // Checks the layout before decoding: an even byte count and every odd-index filler below
        // 128, then the even-index bytes are read as ASCII XML.
        byte[] all = Convert.FromBase64String(saved);
        Assert.Equal(0, all.Length % 2);
        Assert.All(all.Where((b, i) => i % 2 == 1), b => Assert.True(b < 128));
        return Encoding.ASCII.GetString(all.Where((b, i) => i % 2 == 0).ToArray());
    }

    static string Encode(string xml)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(xml);
        // Builds the same layout with 77 as every filler; for "<a>" the bytes are 60, 77, 97, 77,
        // 62, 77 before base64.
        return Convert.ToBase64String(bytes.SelectMany(b => new byte[] { b, 77 }).ToArray());
    }

    [Fact]
    public void AccountIsSavedInItsEncodedFormatAndReadsBackAfterReset()
    {
        // No Save is called here: the test expects these calls to have written account.save by
        // themselves.
        ACCOUNT.AddResults("1", 2);
        ACCOUNT.AddMoney(new Money { ingame = 7, real = 1 });
        ACCOUNT.AddScore(30);
        ACCOUNT.AddScore(10);
        ACCOUNT.SetLanguage(Language.Russian);
        ACCOUNT.SetMusicState(false);
        ACCOUNT.SetFull();
        string xml = Decode(File.ReadAllText(SaveFile));
        Assert.Contains("<scene_id>1</scene_id>", xml);
        Assert.Contains("<version>FULL</version>", xml);

        // Reset reloads from the file, so every value below must come back from disk; the score 40
        // is 30 + 10, since AddScore adds.
        ACCOUNT.Reset();
        Assert.Equal(2, ACCOUNT.GetStars("1"));
        Assert.Equal(7, ACCOUNT.GetMoney().ingame);
        Assert.Equal(1, ACCOUNT.GetMoney().real);
        Assert.Equal(40, ACCOUNT.GetScore());
        Assert.Equal(Language.Russian, ACCOUNT.language);
        Assert.False(ACCOUNT.GetMusicState());
        Assert.True(ACCOUNT.IsFull());

        // A save written earlier in that format is read as it is.
        File.WriteAllText(SaveFile, Encode(xml.Replace("<score>40</score>", "<score>55</score>")));
        ACCOUNT.Reset();
        Assert.Equal(55, ACCOUNT.GetScore());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("damaged!")]
    public void MissingOrDamagedFileGivesFreshFreeAccountSavedAtOnce(string content)
    {
        // With null no file is written; "damaged!" holds a character outside base64, so it cannot
        // decode.
        if (content != null) File.WriteAllText(SaveFile, content);
        Assert.Equal(RecordAccount.Version.LITE, ACCOUNT.GetVersion());
        Assert.Equal(0, ACCOUNT.GetMoney().ingame);
        Assert.True(ACCOUNT.GetMusicState());
        Assert.Equal(0, ACCOUNT.GetStars());
        // The fresh LITE account is expected on disk at once, already in the encoded layout.
        Assert.Contains("<version>LITE</version>", Decode(File.ReadAllText(SaveFile)));
    }

    [Fact]
    public void ResultsKeepBestStarsAndCountFailsInRow()
    {
        ACCOUNT.AddResults("1", 0);
        ACCOUNT.AddResults("1", 0);
        Assert.Equal(2, ACCOUNT.GetFailsInRow("1"));
        ACCOUNT.AddResults("1", 3);
        // A result with stars ends the run of fails: 0 and 0 give 2, then 3 stars gives 0.
        Assert.Equal(0, ACCOUNT.GetFailsInRow("1"));
        ACCOUNT.AddResults("1", 1);
        ACCOUNT.AddResults("1", 0);
        ACCOUNT.Reset();
        // Best stars are kept (3, not the later 1); the 1-star result ended the run, so the last 0
        // counts 1; an unplayed level counts 0.
        Assert.Equal(3, ACCOUNT.GetStars("1"));
        Assert.Equal(1, ACCOUNT.GetFailsInRow("1"));
        Assert.Equal(0, ACCOUNT.GetFailsInRow("2"));
    }

    [Fact]
    public void StarsTotalGiveOneLevelPerNineStars()
    {
        Assert.Equal(1, ACCOUNT.GetLevel());
        ACCOUNT.AddResults("1", 3);
        ACCOUNT.AddResults("2", 3);
        ACCOUNT.AddResults("3", 2);
        Assert.Equal(8, ACCOUNT.GetStars());
        Assert.Equal(1, ACCOUNT.GetLevel());
        ACCOUNT.AddResults("3", 3);
        // Only the best result per level counts: level 3 at 2 then 3 stars makes 3 + 3 + 3 = 9,
        // and these rows fit level = 1 + stars / 9.
        Assert.Equal(9, ACCOUNT.GetStars());
        Assert.Equal(2, ACCOUNT.GetLevel());
    }

    class Listener : MonoBehaviour
    {
        public List<string> got = new List<string>();
        void CatchMessage(string message) { got.Add(message); }
    }

    [Fact]
    public void MoneyAndAwardsAreSavedAndToldToRoot()
    {
        TestEnv.Serve();
        ROOT.initROOT();
        var listener = new GameObject("listener").AddComponent<Listener>();
        // Parented under ROOT.Root so that messages told to the root can reach it through
        // CatchMessage.
        listener.transform.SetParent(ROOT.Root.transform);
        ACCOUNT.AddMoney(new Money { ingame = 10, special = 2 });
        ACCOUNT.DecMoney(new Money { ingame = 3, special = 2 });
        ACCOUNT.AddAward(new RecordAward { money = new Money { ingame = 5 } });
        ACCOUNT.AddAward(new RecordAward());
        ACCOUNT.Reset();
        // After the reload ingame is 10 - 3 + 5 = 12 and special 2 - 2 = 0; of the four changes,
        // exactly three MESSAGE_CHANGED messages are expected.
        Assert.Equal(12, ACCOUNT.GetMoney().ingame);
        Assert.Equal(0, ACCOUNT.GetMoney().special);
        Assert.Equal(3, listener.got.Count(m => m == ACCOUNT.MESSAGE_CHANGED));
    }

    [Fact]
    public void SavedMusicOffMutesTheNextLevel()
    {
        ACCOUNT.SetMusicState(false);
        // Save then Reset makes the music flag come from disk before level 3 opens; the test waits
        // for the game and expects the sound manager muted.
        ACCOUNT.Save();
        ACCOUNT.Reset();
        TestEnv.Serve();
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3");
        ROOT.initROOT();
        ROOT.OpenGame("3");
        Assert.True(Layout.Until(() => Game.GetCurrGame() != null));
        Assert.True(SoundManager.MANAGER.IsMuted());
    }

    [Fact]
    public void LevelsUnlockedFollowTheTiers()
    {
        // Unlock counts move by tiers, not by one: 8 at start, one 3-star result plus an update
        // drops it to 2, and asking for 3 gives the next tier, 8; IsFreeLevel follows the count.
        Assert.Equal(8, ACCOUNT.GetLevelsUnlocked());
        ACCOUNT.AddResults("1", 3);
        ACCOUNT.UpdateLevelsUnlocked();
        Assert.Equal(2, ACCOUNT.GetLevelsUnlocked());
        Assert.True(LEVELS.IsFreeLevel("2"));
        Assert.False(LEVELS.IsFreeLevel("3"));
        // one more level, as watching ads gives (GameIAP): the next tier
        ACCOUNT.UpdateLevelsUnlocked(ACCOUNT.GetLevelsUnlocked() + 1);
        Assert.Equal(8, ACCOUNT.GetLevelsUnlocked());
        Assert.True(LEVELS.IsFreeLevel("8"));
        Assert.False(LEVELS.IsFreeLevel("9"));
    }

    /// <summary>
    /// In these rows FULL shows no ads, ads are available only with 8 unlocked outside FULL, and
    /// LITE is always in ads mode while WILD is only at 8.
    /// </summary>
    [Theory]
    [InlineData(RecordAccount.Version.LITE, 2, false, true)]
    [InlineData(RecordAccount.Version.LITE, 8, true, true)]
    [InlineData(RecordAccount.Version.FULL, 8, false, false)]
    [InlineData(RecordAccount.Version.WILD, 2, false, false)]
    [InlineData(RecordAccount.Version.WILD, 8, true, true)]
    public void AdsRules(RecordAccount.Version version, int unlocked, bool available, bool adsMode)
    {
        ACCOUNT.SetVersion(version);
        ACCOUNT.SetLevelsUnlocked(unlocked);
        Assert.Equal(available, ACCOUNT.IsAdsAvailable());
        Assert.Equal(adsMode, ACCOUNT.IsAdsMode());
    }
}
