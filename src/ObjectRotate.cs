/*
 * Spins the object about Z by rotationNumber times dir (iTween counts RotateBy amounts in whole
 * turns) over rotationTime, on a tap, a messageToStart message, or on Start and each enable when
 * startOnAwake is set; looping spins chain through the onComplete callback.
 */
using UnityEngine;

public class ObjectRotate: TouchObject {

	public float rotationTime = 1;
	public float rotationNumber = 1;
	public int dir = 1;
	public bool startOnAwake;
	public string messageToStart;

	public bool loop;
	public bool linear;

	private float startTime = -1;

	void Start() {
		if (startOnAwake) {
			activate (false);
		}
	}

	void OnEnable() {
		if (startOnAwake) {
			activate (false);
		}
	}

	private void activate(bool anyway=false)
	{
		// A new spin starts only before the first one or after the last one's time is up;
		// onComplete passes anyway to skip this.
		if (((startTime < 0) || (Time.time >= startTime + rotationTime)) || anyway) {
			startTime = Time.time;
			string easeType = "easeInOutSine";
			if (linear) {
				easeType = "linear";
			}
			if (loop) {
				easeType = "linear";
			}
			iTween.RotateBy (gameObject, iTween.Hash ("amount", new Vector3 (0,  0, rotationNumber * dir), 
				"time", rotationTime,
				"easetype", easeType,
				"oncomplete", "onComplete"));
		}
	}

	void onComplete() {
		if (loop) {
			activate (true);
		}
	}
	protected override void CatchMessage (string message)
	{
		if ((message != null) && (message.Length > 0)) {
			if (message == messageToStart) {
				activateOnTap ();
			}
		}
	}
	protected override void onTapAction ()
	{
		activate ();
	}
}
