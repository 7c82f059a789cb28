/*
 * Declares serializable data records for account state, per-scene results, arenas and app entries,
 * plus a holder for one untyped value. Only RecordArena has logic: it maps a 1-based star count
 * onto its awards array.
 */
using System;
using UnityEngine;

internal class ValueObject {
    public object val;

    public ValueObject () {

    }
    public ValueObject(object aVal) {
        this.val = aVal;
    }
}

[Serializable]
public class Weapon {
    public string id;
    public uint count;
}

[Serializable]
public class RecordResult {
    public string scene_id;
    public int stars;
    public int fails_inrow;
    public long first_win_time;
    
    /// <summary>
    /// Declared without override, so it hides object.ToString and runs only when called through a
    /// RecordResult-typed reference; it reports scene_id and stars only.
    /// </summary>
    public string ToString() {
        return "RecordResult[ scene_id=" + this.scene_id + ", stars=" + this.stars.ToString() + "]";
    }
}

[Serializable]
public class RecordAccount {
    public enum SEX {
        UNKNOWN,
        MALE,
        FEMALE
    };

    public Money money;
    public int score;
    public RecordResult[] results;
    public string[] quest_complete_ids;
    public RecordAccount.Version version;
    public bool musicOn;
    public bool soundOn;
    public Language language;
    public bool microphoneOn;
    public int[] puzzle_ixs;
    public bool xk;
    public string movie_path;

    public enum Version {
        WILD,
        FULL,
        LITE
    }

    /// <summary>
    /// As with RecordResult, this hides rather than overrides object.ToString.
    /// </summary>
    public string ToString() {
        return "RecordAccount[version=" + this.version.ToString() + ", money=" + this.money + "]";   
    }

}

[Serializable]
public class RecordAppsData {
    public string app_id;
    public string app_name;
    public string icon_url;
    public string about;
    public string appstore;
    public string googleplay;
}

[Serializable]
public class RecordArena {

    public string id;
    public string visual;
    public uint requireStars;
    public RecordAward[] awards;
    public uint[] time_per_star;

    /// <summary>
    /// Stars are 1-based: stars 3 reads awards[2]. Stars 0, a count above awards.Length, or a null
    /// awards array all return null instead of throwing.
    /// </summary>
    public RecordAward getAward( int stars ) {
        int i = stars - 1;
        if( this.awards == null || i < 0 || i > this.awards.Length - 1 ) {
            return null;
        } else {
            return this.awards[ i ];
        }
    }

    public string getSceneName() {
        return this.visual;
    }
}
