/*
 * Pairs one audio clip with a start time in two public fields.
 */
using UnityEngine;

internal class AudioData {
    public AudioClip clip;
    public float startTime;
}
