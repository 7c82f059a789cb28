/*
 * Rocks the object about Z through its own position, around the local rotation it had when
 * started, by a sine that fades over shakeTime, a steady sine when looping, or a triangle wave
 * when linear. Start picks dir 1 or -1 at random if none is set. Each Update_This call restores
 * the start rotation, then rotates by getAngle; a looping shake restarts at its end, and
 * messageToStop puts the start rotation back.
 */
using UnityEngine;

public class ObjectShaker: TouchObject {


	public float angleMax = 45;
	public float shakeTime = 1;
	public float dir;
	public float shakeNum = 1;
	public string messageToStart;
	public string messageToStop;

	public bool startOnAwake;
	
	public bool loop;
	public bool linear;
	public bool half;

	private bool isON;
	private float startTime;
	private float dirSign = 1;
	private Quaternion startRotation;

	void Start () {
		if (dir == 0) {
			// Random.Range(-1, 0) rounds to -1 or 0, so dir becomes -1 or 1.
			dir = 2 * Mathf.Round (Random.Range (-1f, 0f)) + 1;
		}
		if (startOnAwake) {
			activate ();
		}
	}

	protected override void Update_This ()
	{
		if (isON) {
			float dtime = Time.time - startTime;
			transform.localRotation = startRotation;
			if (dtime >= shakeTime) {
				isON = false;
				if (loop) {
					activate ();
				}
			} else {

				transform.RotateAround (transform.position, Vector3.back, getAngle (dtime));
			}
		}
	}

	float getAngle(float dtime)
	{
		float a = 0;
		float ct = shakeTime / shakeNum;
		float complexTime = dtime - Mathf.Floor(dtime / ct) * ct;
		if (linear) {
			// ccA is the phase in degrees within one shake, folded into a triangle: 0..90 rises to
			// 90, 90..270 falls to -90, 270..360 returns to 0. Example: ccA 300 gives -60, scaled
			// to -30 for angleMax 45.
			float ccA = 360 * complexTime / (shakeTime / shakeNum);
			a = ccA;
			if (ccA > 90) {
				a = 180 - ccA;
			}
			if (ccA > 270) {
				a = ccA - 360;
			}
			a = a/90 * angleMax * dirSign;
		} else {
			if (loop) {
				a = dirSign * angleMax * Mathf.Sin (complexTime * 2f * Mathf.PI * shakeNum / shakeTime);
			} else {
				a = dirSign * angleMax * (shakeTime - dtime) / shakeTime * Mathf.Sin (shakeNum * 2f * Mathf.PI * dtime / shakeTime);
			}
			if (half) {
				a = Mathf.Abs (a) * dirSign; ;
			}
		}
		return a;
	}

	private void activate()
	{
		if (!isON) {
			isON = true;
			startTime = Time.time;
			startRotation = transform.localRotation;
			if (dir == 0) {
				dirSign = 1- 2 * Mathf.Round (Random.Range (0f, 1f));
			} else {
				dirSign = dir;
			}
		}
	}

	protected override void onTapAction ()
	{
		activate ();
	}

	private void stopShake() {
		// A shaker that never started has no start rotation to put back.
		if (isON) transform.localRotation = startRotation;
		isON = false;
		startTime = 0;
	}
	protected override void CatchMessage (string message)
	{
		if ((message != null) && (message.Length > 0)) {
			if (message == messageToStart) {
				if (!isON) {
					activateOnTap ();
				}
			}
		}
		if (message == messageToStop) {
            stopShake();
        }
	}
}
