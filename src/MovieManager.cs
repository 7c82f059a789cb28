/*
 * Downloads a fixed, ordered list of page and level media urls into local storage, one request at
 * a time, and tracks what fraction of that list is stored. Update waits for localization, then
 * runs CheckMovies on the first ready frame and on every language change. CheckMovies starts a
 * download for the first url that is neither recorded nor on disk. The LoadMovie coroutine saves
 * the file and calls OnLoadComplete, which records the url, recomputes the rate and either raises
 * onLoadComplete or calls CheckMovies again, so downloads chain one after another. The url list
 * and rate are static and shared through the static query methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class MovieManager : MonoBehaviour {
    public static MovieManager Instance;
    public UnityEvent onLoadComplete;

    /// <summary>
    /// Holds urls either downloaded here or found already on disk. CalcLoadedRate prunes it to the
    /// current url list.
    /// </summary>
    private static List<string> loaded_urls; // urls contained locally

    /// <summary>
    /// Non-null while a request is in flight, which lets Download ignore further calls so only one
    /// request runs at a time.
    /// </summary>
    private UnityWebRequest www;
    private Language currLanguage;
    /// <summary>
    /// Forces one CheckMovies from Update even when the language has not changed.
    /// </summary>
    private bool first = true;

    /// <summary>
    /// Fraction of listed urls that are stored, from 0 up to 1; IsReady treats 1 or more as
    /// complete.
    /// </summary>
    static private float loaded_rate = 0;

    void Awake() {
        Instance = this; // STATIC SINGLETON!!
        // A fresh event replaces any earlier one, so listeners must subscribe after Awake.
        onLoadComplete = new UnityEvent();
    }

    static public bool IsURLLoaded(string url) {
        if (loaded_urls == null || loaded_urls.Count < 1) { return false; }
        return loaded_urls.Contains(url);
    }

    private void AddURLLoaded(string url) {
        if (loaded_urls == null) { loaded_urls = new List<string>(); }
        if (!loaded_urls.Contains(url)) {
            loaded_urls.Add(url);
        }
    }

    /// <summary>
    /// Null fields are skipped but empty strings are kept; DownloadUrl and the rate calculation
    /// ignore those.
    /// </summary>
    private List<string> CollectURLS(RecordLevel level) {
        List<string> result = new List<string>();
        if (level.intro_url != null) { result.Add(level.intro_url); }
        if (level.finish_url != null) { result.Add(level.finish_url); }
        if (level.fail_url != null) { result.Add(level.fail_url); }
        if (level.video != null) { result.Add(level.video); }
        return result;
    }

    /// <summary>
    /// The order here is the download order: start and main pages, level zero's clips, the cartoons
    /// file, the remaining levels, then purchase, parent-gate and end pages.
    /// </summary>
    private List<string> CollectURLS() {
        List<string> urls = new List<string>();
        RecordLevel[] levels = LEVELS.GetLevels();
        urls.Add(LEVELS.GetPageDictorURL("start"));
        urls.Add(LEVELS.GetPageDictorURL("main"));
        // Indexing element zero requires at least one level.
        urls.AddRange(CollectURLS(levels[ 0 ])); // movie number zero
        urls.Add(ACCOUNT.movieURL.getString());  // get cartoons
        for (int i = 1; i < levels.Length; i++) {
            urls.AddRange(CollectURLS(levels[ i ]));
        }
        urls.Add(LEVELS.GetPageDictorURL("purchase"));
        urls.Add(LEVELS.GetPageDictorURL("parent-gate"));
        urls.Add(LEVELS.GetPageDictorURL("end"));
        return urls;
    }

    /// <summary>
    /// Besides returning the rate, this drops recorded urls that no longer appear in the list, so
    /// stale entries stop counting toward completion.
    /// </summary>
    private float CalcLoadedRate(List<string> urls = null) {
        if (loaded_urls != null) {
            if (urls == null) { urls = CollectURLS(); }
            List<string> wrongs = new List<string>();
            foreach (string url in loaded_urls) {
                if (!urls.Contains(url)) {
                    wrongs.Add(url);
                }
            }
            if (wrongs.Count > 0) { // delete wrong movies.
                foreach (string url in wrongs) {
                    loaded_urls.Remove(url);
                }
            }
            // E.g. 3 stored of 12 listed gives 0.25; a url listed twice counts once, an empty one
            // not at all.
            return (float)loaded_urls.Count / urls.Where(u => !string.IsNullOrEmpty(u)).Distinct().Count();
        }
        return 0;
    }

    private void CheckMovies() {
        first = false;
        List<string> urls = CollectURLS();
        loaded_rate = CalcLoadedRate(urls);
        // Stops at the first url that starts a download; the rest are reached as OnLoadComplete
        // calls back in here.
        for (int ti = 0; ti < urls.Count; ti++) {
            if (DownloadUrl(urls[ ti ])) {
                return;
            }
        }
        // No download was started, so completion is evaluated directly with no new url.
        OnLoadComplete(null);
    }

    private bool DownloadUrl(string url) {
        if (string.IsNullOrEmpty(url)) { return false; }
        // A file already on disk counts as loaded without a request.
        if (IsURLLoaded(url) == false && HasFile(url) == false) {
            Download(url);
            return true;
        }
        else {
            AddURLLoaded(url); // add loaded (the File) is existed
            return false;
        }
    }

    private void Download(string url) {
        // Returns quietly while a request runs, yet DownloadUrl still reports a started download.
        if (www != null) { return; }
        StartCoroutine(LoadMovie(url));
    }

    /// <summary>
    /// E.g. "a/b/clip.mp4" gives "clip.mp4"; a url with no slash is returned whole, so urls sharing
    /// a last segment share one local file.
    /// </summary>
    static public string GetFileName(string url) {
        string[] strs = url.Split('/');
        if (strs != null && strs.Length > 1) {
            return strs[ strs.Length - 1 ];
        }
        return url;
    }

    static public bool HasCartoons() {
        string path = GetCartoonsLocalPath();
        return path != null && File.Exists(path);
    }

    /// <summary>
    /// Prefers the stored file, else the remote url.
    /// </summary>
    static public string GetCartoonsPath() {
        if (HasCartoons()) { return GetCartoonsLocalPath(); }
        return ACCOUNT.movieURL.getString();
    }

    static public bool HasFile(string url) {
        string path = GetFileLocalPath(url);
        return path != null && File.Exists(path);
    }

    static public bool HasMovie(string level_id) {
        string path = GetMovieLocalPath(level_id);
        return path != null && File.Exists(path);
    }

    /// <summary>
    /// Returns null when the level id is unknown.
    /// </summary>
    static public string GetMoviePath(string level_id) {
        if (HasMovie(level_id)) { return GetMovieLocalPath(level_id); }
        RecordLevel level = LEVELS.GetLevel(level_id);
        if (level != null) { return level.video; }// return remote url.
        return null;
    }

    static private string GetCartoonsLocalPath() {
        string filename = GetFileName(ACCOUNT.movieURL.getString());
        return (XMLStoreClass.getPath()) + filename;
    }

    static private string GetMovieLocalPath(string level_id) {
        return GetMovieLocalPath(LEVELS.GetLevel(level_id));
    }

    static private string GetMovieLocalPath(RecordLevel level) {
        if (level != null && level.video != null) {
            return GetFileLocalPath(level.video);
        }
        return null;
    }

    static private string GetFileLocalPath(string url) {
        string filename = GetFileName(url);
        return (XMLStoreClass.getPath()) + filename;
    }

    private IEnumerator LoadMovie(string url) {
        // The suffix goes only on the request; the local name comes from the bare url.
        using (www = UnityWebRequest.Get(url + Tools.DefaultURLSfx())) {
            yield return www.Send();

            // A network error, an HTTP error status or a "not found" body still marks the url as
            // handled, so the chain moves on to the next clip and that url is not requested again
            // while loaded_urls holds it.
            if (www.isNetworkError || www.isHttpError || (www.downloadHandler != null && www.downloadHandler.text != null && www.downloadHandler.text.ToLower().Contains("not found"))) {
                www = null;
                OnLoadComplete(url);
            } else {
                byte[] btArray = www.downloadHandler.data;
                File.WriteAllBytes((XMLStoreClass.getPath()) + GetFileName(url), btArray);
                www = null;
                OnLoadComplete(url);
            }
        }
    }

    /// <summary>
    /// url is null when CheckMovies found nothing to download.
    /// </summary>
    private void OnLoadComplete(string url) {
        if (url != null) {
            AddURLLoaded(url);
        }
        loaded_rate = CalcLoadedRate();
        if (loaded_rate >= 1) {
            onLoadComplete.Invoke();
        } else {
            // Continues the chain with the next missing url.
            CheckMovies();
        }
    }

    static public float GetLoadedRate() { return loaded_rate; }

    static public bool IsReady() {
        return loaded_rate >= 1;
    }

    void Update() {
        // Nothing runs until localization is ready.
        if (RecordLocalization.IsReady() == false) { return; }

        if (currLanguage != ACCOUNT.language || first) {
            currLanguage = ACCOUNT.language;
            CheckMovies();
        }
    }

}
