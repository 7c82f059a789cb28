/*
 * Drives a legacy Animation's playback speed from how fast the object moves in local space. Start
 * begins it paused at speed 0, and each frame the position change, weighted per axis by rate and
 * summed, is divided by the time elapsed.
 */
using UnityEngine;

public class ObjectAnimatorOnMove : ObjBase {

	Animation anime;

	private Vector3 lastPos = Vector3.zero;
	private float lastTime = -1;

	public Vector3 rate = Vector3.one;

	void Start()
	{
		lastPos = transform.localPosition;
		lastTime = Time.time;

		anime = GetComponent<Animation> ();
		if (anime != null) {
			SetAnimationSpeed(anime, 0f);
			anime.Play();
		} else {
			Debug.Log("no animation found");
		}
	}

	void Update()
	{
		if (anime != null) {
			float timeoffset = Time.time - lastTime;
			if (timeoffset > 0) {
				Vector3 offset = transform.localPosition - lastPos;
				Vector3 rateOffset = new Vector3(offset.x * rate.x, offset.y * rate.y, offset.z * rate.z);
				// Axes are summed with sign, so opposite moves cancel; an offset of (0.2, 0, 0)
				// over 0.1 s with rate one gives speed 2, and moving along -x gives -2.
				float speed = (rateOffset.x + rateOffset.y + rateOffset.z) / timeoffset;
				SetAnimationSpeed (anime, speed);
			}

			lastPos = transform.localPosition;
			lastTime = Time.time;
		}
	}
}
