/*
 * Plays a collision sound chosen by the other collider's tag. Each item pairs a tag with clips and
 * picks one through a lazily created Randomizer. Nothing plays while this object's AudioSource is
 * already playing.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ObjectCollisionSound_Item {
	public string tag;
	public List<AudioClip> sounds;

	private Randomizer rnd = null;
	public AudioClip sound
	{
		get
		{
			if (rnd == null && sounds != null && sounds.Count > 0) {
				rnd = new Randomizer(sounds.Count);
			}
			return sounds[rnd.GetRandom()];
		}
	}
}

public class ObjectCollisionSound : MonoBehaviour {

	public List<ObjectCollisionSound_Item> items;

	AudioSource _audio;
	AudioSource audio
	{
		get
		{
			if (_audio == null) {
				_audio = GetComponent<AudioSource>();
			}
			return _audio;
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (audio == null || !audio.isPlaying) {
			foreach(ObjectCollisionSound_Item it in items) {
				// Every item with a matching tag plays through ObjBase.PlayAudio, which drops a
				// clip name repeated within 0.25 s.
				if (collision.collider.gameObject.tag == it.tag) {
					ObjBase.PlayAudio(gameObject, it.sound);
				}
			}
		}
	}
}
