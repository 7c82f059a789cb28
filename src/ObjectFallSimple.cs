/*
 * Moves the object each frame by a set velocity plus a steering force, minus a downward speed that
 * grows with the time since StartFall. The steering force pulls toward the touch while the object
 * is dragged and otherwise follows device tilt, capped at forceLimit. When lifeTime runs out, or
 * when killOutside is set and the object leaves the screen area, Finish snaps it back to where the
 * fall began. Finish also calls onKillAction and deletes the object if killOnFinish is set.
 */
using UnityEngine;

public class ObjectFallSimple : TouchObject {

	public bool dragOn = true;
	public float dragRate = 40;
	public float accelerationRate = 200f;
	public float lifeTime = -1f;
	public bool sleepOnStart = false;
	public bool killOutside = false;
	public bool killOnFinish = true;
	public ObjectExplosion.SpinType spin = ObjectExplosion.SpinType.ROTATE;
	
	public System.Action<int> onKillAction;
	
	private float forceLimit = 50;
	
	private Vector2 tapLast = Vector2.zero;
	private Vector3 thisForce = Vector3.zero;
	private Vector3 thisSpeed = Vector3.zero;
	private Vector3 basePos = Vector3.zero;
	
	private bool isDrag = false;
	private bool sleep = false;
	private float startTime = 0f;
	private float thisSpin;
	
	private void Start(){
		StartFall();
	}
	
	public void GoToBasePosition() {
		transform.position = basePos;
	}
	
	public void StartFall(){
		basePos = transform.position;
		startTime = Time.time;
		tapLast = gameObject.transform.position;
		if(sleepOnStart) sleep = true;
	}
	
	protected override void Update_This(){
		// Finish sets startTime to -1, which stops every update until StartFall runs again.
		if(!frozen && startTime >= 0) {
			int d = 40;

			Vector2 tapCurr = getTouchPointThis();

			Vector2 delta = (tapCurr-tapLast);
			// A touch that jumps more than 40 pixels in one frame ends the drag, and tilt steering
			// takes over.
			if(isDrag && delta.magnitude > d) isDrag = false;
			if(!sleep) dragThis();
			tapLast = tapCurr;
			move();
			checkOutside();
			checkLifeTime();
		}
	}
	
	private void move(){
		Vector3 pPos = transform.position;
		// Gravity grows linearly: after 2 seconds the object sinks at 600 units per second on top
		// of its other motion.
		float fallSpeed = (Time.time-startTime)*300;

		transform.position = new Vector3(pPos.x+(thisForce.x + thisSpeed.x)*Time.deltaTime, pPos.y+(thisForce.y + thisSpeed.y - fallSpeed)*Time.deltaTime, pPos.z);
		
		if(spin == ObjectExplosion.SpinType.ROTATE) transform.Rotate(new Vector3(0, 0, 1), thisSpin*Time.deltaTime);
		if(spin == ObjectExplosion.SpinType.FOLLOW) {
			Vector3 currPos = transform.position;
			// FOLLOW faces the direction of this frame's displacement.
			float a = Mathf.Atan2(currPos.y - pPos.y, currPos.x - pPos.x);
			transform.localRotation = Quaternion.AngleAxis(a*180/Mathf.PI, new Vector3(0, 0, 1));
		}
	}

	protected void dragThis(){
		Vector3 force = Vector3.zero;
		if(isDrag) {
			force = getDragForce();
		} else {
			force = getFallForce();
		}
		
		if(accelerationRate > 0 && force.magnitude > 0) {
			addForce(correctForce(force));
		}
	}
	
	protected override void onTouchAction() {
		isDrag = true;
		sleep = false;
	}
	
	private Vector2 getTouchPointThis() {
		Vector2 tapCurr = Vector2.zero;
		if(Input.touchCount > 0) {
			tapCurr = Input.GetTouch(0).position;
		} else {
			if(Input.GetMouseButton(0)) tapCurr = Input.mousePosition;
		}
		// Pixels are shifted so the screen center is the origin; with no touch or mouse button
		// this yields the lower-left corner.
		return new Vector2(tapCurr.x-Screen.width/2, tapCurr.y-Screen.height/2);
	}
	
	private Vector3 getDragForce(){
		Vector2 pos = gameObject.transform.position;
		Vector2 tapCurr = Vector2.zero;
		// The mouse pulls at an eighth of dragRate; a touch uses the full rate and the latest
		// finger.
		float dragRateLocal = dragRate/8; 
		int len = Input.touchCount;
		if(len > 0) {
			dragRateLocal = dragRate;
			tapCurr = Input.GetTouch(len-1).position;
		} else {
			tapCurr = Input.mousePosition;
		}
		tapCurr = new Vector2(tapCurr.x-Screen.width/2, tapCurr.y-Screen.height/2);
		// The world position is compared directly with center-origin pixel coordinates.
		Vector2 dDrag = tapCurr-pos;
		return new Vector3(dDrag.x*dragRateLocal, dDrag.y*dragRateLocal, transform.localPosition.z);
	}
	
	private Vector3 correctForce(Vector3 force){
		// For example, a 10-pixel offset at dragRate 40 gives 400, which is cut back to a length
		// of 50.
		if(force.magnitude > forceLimit) {
			force.Normalize();
			force *= forceLimit;
		}
		return force;
	}
	
	private Vector3 getFallForce(){
		Vector3 force = Vector3.zero;
		Vector2 accelData = Input.acceleration;
		if(accelData.magnitude>0){
			force = accelData.normalized*accelerationRate;
			force.z = transform.localPosition.z;
			// In LandscapeLeft the tilt turns 90 degrees, with (x, y) becoming (-y, x). With no
			// accelerometer reading, the force points straight down.
			if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft){
				Vector2 tilt = force; 
				force.x = -tilt.y;
				force.y = tilt.x;
			}
		} else {
			force = new Vector3(0, -1, 0)*accelerationRate;
		}
		return force;
	}
	
	private void checkOutside(){
		if(killOutside){
			Vector3 pos = transform.position;
			// The object may go 100 units beyond half the screen in each direction before it
			// finishes.
			float dx = Screen.width/2+100;
			float dy = Screen.height/2+100;
			if(pos.x>dx || pos.x<-dx) {
				Finish();
				return;
			}
			
			if(pos.y>dy || pos.y<-dy) {
				Finish();
				return;
			}
		}
	}
	
	private void checkLifeTime(){
		float dTime = Time.time-startTime;
		if(lifeTime > 0 && dTime > lifeTime) Finish();
	}
	
	private void addForce(Vector3 force){
		thisForce = force;
	}
	
	private void Finish() {
		startTime = -1;
		isDrag = false;
		thisForce = Vector3.zero;
		thisSpeed = Vector3.zero;
		thisSpin = 0;
		transform.position = basePos;
		if(onKillAction != null) onKillAction.Invoke(gameObject.GetInstanceID());
		if(killOnFinish) Delete();
	}
	
	public void addTorque(float spinSpeed){
		thisSpin = spinSpeed;
	}
	
	public void addVelocity(Vector3 speed){
		thisSpeed = speed;
	}
	

}
