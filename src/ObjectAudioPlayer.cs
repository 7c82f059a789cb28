/*
 * Plays clips from the list back to back, each picked by a Randomizer. A coroutine waits for the
 * clip's length and then starts the next, so playback continues until Stop, disable or destroy.
 * iePlay doubles as a busy flag: Play does nothing while a wait is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjectAudioPlayer : MonoBehaviour {

	public List<AudioClip> clips;
	public bool startOnAwake = false;

	Randomizer rnd = null;

	IEnumerator iePlay;
	AudioSource _audioSource;
	AudioSource audioSource
	{
		get
		{
			if (_audioSource == null)
			{
				_audioSource = GetComponent<AudioSource>();
			}
			return _audioSource;
		}
	}

	void OnEnable()
	{
		if (audioSource != null)
		{
			audioSource.playOnAwake = false;
		}
		if (startOnAwake)
		{
			Play();
		}
	}
	
	/// <summary>
	/// Clears iePlay before calling Play so its guard admits the next clip.
	/// </summary>
	IEnumerator IEPlay(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		iePlay = null;
		Play();
	}
	
	public void Play()
	{
		if (iePlay == null)
		{
			if (rnd == null)
			{
				rnd = new Randomizer(clips.Count);
			}
			
			AudioClip clip = clips[rnd.GetRandom()];
			
			if (audioSource != null)
			{
				audioSource.clip = clip;
				audioSource.Play();
			}
			else
			{
				// Without an AudioSource, this goes through ObjBase.PlayAudio, which adds one and
				// may drop a clip replayed within 0.25 s; the wait starts either way.
				ObjBase.PlayAudio(gameObject, clip);
			}
			
			iePlay = IEPlay(clip.length);
			StartCoroutine(iePlay);
		}
	}
	
	public void Stop()
	{
		if (audioSource != null)
		{
			audioSource.Stop();
		}
		if (iePlay != null)
		{
			StopCoroutine(iePlay);
		}
		iePlay = null;
	}
	
	void OnDisable()
	{
		Stop();
	}
	
	void OnDestroy()
	{
		Stop();
	}
}
