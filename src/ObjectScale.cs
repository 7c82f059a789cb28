/*
 * Pulses the local scale from its current size up to scaleTo times it and back, number times
 * within scaleTime, started by a tap, Play, startMessage or startOnAwake; Stop restores the
 * recorded scale.
 */
using UnityEngine;

public class ObjectScale: TouchObject
{
	public float scaleTo = 1.5f;
	public float scaleTime = 1;
	public int number = 1;
	public string startMessage;
	public bool startOnAwake;

	public bool loop;


	private Vector3 startScale = Vector3.zero;
	private float startTime = -1;

	private bool onScale;

	void Start() {
		if (startOnAwake) {
			activateOnTap ();
		}
	}

	public void Play() {
		onTapAction ();
	}

	public void Stop() {
		onScale = false;
		transform.localScale = startScale;
	}

	protected override void Update_This ()
	{
		if (onScale) {
			if (onTapMessageOn) {
                onTapMessageOn = false;
            }

			float dtime = Time.time - startTime;
			if (dtime < scaleTime) {
				float f = Mathf.Cos (2 * Mathf.PI * dtime * number / scaleTime);
				// The factor is 1 + (1 - cos)/2 * (scaleTo - 1): with number 1, scaleTime 1 and
				// scaleTo 1.5, dtime 0.5 gives cos π = -1 and factor 1.5, while dtime 0 gives 1.
				transform.localScale = startScale * (1f + 0.5f * (1f - f) * (scaleTo - 1f));
			} else {
				if (!loop) {
					transform.localScale = startScale;
					onScale = false;
					onTapMessageOn = true;
				} else {
					startTime = Time.time;
				}
			}
		}
	}
	protected override void onTapAction ()
	{
		if (!onScale) {
			startScale = transform.localScale;
			startTime = Time.time;
			onScale = true;
		}
	}
	protected override void CatchMessage (string message)
	{
		if ((message != null) && (message.Length > 0)) {
			if (message == startMessage) {
				activateOnTap ();
			}
		}
	}
}
