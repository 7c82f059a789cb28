/*
 * Base class for objects that react to touches. Its static part lazily creates one shared
 * TouchObjectController and forwards queries to it, answering with NULL_VECTOR2, null, -1, false
 * or 30 while none exists. Each instance's Update asks that controller about its own instance ID
 * and dispatches the touch, tap, global touch and slide hooks plus the external callbacks. Nothing
 * runs while the global lock count is above zero.
 */
using UnityEngine;
using UnityEngine.Events;


public class TouchObject : ObjBase
{
	public const int FINGER_NUMBER = 2;
	
	/// <summary>
	/// Sentinel meaning no touch point. The getters return it, TouchDetector and the controller
	/// store it, and callers test for it with equality.
	/// </summary>
	public static Vector2 NULL_VECTOR2 = new Vector2( 100000000f, 100000000f );
	
	/// <summary>
	/// Locks nest: each Lock needs one UnLock, UnLock stops at zero, and ClearLock drops every lock
	/// at once.
	/// </summary>
	public static void Lock(){
		lock_count ++;
	}
	
	public static void UnLock(){
		lock_count = Mathf.Max( 0, lock_count-1 );
	}
	
	public static void ClearLock(){
		lock_count = 0;
	}

//	TOUCH OBJECT

	private static TouchObjectController touchObjectController = null;
	private static int lock_count = 0;
	
	public static float GetFPS(){
		if( touchObjectController != null )
			return touchObjectController.getFPS();
		return 30;
	}

	/// <summary>
	/// Gives world units per screen pixel for an orthographic camera, using the visible height of 2
	/// × orthographicSize. Example: size 5 on a screen 1000 pixels high gives 0.01.
	/// </summary>
	private static float getRate(){
		Camera cam = Camera.main;
		if( cam == null ) cam = Camera.current;
		
		float orthSize = cam.orthographicSize*2;
		return orthSize/Screen.height;
	}
	
	/// <summary>
	/// Scales the offset from the screen centre and adds it to the camera position. screenToWorld3
	/// below only scales, so it suits deltas.
	/// </summary>
	public static Vector2 screenToWorld2( Vector2 screenXY ){
		Camera cam = Camera.main;
		if( cam == null ) cam = Camera.current;
		
		Vector3 camPos = cam.transform.position;
		float rate = getRate();
		
		float wX = camPos.x + (screenXY.x-Screen.width/2)*rate;
		float wY = camPos.y + (screenXY.y-Screen.height/2)*rate;
		
		return new Vector2( wX, wY );
	}
	
	public static Vector3 screenToWorld3( Vector3 screenXY ){
		float rate = getRate();
		
		return new Vector3( screenXY.x*rate, screenXY.y*rate, screenXY.z );
	}
	
	public static float screenToWorldX( float screenX ){
		return screenToWorld3( new Vector3(screenX, 0, 0 ) ).x;
	}
	
	public static float screenToWorldY( float screenY ){
		return screenToWorld3( new Vector3(0, screenY, 0 ) ).y;
	}
	
	public static bool isGlobalTouch(){
		if( touchObjectController == null ) return false;
		
		return touchObjectController.isGlobalTouch();
	}

	public static bool isTouchID( int id ){
		if( touchObjectController == null ) return false;
		
		return touchObjectController.isTouchID( id );
	}

	public static bool isTapID( int id ){
		if( touchObjectController == null ) return false;
		
		return touchObjectController.isTapID( id );
	}
	
	public static bool isTapID(){
		if( touchObjectController == null ) return false;
		
		return touchObjectController.isTapID();
	}

	public static bool isSlideID( int id ){
		if( touchObjectController == null ) return false;
		
		return touchObjectController.isSlideID( id );
	}
	
	public static Vector2 getTouchPointScreen(){
		if( touchObjectController == null ) return NULL_VECTOR2;
		
		return touchObjectController.getTouchPointScreen();
	}
	
	public static Vector2 getTouchPoint(){
		if( touchObjectController == null ) return NULL_VECTOR2;

		return touchObjectController.getTouchPoint();
	}
	
	public static Vector2[] getTouchPointList(){
		if( touchObjectController == null ) return null;
		
		return touchObjectController.getTouchPointList();
	}
	
	/// <summary>
	/// Uses the controller's static raycast, so the controller only has to exist. No hit gives -1.
	/// </summary>
	public static int getTouchId( Vector2 screenPoint ){
		if( touchObjectController == null ) return -1;

		GameObject obj_curr = TouchObjectController.hitObject( screenPoint );
		
		if( obj_curr != null ) return obj_curr.GetInstanceID();
		
		return -1;
	}
	
	public static int[] getTouchedIds(){
		if( touchObjectController == null ) return null;
		
		return touchObjectController.getTouchedIds();
	}
	
