using UnityEngine;

public class ObjectOnSlideAction : ObjBase
{
	public Vector2 slideSize = new Vector2(100,0);
	public string onSlideMessage;
    public System.Action onSlideAction;
	public bool onSlideHide;
	public bool onSlideDestroy;
	
	private Vector2 startPos = TouchObject.NULL_VECTOR2;

	void Update () {
		if (TouchObject.getTouchPointScreen () != TouchObject.NULL_VECTOR2) {
			Vector2 tp = TouchObject.getTouchPoint ();
			if (startPos != TouchObject.NULL_VECTOR2) {
				Vector2 d = tp - startPos;
				// A slide fires once either axis moves at least its size; an axis with size 0 is
				// ignored. The next slide is measured from where this one fired.
				if ((slideSize.x != 0 && Mathf.Abs (d.x) >= Mathf.Abs (slideSize.x)) || (slideSize.y != 0 && Mathf.Abs (d.y) >= Mathf.Abs (slideSize.y))) {
					startPos = tp;
					SendMessage (onSlideMessage);
                    if (onSlideAction != null) {
                        onSlideAction();
                    }
					if (onSlideDestroy) {
						this.Delete ();
					}
					if (onSlideHide) {
						gameObject.SetActive (false);
					}
				}
			} else {
				// The first frame of a touch only records the start point.
				startPos = tp;
			}
		} else {
			// Lifting the finger clears the start, so each new touch measures from its own origin.
			startPos = TouchObject.NULL_VECTOR2;
		}
	}
}
