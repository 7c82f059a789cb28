/*
 * Picks a clip by account language: Russian selects rus, any other eng.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioClipLocalized {
	public AudioClip eng;
	public AudioClip rus;

	public AudioClip audioClip {
		get {
			if (ACCOUNT.language == Language.Russian) return rus;
			return eng;
		}
	}
}
