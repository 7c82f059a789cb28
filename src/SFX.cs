/*
 * Activate resets the object to full opacity, restarts its Animation clip if it has one, fades
 * alpha to zero with iTween when fade is set, and plays onActivateAudio.
 */
using UnityEngine;

public class SFX : ObjBase
{
	public iTween.EaseType fadeEaseType = iTween.EaseType.easeInExpo;

	public bool fade;

	public AudioClip onActivateAudio;

	private Animation anime;

	private Animation getAnime()
	{
		if (anime == null)
		{
			anime = base.gameObject.GetComponent<Animation>();
		}
		return anime;
	}

	public void Activate()
	{
		float fadeTime = 0.5f;
		SetAlpha(1f);
		Animation anime = getAnime();
		if (anime != null)
		{
			// The fade lasts as long as the animation clip, falling back to 0.5 seconds when no
			// Animation component exists.
			fadeTime = anime.clip.length;
			anime[anime.clip.name].time = 0f;
			anime.Play();
		}
		if (fade)
		{
			iTween.FadeTo(base.gameObject, iTween.Hash("alpha", 0, "time", fadeTime, "easetype", fadeEaseType));
		}
		playAudio(onActivateAudio);
	}
}
