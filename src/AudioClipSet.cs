/*
 * Plays a random clip from audioClips through objBase, but only when objBase has no AudioSource or
 * it is not playing, so a playing clip is not cut off.
 */
using UnityEngine;

public class AudioClipSet {
	public AudioClip[] audioClips;
	public ObjBase objBase;
	
	Randomizer randomizer;

	public void Play() {
		if(randomizer==null) randomizer = new Randomizer(0, audioClips.Length-1);
		if((objBase.GetComponent<AudioSource>()==null || !objBase.GetComponent<AudioSource>().isPlaying) ) objBase.playAudio(audioClips[randomizer.GetRandom()]);
	}
	
	public void Stop() {
		if(objBase.GetComponent<AudioSource>()!=null) objBase.GetComponent<AudioSource>().Stop();
	}
}
