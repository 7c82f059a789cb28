/*
 * Pairs an array of animation clips with a Randomizer in two public fields.
 */
using UnityEngine;

internal class AnimationData {
    public AnimationClip[] clips;
    public Randomizer rnd;
}
