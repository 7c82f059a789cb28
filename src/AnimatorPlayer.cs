/*
 * Maps named messages to an Animator trigger and a sound. CatchMessage handles every item whose
 * message matches, not only the first. It sets the trigger when an Animator is present and plays
 * the localized clip if one is set, otherwise a plain clip, through ObjBase.PlayAudio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AnimatorPlayerItem{
	public string trigger;
	public string message;
	public List<AudioClip> audios;
	public List<AudioClipLocalized> audiosLoc;

	private Randomizer rndAudio;
	private Randomizer rndAudioLoc;
	
	/// <summary>
	/// The Randomizer is built on first read with the list's count at that time and picks the
	/// index.
	/// </summary>
	public AudioClip audio{
		get{
			if(audios==null || audios.Count<1) return null;
			if(rndAudio==null) rndAudio=new Randomizer(audios.Count);
			return audios[rndAudio.GetRandom()];
		}
	}
	
	public AudioClip audioLoc{
		get{
			if(audiosLoc==null || audiosLoc.Count<1) return null;
			if(rndAudioLoc==null) rndAudioLoc = new Randomizer(audiosLoc.Count);
			return audiosLoc[rndAudioLoc.GetRandom()].audioClip;
		}
	}
}

public class AnimatorPlayer : MonoBehaviour {
    public List<AnimatorPlayerItem> items;
	
	protected void CatchMessage(string message) {
        foreach (var i in items) {
			if(i!=null && i.message==message){
                Animator anim = GetComponent<Animator>();
                if (anim != null) anim.SetTrigger(i.trigger);


                var loc = i.audioLoc;
                if (loc != null) ObjBase.PlayAudio(this.gameObject,loc);
                else
                {
                    var fixed_aud = i.audio;
                    if (fixed_aud != null) ObjBase.PlayAudio(this.gameObject, fixed_aud);
                    
                }
            }
		}
	}
}
