/*
 * Serves the app's own rewarded ads described in RecordAds: it picks the next entry, downloads its
 * picture and hands both to BannerMyShowController. Per-ad state, meaning the last show time and
 * whether the ad was clicked, is kept in an encrypted list loaded at init and saved after every
 * show. That state decides which ad comes next and when it may be shown again. After each show the
 * result is reported, the state saved, the caller told 1 for a click or 0 otherwise, and the next
 * ad prepared.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BannerMy : BANNER {
    /// <summary>
    /// Store name for the per-ad state list, kept apart from the shared config file.
    /// </summary>
    private const string states_path = "ads.states";

    private RecordAds recordAds;
    private RecordAdsData adsNext;
    private Texture adsTexture;

    private bool isShowing = false;
    /// <summary>
    /// Non-null while a picture download runs; Prepare and requestRewardedVideo check it so that
    /// only one download runs at a time.
    /// </summary>
    IEnumerator iePrepare = null;

    private List<RecordAdsState> adsStates;

    private bool inited = false;

    private static void OutDebug(object obj) {
    }

    private Action<int> onShowComplete = null;

    public override void init(RecordAds recordAds) {
        LoadStates();
        OnLoadRecordAdsComplete(recordAds);
    }

    private void LoadStates() {
        adsStates = (List<RecordAdsState>)XMLStoreClass.LoadFromEncrypted(typeof(List<RecordAdsState>), states_path);
        OutDebug("ADS STATES:");
        if (adsStates != null) {
            foreach (RecordAdsState state in adsStates) {
                OutDebug(state);
            }
        } else {
            OutDebug("NONE");
        }
    }

    private void SaveStates() {
        OutDebug("Save States: UtcNow=" + System.DateTime.UtcNow.ToString());
        foreach(RecordAdsState state in adsStates) {
            Debug.Log(state);
        }
        XMLStoreClass.SaveToEncrypted(adsStates, states_path);
    }

    /// <summary>
    /// Merges by ads_id: an existing entry takes the new date and turns clicked on if the incoming
    /// state is clicked, otherwise the state is appended. Null states are ignored.
    /// </summary>
    private void AddState(RecordAdsState state) {
        if (state == null) {
            return;
        }
        if (adsStates == null) {
            adsStates = new List<RecordAdsState>();
        }
        foreach(RecordAdsState buf in adsStates) {
            if (buf != null && buf.ads_id == state.ads_id) {
                if (state.clicked) {
                    buf.clicked = true;
                }
                buf.date = state.date;
                return;
            }
        }
        adsStates.Add(state);
    }

    private RecordAdsState GetState(int adsIndex) {
        if (adsIndex < 0 || adsIndex >= recordAds.ads.Length) {
            return null;
        }
        RecordAdsData ads = recordAds.ads[adsIndex];
        if (ads != null) {
            return GetState(ads.ads_id);
        }
        return null;
    }

    private RecordAdsState GetState(string ads_id) {

        if (adsStates != null) {
            foreach(RecordAdsState state in adsStates) {
                if (state != null && state.ads_id == ads_id) {
                    return state;
                }
            }
        }

        return null;
    }

    private void OnLoadRecordAdsComplete(RecordAds res) {
        if (res == null) {
            OutDebug("OnLoadRecordAdsComplete: Nothing loaded (res = NULL)");
            return;
        }
        OutDebug("OnLoadRecordAdsComplete: res=" + res);
        recordAds = res;
        Prepare();
    }

    /// <summary>
    /// The texture name holds its source url, so the picture is downloaded again only when the
    /// chosen ad changes or the previous download failed.
    /// </summary>
    private void Prepare() {
        if (recordAds != null) {
            adsNext = GetNextAds();
            OutDebug("Prepare: adsNext=" + (adsNext != null ? adsNext.ToString() : "NULL"));
            if (adsNext != null && iePrepare == null) {
                OutDebug("Prepare: " + adsNext.pic_url);
                if (adsTexture == null || adsTexture.name != adsNext.pic_url) {
                    
                    adsTexture = null;
                    iePrepare = IEPrepare(adsNext);
                    StartCoroutine(iePrepare);
                } else {
                    OutDebug("Prepare: texture already loaded");
                }
                
            }
        }
    }

    /// <summary>
    /// Gives the next allowed show time: the stored file time plus delay_mins, or a full day after
    /// a click. For example, a show at 12:00 with delay_mins 30 and no click gives 12:30. Missing
    /// state or ad data means now.
    /// </summary>
    private DateTime GetShowDate(RecordAdsState state, RecordAdsData ads) {
        if (state == null || ads == null) {
            return System.DateTime.UtcNow;
        } else {
            int dayDelay = 24 * 60; // in minutes
            int delayMins = state.clicked ? dayDelay : ads.delay_mins;
            return DateTime.FromFileTimeUtc(state.date).AddMinutes(delayMins);
        }
    }

    /// <summary>
    /// Considers only ads with a picture, a language equal to ACCOUNT.language or Unknown, and an
    /// empty or matching app_ids list. The first such ad that was never shown wins outright;
    /// otherwise the one with the smallest remaining wait, possibly already negative, is chosen.
    /// </summary>
    private RecordAdsData GetNextAds() {
        if (recordAds == null) {
            return null;
        }
        RecordAdsData res = null;
        double min = Double.MaxValue;
        foreach (RecordAdsData buf in recordAds.ads) {
            if (buf.pic_url != null && (buf.GetLanguage() == ACCOUNT.language || buf.GetLanguage() == Language.Unknown) && (buf.app_ids == null || buf.app_ids.Count < 1 || buf.app_ids.Contains("studio.rendanor.snowman"))) {
                RecordAdsState state = GetState(buf.ads_id);
                if (state == null) {
                    return buf;
                } else {
                    double next = (GetShowDate(state, buf) - DateTime.UtcNow).TotalSeconds;
                    if (res == null || next < min) {
                        res = buf;
                        min = next;
                    }
                }
            }
            
        }
        return res;
    }

    /// <summary>
    /// iePrepare is cleared before the error check so a failed download can be retried; on error
    /// adsTexture stays null and hasRewardedVideo reports false.
    /// </summary>
    IEnumerator IEPrepare(RecordAdsData ads) {
        WWW www = new WWW(ads.pic_url);
        yield return www;
        iePrepare = null;
        if (www.error != null) {
            yield break;
        }
        adsTexture = www.texture;
        adsTexture.name = ads.pic_url;
        OutDebug("Texture loaded: name=" + adsTexture.name + ", for ads=" + ads.ads_id);
    }

    /// <summary>
    /// Nothing is shown when no ad is prepared; BANNER.ShowRewardedVideo calls this only after
    /// hasRewardedVideo returned true.
    /// </summary>
    public override void showRewardedVideo(Action<int> onComplete) {
        onShowComplete = onComplete;
        if (adsNext != null) {
            Show(adsNext);
        }
    }

    private void Show(RecordAdsData ads) {
        isShowing = true;
        BannerMyShowController.Show(ads, adsTexture, OnPlayComplete);
    }

    /// <summary>
    /// Must run before the state is updated, because it compares against the saved clicked flag to
    /// tell a first click from a repeat.
    /// </summary>
    private void FlurryReport(RecordAdsState state, bool clicked) {
        RecordAdsState savedState = GetState(state.ads_id);
        string eventName = null;
        if (clicked) {
            if (savedState == null || !savedState.clicked) {
                eventName = "FirstClick";
            } else {
                eventName = "Click";
            }
        } else {
            eventName = "Closed";
        }
        FLURRY.sendEvent("MyBanner." + state.ads_id, eventName);
    }

    /// <summary>
    /// adsNext is the ad just shown; its saved state object is updated in place, and AddState
    /// appends it only when it is new.
    /// </summary>
    private void OnPlayComplete(bool clicked) {
        OutDebug("OnPlayComplete: bannerClicked=" + clicked);
        isShowing = false;
        RecordAdsState state = GetState(adsNext.ads_id);
        if (state == null) {
            state = new RecordAdsState() { ads_id = adsNext.ads_id };
        }
        FlurryReport(state, clicked);
        state.date = DateTime.UtcNow.ToFileTime();
        state.clicked = clicked;
        AddState(state);
        SaveStates();
        if (onShowComplete != null) {
            onShowComplete(clicked ? 1 : 0);
        }
        Prepare();
    }
    
    /// <summary>
    /// Ready only when no show is running, the picture is loaded, and the ad was either never shown
    /// or its delay has elapsed.
    /// </summary>
    public override bool hasRewardedVideo() {
        if (isShowing) {
            return false;
        }
        if (adsNext == null || adsTexture == null) {
            return false;
        }
        RecordAdsState state = GetState(adsNext.ads_id);
        if (state == null) {
            return true;
        }
        
        double next = (GetShowDate(state, adsNext) - DateTime.UtcNow).TotalSeconds;
        return next <= 0;
    }
    /// <summary>
    /// Starts a download only when no picture is loaded or loading, which recovers from an earlier
    /// failed download.
    /// </summary>
    public override void requestRewardedVideo() {
        if (adsTexture == null && iePrepare == null) {
            Prepare();
        }
        base.requestRewardedVideo();
    }
}
