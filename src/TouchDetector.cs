/*
 * Repeats a callback while a pointer held on this object stays near one spot. A press records the
 * controller's world touch point and the time. Update then fires the action with this object's
 * instance ID each time the delay passes, until release or until the touch ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;


public class TouchDetector : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
{

	Action<int> onDragAction = null;
	float onDragActionDelay;
	
	public void SetOnDragAction( Action<int> action, float delay = 0.1f ){
		onDragAction = action;
		onDragActionDelay = delay;
	}
	
	public void OnPointerClick( PointerEventData eventData )
	{
	}

	public void OnPointerDown( PointerEventData eventData )
	{
		Debug.Log( "Mouse Down: "+eventData.pointerCurrentRaycast.gameObject.name );
		
		onDragActionFrom = TouchObject.getTouchPoint();
		onDragActionTime = Time.time;
	}

	public void OnPointerEnter( PointerEventData eventData )
	{
	}

	public void OnPointerExit( PointerEventData eventData )
	{
	}

	public void OnPointerUp( PointerEventData eventData )
	{
		Debug.Log( "Mouse Up" );
		
		onDragActionFrom = TouchObject.NULL_VECTOR2;
	}
	
	Vector2 onDragActionFrom = TouchObject.NULL_VECTOR2;
	float onDragActionTime;
	void Update(){
		if( onDragAction != null ){
			if( onDragActionFrom != TouchObject.NULL_VECTOR2 ){
				if( TouchObject.getTouchPointScreen() != TouchObject.NULL_VECTOR2 ){
					Vector2 posFrom = TouchObject.getTouchPoint();
					Vector2 dAxis = posFrom-onDragActionFrom;
					// The limit of 50 is in world units, because getTouchPoint returns a world
					// point. Each firing moves the anchor to the current point and restarts the
					// delay, so a slow drift keeps repeating.
					if( dAxis.magnitude < 50 ){
						if( Time.time-onDragActionTime >= onDragActionDelay ){
							Debug.Log( "OK" );
							onDragAction( this.gameObject.GetInstanceID() );
							onDragActionFrom = posFrom;
							onDragActionTime = Time.time;
						}
					}
				}else{
					onDragActionFrom = TouchObject.NULL_VECTOR2;
					onDragActionTime = Time.time;
				}
			}
		}
		
	}
}
