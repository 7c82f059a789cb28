/*
 * Lets the player turn the object about Z by dragging around its centre, turning the objects named
 * in linkedNames by the same angle. Awake collects those objects, applies an optional random
 * starting angle and gives each direct child an ObjectRotorChild, so touches on children also
 * reach setRotation. Update_This feeds the touch point to setRotation while touching and clears
 * the last point otherwise; setRotation sends checkRotationMessage once the turn in one direction
 * reaches checkRotationAngle.
 */
using System.Collections;
using UnityEngine;

public class ObjectRotor: TouchObject
{
	public string messageToStart;

	public bool randomOnStart;

	public bool rotateByChilds;
	public string[] linkedNames;

	private UnityEngine.Vector2 lastTouchPoint =  NULL_VECTOR2;

	private float lastA;
	private ArrayList linkedRotors;

	public float checkRotationAngle;
	public string checkRotationMessage;
	public bool checkOnce = true;

	public float checkDelay = 2;
	private float startRotation;
	private float checkTime = -1;

	private void Awake()
	{
		if (linkedNames != null) {
			if (linkedNames.Length > 0) {
				for (int i = 0; i < linkedNames.Length; i++) {
					GameObject go = GameObject.Find (linkedNames [i]);
					if (go != null) {
						if (linkedRotors == null) {
							linkedRotors = new ArrayList ();
						}
						linkedRotors.Add (go);
					}
				}
			}
		}

		if (randomOnStart) {
			lastA = UnityEngine.Random.Range (0, 360);
		}
		transform.Rotate (Vector3.forward, lastA);
		rotateLinked (lastA);
		for (int i = 0; i < transform.childCount; i++) {
			ObjectRotorChild oc = transform.GetChild (i).gameObject.AddComponent<ObjectRotorChild> ();
			oc.setParentRotor(this);
			oc.onTapMessage = onTapMessage;
		}
		// Euler Z runs 0 to 360; folding it to -180..180 turns 350 into -10 so later differences
		// stay small.
		startRotation = transform.rotation.eulerAngles.z;
		if (startRotation > 180) {
			startRotation = startRotation - 360;
		}
	}

	private void rotateLinked(float angle)
	{
		if (linkedRotors != null) {
			for (int i = 0; i < linkedRotors.Count; i++) {
				((GameObject)linkedRotors [i]).transform.Rotate (Vector3.forward, angle);
			}
		}
	}
	public void setLastTouch(Vector2 touchPoint)
	{
		lastTouchPoint = touchPoint;
	}
	public void setRotation (UnityEngine.Vector2 touchPoint)
	{
		if (lastTouchPoint != NULL_VECTOR2 && touchPoint != NULL_VECTOR2) {
			Vector2 v = new UnityEngine.Vector2 (transform.position.x, transform.position.y);
			Vector2 vold = (lastTouchPoint - v);
			Vector2 dv = (touchPoint - v);
			float a = Mathf.Atan2 (vold.y, vold.x) * 180 / Mathf.PI;
			float a2 = Mathf.Atan2 (dv.y, dv.x) * 180 / Mathf.PI;
			// Taken the short way round, so crossing the left side (180 to -180) gives no jump.
			if (a2 - a > 180) a2 -= 360; else if (a2 - a < -180) a2 += 360;

			float sr = transform.rotation.eulerAngles.z;
			if (sr > 180) {
				sr = sr - 360;
			}
			// When the drag reverses direction, the accumulated turn is measured afresh from the
			// current angle.
			if (Mathf.Sign(lastA) != Mathf.Sign(a2 - a)) {
				startRotation = sr;//regroup;
			}
			lastA = (a2 - a);

			transform.Rotate (Vector3.forward, lastA);
			rotateLinked (lastA);
			// cd uses the angle from before this frame's turn. Example: checkRotationAngle 90 with
			// positive steps from startRotation 0 sends the message once sr reaches 90 and
			// checkDelay has passed; startRotation then moves to sr, so the next message needs
			// another 90.
			float cd = sr - startRotation;
			float sig = Mathf.Sign (lastA);
			if (checkRotationMessage != null && checkRotationMessage.Length > 0 && Mathf.Sign (sig) == Mathf.Sign (checkRotationAngle)
				    && Mathf.Abs (cd) >= Mathf.Abs (checkRotationAngle) && Time.time - checkTime >= checkDelay) {
				Debug.Log (sig + ", " + startRotation + ", " + transform.rotation.eulerAngles.z);
				SendMessage (checkRotationMessage);
				if (checkOnce) {
					checkRotationMessage = null;
				}
				startRotation = sr;
				checkTime = Time.time;
			}
		}
		lastTouchPoint = touchPoint;
	}

	protected override void Update_This ()
	{
		if (isGlobalTouch ()) {
			setRotation (getTouchPoint ());
		} else {
			lastTouchPoint = NULL_VECTOR2;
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
}
