/*
 * Each frame, scales the object between the target's local scale and its own saved scale by the
 * ratio of its current 2D distance from the target to the saved distance. Reset captures the
 * position and scale again.
 */
using UnityEngine;

public class ObjectFromToScale : MonoBehaviour {

	public Transform target;
	
	private Vector3 baseScale = Vector3.one;
	private Vector3 basePos;
	
	void Start(){
		Reset();
	}
	
	public void Reset() {
		basePos = transform.position;
		baseScale = transform.localScale;
	}
	
	public void SetBaseScale() {
		transform.localScale = baseScale;
	}
	
	public void SetBasePosition(){
		transform.position = basePos;
	}

	void Update () {
		if(target!=null){
			Vector2 baseDelta = (Vector2)basePos-(Vector2)target.position;
			Vector2 delta = (Vector2)transform.position - (Vector2)target.position;
			float k = delta.magnitude/baseDelta.magnitude;
			Vector3 lastScale = target.transform.localScale + (baseScale-target.transform.localScale)*k;
			transform.localScale = lastScale;
		} 
	}
}
