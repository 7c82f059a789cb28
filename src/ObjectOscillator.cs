/*
 * Moves the object back and forth in its local XY plane around where it stood when started, along
 * a sine wave that shrinks to zero over actionTime, or keeps full size when looping. A tap,
 * startOnAwake or a message equal to messageToStart calls activate, which records the start
 * position and picks the direction signs. Each Update_This call then sets the position from
 * getVector, and Stop or the end of a non-looping run puts the object back at that start.
 */
using UnityEngine;

public class ObjectOscillator: TouchObject
{ 

	public float maxDX  = 20;
	public float maxDY = 20;
	public float actionTime = 1;
	public float dir;
	public float oscillNum = 3;


	public string messageToStart;
	public string messageOnFinish;


	public bool startOnAwake;

	public bool loop;
	public bool half;

	private Vector3 startPosition  = Vector3.zero;

	private bool isON;
	private float startTime;
	private float dirSignX = 1;
	private float dirSignY = 1;

	void Start () {
		if (startOnAwake) {
			activate ();
		}
	}

	protected override void Update_This ()
	{
		if (isON) {
			float dtime = Time.time - startTime;
			if (dtime >= actionTime) {
				if (loop) {
					startTime = Time.time;
				} else {
					isON = false;
					if (messageOnFinish != null && messageOnFinish.Length > 0) {
						SendMessage (messageOnFinish);
					}
				}
				transform.localPosition = startPosition;
			} else {
				transform.localPosition = startPosition + getVector (dtime);
			}
		}
	}

	/// <summary>
	/// Example with oscillNum 3, actionTime 1, maxDX 20 and dtime 0.25: the sine is sin(1.5π) = -1
	/// and the fade is 0.75, so x = -15 times dirSignX; half folds every swing onto the dirSign
	/// side.
	/// </summary>
	Vector3 getVector(float dtime)
	{
		float sx = Mathf.Sin (oscillNum * 2f * Mathf.PI * dtime / actionTime);
		float sy = Mathf.Sin (oscillNum * 2f * Mathf.PI * dtime / actionTime);
		float x = dirSignX * sx * maxDX * (actionTime - dtime) / actionTime;
		float y =  dirSignY *sy * maxDY  * (actionTime - dtime) / actionTime;
		if (loop) {
			x = dirSignX * maxDX * sx;
			y = dirSignY * maxDY * sy;
		}
		if (half) {
			x = Mathf.Abs (x) * dirSignX;
			y = Mathf.Abs (y) * dirSignY;
		}
		return new Vector3 (x, y, 0);
	}

	private void activate()
	{
		if (!isON) {
			isON = true;
			if (dir == 0) {
				dirSignX = 1 - 2 * Mathf.Round (Random.Range (0f, 1f));
				dirSignY = 1 - 2 * Mathf.Round (Random.Range (0f, 1f));
			} else {
				dirSignX = dirSignY = dir;
			}
			startTime = Time.time;
			startPosition = transform.localPosition;
		}
	}

	public void Stop()
	{
		isON = false;
		startTime = 0;
		transform.localPosition = startPosition;
	}

	protected override void CatchMessage (string message)
	{
		if ((message != null) && (message.Length > 0)) {
			if (message == messageToStart) {
				activate ();
			}
		}
	}

	protected override void onTapAction ()
	{
		activate ();
	}
}
