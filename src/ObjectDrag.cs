/*
 * Lets the object be dragged by touch inside a rectangle measured from its base local position.
 * Awake builds that rectangle and the per-axis locks. Update_This then moves the object by how far
 * the touch has travelled in parent space since the drag began. On release it calls
 * onReleaseAction and, with backForceOn, sends onBackMessage and tweens back; onCompleteMove then
 * snaps to basePosition and calls onBackAction.
 */
using UnityEngine;

public class ObjectDrag : TouchObject {

	public UnityEngine.Vector2 dragDXY = new UnityEngine.Vector2(1e+10f, 1e+10f);
	public Rect dragRect = new Rect(0f, 0f, 0f, 0f);
	public Transform targetToScale = null;
	public bool randomStartPlace = false;
	public bool backForceOn = true;
	
	public System.Action<int> onReleaseAction;
	public System.Action<int> onBackAction;
	public string onBackMessage;
	
	private Vector3 basePosition = TouchObject.NULL_VECTOR2;
	private Vector2 firstTouchPos = TouchObject.NULL_VECTOR2;

	private bool isDrag = false;
	private bool isBack = false;
	private bool blockX = false;
	private bool blockY = false;
	
	private Vector3 baseScale;
	private Quaternion baseRotation;
	private Vector3 lastPosition;
	
	private void Awake(){
		// для обратной совместимости
		if(dragRect.width > 0f || dragRect.height > 0f) {
			dragRect.x -= transform.localPosition.x;
			dragRect.y -= transform.localPosition.y;
		}
		
		if(dragDXY.x != 0f || dragDXY.y != 0f) {
			// Used only when dragRect is empty; the default half-extents of 1e+10 leave both axes
			// practically unbounded.
			if(dragRect.width == 0f && dragRect.height == 0f) {
				dragRect.xMin = -dragDXY.x;
				dragRect.xMax =  dragDXY.x;
				dragRect.yMin = -dragDXY.y;
				dragRect.yMax =  dragDXY.y;
			}
		}
		if(dragDXY.x == 0f && dragRect.width == 0f) blockX = true;
		if(dragDXY.y == 0f && dragRect.height == 0f) blockY = true;
		
		Vector3 rnd = Vector3.zero;
		if(randomStartPlace) rnd = new Vector3(Random.Range(dragRect.xMin, dragRect.xMax), Random.Range(dragRect.yMin, dragRect.yMax), 0f);
		
		// basePosition is taken before the random offset, so a randomly placed object still
		// returns to the unshifted position.
		basePosition = transform.localPosition;
		transform.localPosition = basePosition+rnd;
		
		SetBaseScale();
	}
	
	private void UpdateScale(){
		if(targetToScale!=null){
			Vector2 baseDelta = transform.parent.TransformPoint(basePosition)-targetToScale.position;
			Vector2 delta = transform.position - targetToScale.position;
			if(baseDelta.magnitude > 0){
				// k is the current 2D distance to the target over the base distance. Scale runs
				// from the target's lossy scale at k = 0 to baseScale at k = 1: base 1, target 0.5
				// and k = 0.5 give 0.75.
				float k = delta.magnitude/baseDelta.magnitude;
				transform.localScale = transform.parent.InverseTransformVector(targetToScale.lossyScale + (baseScale-targetToScale.lossyScale)*k);
				var d = targetToScale.transform.rotation.eulerAngles.z - baseRotation.eulerAngles.z;
				if(d > 180f) d-=360;	//возможно, эти ситуации не встречаются, но на всякий случай
				if(d < -180f) d+=360;
				// Rotation goes to the target's at the target and to the base rotation at the base
				// distance.
				var new_z = d*(1-k);
				transform.rotation = baseRotation * Quaternion.AngleAxis(new_z, Vector3.forward);
			}
		} 
	}
	
	protected override void Update_This() {
		if(!frozen){
			UpdateScale();

			if(isGlobalTouch()){
				// A drag starts only on a touch of this object, then continues for as long as the
				// global touch lasts.
				if(!isDrag && isTouchID(gameObject.GetInstanceID())) isDrag = true;
				
				if(isDrag && getTouchPointScreen() != NULL_VECTOR2){
					Vector2 newPointToParent = transform.parent.InverseTransformPoint(getTouchPoint());
					// The first drag frame records the touch point and the position. Later frames
					// add the total travel since then to that saved position.
					if(firstTouchPos != NULL_VECTOR2) {
						Vector3 newPosition = lastPosition + new Vector3(newPointToParent.x-firstTouchPos.x, newPointToParent.y-firstTouchPos.y, 0);
							
						if(blockX) {
							newPosition.x = transform.localPosition.x;
						} else {
							// Limits are measured from the current basePosition, so
							// setBasePosition moves the allowed area too.
							newPosition.x = Mathf.Max(basePosition.x+dragRect.xMin, newPosition.x);
							newPosition.x = Mathf.Min(basePosition.x+dragRect.xMax, newPosition.x);
						}
						
						if(blockY) {
							newPosition.y = transform.localPosition.y;
						} else {
							newPosition.y = Mathf.Max(basePosition.y+dragRect.yMin, newPosition.y);
							newPosition.y = Mathf.Min(basePosition.y+dragRect.yMax, newPosition.y);
						}
						
						transform.localPosition = newPosition;
						
					} else {
						firstTouchPos = newPointToParent;
						lastPosition = transform.localPosition;
					}
				}
			} else {
				if(isDrag) {
					if(onReleaseAction != null) onReleaseAction.Invoke(gameObject.GetInstanceID());
					
					if(backForceOn) {
						SendMessage(onBackMessage);
						isBack = true;
						MoveTo(basePosition);
					}
				}
				isDrag = false;
				firstTouchPos = NULL_VECTOR2;
			}
		}
	}
	
	void MoveTo(Vector3 pos) {
		iTween.MoveTo(gameObject, iTween.Hash("position", pos, "islocal", true, "time", 0.3f, "oncomplete", "onCompleteMove"));
	}
	
	void onCompleteMove() {
		transform.localPosition = basePosition;
		isBack = false;
		
		if(onBackAction != null) onBackAction.Invoke(gameObject.GetInstanceID());
	}
	
	public Vector3 getBasePosition() {
		return basePosition;
	}
	
	public void setBasePosition(Vector3 basePosition) {
		this.basePosition = basePosition;
		// Tweens only when the object is more than 2 units away and not being dragged; otherwise
		// it stays until something else moves it.
		if((transform.localPosition-basePosition).magnitude > 2f && !isDrag) {
			MoveTo(basePosition);
		}
	}
	
	public Vector3 GetBaseScale() {
		return baseScale;
	}
	
	public void SetBaseScale() {
		SetBaseScale(transform.lossyScale);
	}
	
	public void SetBaseScale(Vector3 scale) {
		if(scale != Vector3.zero) {
			baseScale = scale;
			baseRotation = transform.rotation;
		}
	}
	
	public bool IsDrag() {
		return isDrag;
	}
	
	public bool IsBack() {
		return isBack;
	}
	
	public void goToBasePosition(Vector3 basePosition) {
		this.basePosition = basePosition;
		MoveTo(basePosition);
	}
	
	public void goToBasePosition() {
		MoveTo(basePosition);
	}

}
