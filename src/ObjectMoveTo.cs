/*
 * Tweens the object from its base position by moveVector while scaling it by scaleTo, then snaps
 * it back to its base position and scale. With loop set, it restarts and sends onLoopMessage;
 * otherwise it sends onCompleteMessage. Messages can start, resume, pause or reset the move.
 */
using UnityEngine;

public class ObjectMoveTo : TouchObject {

	public Vector3 moveVector = Vector3.zero;
	public Vector3 scaleTo = Vector3.one;
	public float moveTime = 1f;
	public bool startOnAwake = false;
	public string messageToStart = null;
	public string messageToReset = null;
	public string messageToPause = null;
	public bool loop = false;
	public float startPhase = 0;
	public string onCompleteMessage = null;
	public string onLoopMessage = null;
	
	public enum EaseType{linear, easeInExpo};
	
	public EaseType easeType = EaseType.linear;
	
	private Vector3 basePos = Vector3.zero;
	private Vector3 baseScale = Vector3.one;
	private bool baseInited = false;

	private bool activated = false;
	private bool movePaused = false;
	
	
	// Use this for initialization
	void Start(){
		if(!baseInited){
			initBase();
		}
		// A startPhase outside 0 to 1 is replaced by a random one, and the object starts that
		// fraction of the way along the path.
		if(startPhase < 0 || startPhase > 1){
			startPhase = Random.Range(0f, 1f);
		}
		if(startPhase>0){
			transform.localPosition = basePos + moveVector*startPhase;
		}
		if(startOnAwake) activateOnTap();
	}
	
	void initBase(){
		basePos = transform.localPosition;
		baseScale = transform.localScale;
		baseInited = true;
	}
	
	void MovePause() {
		movePaused = true;
		iTween.Pause (gameObject);
	}
	
	void MoveUnpause() {
		movePaused = false;
		iTween.Resume (gameObject);
	}
	
	protected override void onTapAction() {
		if(!activated) {
			if(!baseInited){
				initBase();
			}
			activated = true;
			Vector3 moveTo = basePos + moveVector;
			Vector3 newScale = new Vector3(baseScale.x*scaleTo.x, baseScale.y*scaleTo.y, baseScale.z*scaleTo.z);
			// The time is scaled by the distance left, keeping the speed constant: moveTime 1, a
			// moveVector of length 10 and 7 units left give 0.7.
			float dt = moveTime*(moveTo-transform.localPosition).magnitude/moveVector.magnitude;
			Go (moveTo, newScale, dt);
		}
	}
	
	void Go(Vector3 moveTo, Vector3 scaleTo, float dt){
		iTween.MoveTo(gameObject, iTween.Hash("position", moveTo, "islocal", true, "time", dt, "easetype", easeType.ToString(), "oncomplete", "onComplete"));
		// The scale tween ends at 95 percent of the move time, before onComplete resets the scale.
		iTween.ScaleTo(gameObject, iTween.Hash("scale", scaleTo, "time", dt*0.95f, "easetype", easeType.ToString()));
	}
	
	void onComplete(){
		activated = false;
		transform.localPosition = basePos;
		transform.localScale = baseScale;
		if(loop) {
			activateOnTap();
			SendMessage(onLoopMessage);
		} else {
			SendMessage(onCompleteMessage);
		}
	}
	
	protected override void onFreeze() {
		iTween.Pause(gameObject);
	}
	
	protected override void onUnfreeze() {
		iTween.Resume(gameObject);
	}
	
	protected override void Update_This(){
		if(frozen){
			Debug.Log(name+" frozen");
		}
	}
	
	protected override void CatchMessage(string message){
		if(message == messageToStart){
			// messageToStart starts a move only when idle; during a move, it resumes one that
			// messageToPause paused.
			if(!activated) {
				activateOnTap();
			} else if(movePaused){
				MoveUnpause();
			}
		}
		if(message == messageToReset) Go(basePos, baseScale, 0f);
		if(message == messageToPause) MovePause();
	}
}
