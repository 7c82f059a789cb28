/*
 * Moves this object by a per-axis fraction of how far a target has moved since Start. It can also
 * copy the target's rotation and fade its own alpha with that distance. The target is objectFollow
 * or, when that is unset, the object found by objectName.
 */
using UnityEngine;

public class ObjectFollow : ObjBase {

	public string objectName;
	public GameObject objectFollow;
	public float rotationRate = 1f;
	public Vector3 moveRate = Vector3.one;
	public Vector3 fadeRate = Vector3.zero;
	public Vector3 moveShift = Vector3.zero;
	public bool local = true;
	public bool startOnAwake = true;
	
	private GameObject objTo;
	private Vector3 posToBase = Vector3.zero;
	private Vector3 basePos = Vector3.zero;
	private bool follow = false;
	
	void Start() {
		basePos = transform.localPosition;
		if(objectFollow == null) {
			objTo = GameObject.Find(objectName);
		} else {
			objTo = objectFollow;
		}
		if(objTo != null) posToBase = objToPos();
		if(startOnAwake) follow = true;
	}
	
	Vector3 objToPos(){
		if(local) {
			return objTo.transform.localPosition;
		} 
		return objTo.transform.position;
	}
	
	void setAlfa(float a) {
		Color color = GetComponent<Renderer>().material.color;
		color.a = a;
		GetComponent<Renderer>().material.color = color;
	}

	private void updateFade(){
		Vector3 delta = objToPos()-posToBase; 
		   	 delta.x *= fadeRate.x;
			 delta.y *= fadeRate.y;
			 delta.z *= fadeRate.z;
		// Alpha falls linearly with the scaled distance: with fadeRate.x 0.01, a 50-unit move
		// gives 0.5 and a move of 100 units or more gives 0.
		float alfa = Mathf.Max(0, 1 - delta.magnitude);
		setAlfa(alfa);
	}
	
	private void updatePos(){
		Vector3 delta = objToPos()-posToBase; 
		// For example, moveRate.x 0.5 and a 10-unit target move put this object 5 units from
		// basePos + moveShift.
		transform.localPosition = basePos + moveShift + delta.x*moveRate.x*Vector3.right + delta.y*moveRate.y*Vector3.up + delta.z*moveRate.z*Vector3.forward;
	}
	
	public void StartFollow(){
		follow = true;
	}
	
	public void StopFollow(){
		follow = false;
	}
	
	void Update() {
		if(objTo != null && follow) {
			// Any non-zero rotationRate copies the target's rotation outright.
			if(rotationRate != 0) transform.rotation = objTo.transform.rotation;
			if(moveRate.magnitude > 0) updatePos();
			if(fadeRate.magnitude > 0) updateFade();
		}
	}
}
