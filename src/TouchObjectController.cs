/*
 * Polls input once per frame for all TouchObjects. Update resets the per-frame lists, then reads
 * fingers, mouse button 0 or neither. Each contact is raycast from the main camera against 3D
 * colliders to collect touched objects, instance IDs, slide IDs and the largest movement. A
 * running slide distance decides whether presses can become taps: while it stays short, presses
 * carried in lastTapIDs are compared with this frame's tapIDs to give releaseIDs, which isTapID
 * reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TouchObjectController : MonoBehaviour
{
	private const string TOUCH_MOUSE = "TOUCH_MOUSE";
	private const string TOUCH_FINGER = "TOUCH_FINGER";
	
	private ArrayList touchObjs = new ArrayList();
	private ArrayList touchIDs = new ArrayList();
	
	private IdDataList tapIDs;
	private IdDataList lastTapIDs = new IdDataList();
	
	/// <summary>
	/// Holds the result of IdDataList.Compare from the latest short-slide frame. It stays unchanged
	/// in frames where the slide distance cancels taps.
	/// </summary>
	private IdData[] releaseIDs;
	
	private ArrayList slideIDs = new ArrayList();
	
	private Vector2 slide = Vector2.zero;
	
	private Vector2 lastMouseTouch = TouchObject.NULL_VECTOR2;

	/// <summary>
	/// Pixels moved since contact began, summed each frame and reset in any frame without input.
	/// </summary>
	private float slideTouch;
	
	private float fps = 30;
	
	
	public static GameObject hitObject( Vector2 pointScreen ){
		GameObject obj = null;
		
		if( Camera.main != null ){
			Ray ray = Camera.main.ScreenPointToRay( pointScreen );
			RaycastHit hit;
			Physics.Raycast(ray,out hit);
			if (hit.collider != null) {
				obj = hit.collider.gameObject;
			}
		}
		
		return obj;
	}
	
	/// <summary>
	/// Works like hitObject but returns 0, not null, when nothing is hit or there is no main
	/// camera.
	/// </summary>
	private int hitID( Vector2 pointScreen ){
		int id = 0;
		
		if( Camera.main != null ){
			Ray ray = Camera.main.ScreenPointToRay( pointScreen );
			RaycastHit hit;
			Physics.Raycast(ray,out hit);
			if (hit.collider != null) {
				id = hit.collider.gameObject.GetInstanceID();
			}
		}
		
		return id;
	}
	
	private void clearArray( System.Collections.ArrayList array ){
		array.Clear();
	}
	
	private Vector2[] lastTouchPos = new Vector2[ 10 ];
	
	// No finger has a stored position yet, so a touch in the first frame gives no jump.
	void Awake(){
		clearLastTouchPos();
	}
	
	private void clearLastTouchPos(){
		for( int i = 0; i < lastTouchPos.Length; i ++ )
			lastTouchPos[ i ] = TouchObject.NULL_VECTOR2;
	}
	
	private void updateTouch(){
		slide = Vector2.zero;
		
		if( Input.touchCount > 0 ){
			globalTouch = true;
			
			touchedPosList = new Vector2[ Input.touchCount ];
			
			// Carries pending taps from earlier frames into this frame's fresh list, once, before
			// the phases of the fingers update it.
			if( lastTapIDs != null ) tapIDs.Add( lastTapIDs.GetList() );
			
			// Positions are kept per finger id and dropped when the finger ends, so a finger gives no
			// jump when another lifts or when it comes back. Ids beyond 9 would index past lastTouchPos.
			for( int i = 0; i < Mathf.Max( lastTouchPos.Length, Input.touchCount ); i ++ ){
				if( i < Input.touchCount ){
					Touch touch = Input.touches[ i ];
					
					GameObject obj_curr = hitObject( touch.position );
					if( obj_curr != null ) addObjs( touchObjs, obj_curr );
					
					int id_curr = hitID( touch.position );
					// A miss (id 0) is kept out of touchIDs but still goes into tapIDs and
					// slideIDs below.
					if( id_curr != 0 ) addIDs( touchIDs, id_curr );
						
					touchedPosList[ i ] = Camera.main.ScreenToWorldPoint( touch.position );
					
					switch( touch.phase ){
					case TouchPhase.Began:
							tapIDs.Add( id_curr, Time.time );
						break;
							
					case TouchPhase.Ended:
							tapIDs.Remove( id_curr );
						break;
							
					case TouchPhase.Moved:
						if( touch.deltaPosition.magnitude > 0 ){
							addIDs( slideIDs, id_curr );
						}
						break;
					}
					
					
					Vector2 slideCurr = Vector2.zero;
					if( lastTouchPos[ touch.fingerId ] != TouchObject.NULL_VECTOR2 ){
						slideCurr = touch.position - lastTouchPos[ touch.fingerId ];
					}
					lastTouchPos[ touch.fingerId ] = ( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled ) ? TouchObject.NULL_VECTOR2 : touch.position;
					
					// Only the finger that moved most this frame sets slide; the deltas of all
					// fingers are not summed.
					if( slideCurr.magnitude > slide.magnitude ) slide = slideCurr;
					
				}
			}
		} else {
			globalTouch = false;
			
			touchedPosList = null;
			
			clearLastTouchPos();
		}
	}

	private void updateMouse(){
		Vector2 mpos;
		Camera cam = Camera.main;
		
		mpos = Input.mousePosition;
		
		int id_curr = 0;
		slide = Vector2.zero;
		
		if( cam != null ){
			// The release frame is still handled, so its position and hit count once more before
			// tapIDs is cleared.
			if( Input.GetMouseButton( 0 ) || Input.GetMouseButtonUp( 0 ) ){
				GameObject obj_curr = hitObject( Input.mousePosition );
				if( obj_curr != null ) addObjs( touchObjs, obj_curr );
				              
				id_curr = hitID( Input.mousePosition );
				addIDs( touchIDs, id_curr );
				
				// lastMouseTouch is reset only in a frame with no input, so the first held frame
				// gives zero slide.
				if( lastMouseTouch != TouchObject.NULL_VECTOR2 ){
					slide = mpos-lastMouseTouch;
				}
				lastMouseTouch = mpos;
				
				addIDs( slideIDs, id_curr );
				
				if( lastTapIDs != null ) tapIDs.Add( lastTapIDs.GetList() );
				if( Input.GetMouseButtonDown( 0 ) ){
					tapIDs.Add( id_curr, Time.time );
				}
				if( Input.GetMouseButtonUp( 0 ) ){
					tapIDs.Clear();
				}
				
				touchedPosList = new Vector2[] { (Vector2)cam.ScreenToWorldPoint( Input.mousePosition ) }; 
				globalTouch = true;
			}
		}
	}
		
	/// <summary>
	/// Both add helpers cap a list at FINGER_NUMBER entries and drop further contacts. They keep
	/// duplicates, so two fingers on one object add its ID twice.
	/// </summary>
	private void addObjs( System.Collections.ArrayList array, GameObject obj ){
		if( array == null ) array = new System.Collections.ArrayList();
		if( array.Count < TouchObject.FINGER_NUMBER ) array.Add( obj );
	}
	
	private void addIDs( System.Collections.ArrayList array, int id ){
		if( array == null ) array = new System.Collections.ArrayList();
		if( array.Count < TouchObject.FINGER_NUMBER ) array.Add( id );
	}
	
	void Update(){
		slide = Vector2.zero;
		
		clearArray( touchObjs );
		clearArray( touchIDs );
		
		// A fresh list is made every frame, so pending presses survive only through lastTapIDs.
		tapIDs = new IdDataList();
		slideIDs.Clear();
		
		switch( getTouchState() ){
		case TOUCH_FINGER:
			updateTouch();
			break;
		case TOUCH_MOUSE:
			updateMouse();
			break;
		default:
			lastMouseTouch = TouchObject.NULL_VECTOR2;
			globalTouch = false;
			
			clearLastTouchPos();
			break;
		}
		
		if( !globalTouch ){
			slideTouch = 0;
		}else{
			slideTouch += slide.magnitude;
		}
		
		// Dividing by Screen.dpi makes the limit physical. More than 0.2 inch of movement, for
		// example 64 pixels at 320 dpi, drops every pending press, so a drag never ends in a tap.
		if( slideTouch/Screen.dpi > 0.2f ){
			lastTapIDs.Clear();
		}else{
			lastTapIDs.Add( tapIDs.GetList() );
			releaseIDs = tapIDs.Compare( lastTapIDs.GetList() );
		}
		lastTapIDs.Remove( releaseIDs );
		
		
		//calc FPS
		fps = (fps+1/Time.deltaTime )/2;
	}
	
	/// <summary>
	/// Fingers take priority over the mouse. Null means no input, which the default branches of
	/// Update and getTouchPointScreen handle.
	/// </summary>
	public static string getTouchState(){
		string nameT = null;
		
		if( Input.touchCount > 0 ){
			nameT = TOUCH_FINGER;
		}else if( Input.GetMouseButton( 0 ) || Input.GetMouseButtonUp( 0 ) ){
			nameT = TOUCH_MOUSE;
		}
		
		return nameT;
	}

	public Vector2 getTouchPointScreen(){
		Vector2 nullVec = TouchObject.NULL_VECTOR2;

		switch( getTouchState() ){
		case TOUCH_FINGER:
			// Only the first finger is reported.
			return Input.GetTouch( 0 ).position;

		case TOUCH_MOUSE:
			return Input.mousePosition;

		default:
			return nullVec;
		}
	}
	
	public Vector2 getTouchPoint(){
		if( getTouchPointScreen() != TouchObject.NULL_VECTOR2 ){
			return Camera.main.ScreenToWorldPoint( getTouchPointScreen() );
		}
			
		return TouchObject.NULL_VECTOR2;
	}
	
	public Vector2[] getTouchPointList(){
		return touchedPosList;
	}
	
	public GameObject[] getTouchedObjects(){
		// An empty list gives null rather than an empty array.
		if( touchObjs == null || touchObjs.Count < 1 ) return null;
		
		GameObject[] objs = new GameObject[ touchObjs.Count ];
		for( int i = 0; i < objs.Length; i ++ ) objs[ i ] = (GameObject)touchObjs[ i ];
		
		return objs;
	}
	
	public int[] getTouchedIds(){
		if( touchIDs == null || touchIDs.Count < 1 ) return null;
		
		int[] ids = new int[ touchIDs.Count ];
		for( int i = 0; i < ids.Length; i ++ ) ids[ i ] = (int)touchIDs[ i ];
		
		return ids;
	}
	
	private bool containsID( ArrayList array, int id ){
		bool contains = false;

		if( array != null ){
			for( int i = 0; i < array.Count; i ++ ){
				if( id == (int)array[ i ] ){
					contains = true;
				}
			}
		}
		
		return contains;
	}
	
	public bool isTouchID( int id ){
		return containsID( touchIDs, id );
	}

	/// <summary>
	/// A released press counts as a tap only if the time stored with it is less than 0.5 s old.
	/// </summary>
	public bool isTapID( int id ){
		if( releaseIDs != null ){
			foreach( IdData data in releaseIDs ){
				if( data.id == id ){
					if( Time.time - data.time < 0.5f )
						return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Checks only that releaseIDs holds an array, not any ID or time.
	/// </summary>
	public bool isTapID(){
		if( releaseIDs != null ){
			return true;
		}
		
		return false;
	}
	
	public bool isSlideID( int id ){
		return containsID( slideIDs, id );
	}
	
	public Vector2 slideSize(){
		return slide;
	}

	private Vector2[] touchedPosList;
	
	private bool globalTouch = false;
	
	public bool isGlobalTouch(){
		return globalTouch;
	}
	
	public float getFPS(){
		return fps;
	}
}