	public static GameObject[] getTouchedObjects(){
		if( touchObjectController != null ) return touchObjectController.getTouchedObjects();
		return null;
	}
	
	/// <summary>
	/// Creates the controller on a new GameObject only once. Later calls keep the existing one.
	/// </summary>
	public static void InitTouchObjectController(){
		if( touchObjectController == null ){
			GameObject touchControllerObj = new GameObject( "TOUCH_OBJECT_CONROLLER" );
			touchObjectController =  touchControllerObj.AddComponent< TouchObjectController >();
		}
	}

	public bool freezable = true;
	
	public string onTapMessage;
	
	public System.Action onTapActionExtern;
	public System.Action< int > onTapActionExternId;
	
	public System.Action onTouchActionExtern;
	public System.Action< int > onTouchActionExternId;

	public AudioClip audioAction;
	public AudioClipLocalized audioActionLocalized;
	
	protected bool onTapMessageOn = true;
	
	public UnityEvent OnTapEvent;
	public UnityEvent OnTouchEvent;
	
	void Update(){
		if( lock_count > 0 ) return;
		
		if( touchObjectController == null ) InitTouchObjectController();
		
		// Frozen objects are skipped unless freezable is false. Update_This is also skipped for
		// them.
		if( !frozen || !freezable ){
			if( touchObjectController.isTouchID( this.gameObject.GetInstanceID() ) )
				activateOnTouch ();
			
			if( touchObjectController.isTapID( this.gameObject.GetInstanceID() ) )
				activateOnTap ();
			
			if( touchObjectController.isGlobalTouch() ){
				onGlobalTouchAction();
			}
			
			// slideSize is this frame's largest movement in pixels. Every active object gets
			// onGlobalSlideAction, but onSlideAction runs only when this object's ID is in the
			// controller's slide list.
			Vector2 slide = touchObjectController.slideSize();
			if( slide.magnitude != 0 ){
				if( touchObjectController.isSlideID( this.gameObject.GetInstanceID() ) ){
					onSlideAction( slide );
				}
				
				onGlobalSlideAction( slide );
			}
			
			Update_This();
		}
	}

	/// <summary>
	/// A localized clip takes priority. Otherwise the inspector clip is used, and while that is
	/// null the AudioSource clip is tried again on each read.
	/// </summary>
	AudioClip AudioAction{
		get{
			if(audioActionLocalized != null && audioActionLocalized.audioClip != null){
				return audioActionLocalized.audioClip;
			}
			if( audioAction == null )
				audioAction = getDefaultClip();
			return audioAction;
		}
	}
	
	/// <summary>
	/// Adds an AudioSource on first use, so the object needs none up front.
	/// </summary>
	protected void playAudioClip( AudioClip clip ){
		if( !mute ){
			if( GetComponent< AudioSource >() == null )
				this.gameObject.AddComponent< AudioSource > ();
			GetComponent< AudioSource >().clip = clip;
			playAudio();
		}
	}
	
	AudioClip getDefaultClip(){
		// The existing AudioSource clip counts as a default only when another ObjBase component is
		// on the same object.
		if( GetComponent< AudioSource >() != null && GetComponent< AudioSource >().clip != null && this.gameObject.GetComponents< ObjBase >().Length > 1 ) return GetComponent< AudioSource >().clip;
		return null;
	}
	
	/// <summary>
	/// Reactions run in this order: sound, SendMessage by name (unless onTapMessageOn is off), the
	/// virtual hook, both Actions, then the UnityEvent. The method is public, so code can trigger a
	/// tap directly.
	/// </summary>
	public void activateOnTap(){
		if( AudioAction != null ) playAudioClip( AudioAction );
		
		if( onTapMessageOn ){
			if( onTapMessage != null && onTapMessage.Length > 0 )
				SendMessage( onTapMessage );
		}
		
		onTapAction();
		
		if( onTapActionExtern != null ) onTapActionExtern();
		if( onTapActionExternId != null ) onTapActionExternId( this.gameObject.GetInstanceID() );

		if(OnTapEvent != null){
			OnTapEvent.Invoke();
		}
	}
	
	public void activateOnTouch(){
		onTouchAction();
		
		if( onTouchActionExtern != null ) onTouchActionExtern();
		if( onTouchActionExternId != null ) onTouchActionExternId( this.gameObject.GetInstanceID() );
		
		if(OnTouchEvent != null){
			OnTouchEvent.Invoke();
		}
	}
	
	protected virtual void onTouchAction(){}
	
	protected virtual void onTapAction(){}

	protected virtual void onSlideAction( Vector2 delta ){}

	protected virtual void onGlobalSlideAction( Vector2 delta ){}

	protected virtual void onGlobalTouchAction(){}
	
	protected virtual void Update_This(){}
}
