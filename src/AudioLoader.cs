/*
 * Loads an audio clip from a local file named after a url once MovieManager reports it present,
 * then hands it to a callback. Get reuses or adds one AudioLoader per GameObject. While the file
 * is missing, CheckLoad sets checkTime one second ahead and Update retries then; checkTime -1
 * turns polling off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioLoader:MonoBehaviour{
    public static void Get(GameObject parent, string url, Action<AudioClip> onComplete) {
        var al = parent.GetComponent<AudioLoader>();
        if (al == null) al = parent.AddComponent<AudioLoader>();
        al.Load(url, onComplete);
    }

    IEnumerator ieLoad;
    /// <summary>
    /// Only the latest callback is kept, so an earlier caller waiting on the same loader is not
    /// called.
    /// </summary>
    Action<AudioClip> onComplete;
    string url;

    void Load(string url, Action<AudioClip> onComplete) {
        this.onComplete = onComplete;
        // A load of another url still running is stopped, so the new url is loaded in its place.
        if (ieLoad != null && url != this.url) { StopCoroutine(ieLoad); ieLoad = null; }
        this.url = url;
        CheckLoad();
    }

    float checkTime = -1;
    void CheckLoad() {
        if (MovieManager.HasFile(url)) {
            // Only one load per loader; later calls for the same url while ieLoad is set do not
            // start another.
            if (ieLoad == null) {
                var file = XMLStoreClass.getPath() + MovieManager.GetFileName(url);
                ieLoad = IELoad(file);
                StartCoroutine(ieLoad);
                checkTime = -1;
            }
        } else {
            checkTime = Time.realtimeSinceStartup + 1;
        }
        
    }

    IEnumerator IELoad(string fileName) {
        WWW www = new WWW("file:///"+fileName);
        // Files whose name contains .ogg load as Ogg Vorbis, and all others as WAV.
        AudioType type = fileName.Contains(".ogg") ? AudioType.OGGVORBIS : AudioType.WAV;
		while (!www.isDone) {yield return null;}

        AudioClip loadedClip = null;
		// On an error, or a response whose text mentions not found, the callback gets null instead
		// of a clip.
		if (!string.IsNullOrEmpty (www.error)
			|| (!string.IsNullOrEmpty (www.text)
				&& www.text.ToLower ().Contains ("not found"))) {
			Debug.Log ("! ! ! ! ! ! ! " + fileName + " can't load error=" + www.error + " text=" + www.text);
		} else {
			loadedClip = www.GetAudioClip(true, true, type);
		}

        ieLoad = null;
        if (onComplete != null) onComplete(loadedClip);
    }

    private void OnDestroy() {
        if(ieLoad!=null) StopCoroutine(ieLoad);
    }

    private void Update() {
        if (checkTime > 0 && Time.realtimeSinceStartup > checkTime) CheckLoad();
    }
}
