/*
 * Lets a key stand in for touching this object. On the frame keyCode goes down, the attached
 * TouchObject's touch or tap event is invoked, as touchType selects.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(TouchObject))]
public class TouchObjectSimulator : MonoBehaviour
{
	public enum TouchType
	{
		TAP,
		TOUCH
	}

	public KeyCode keyCode;

	public TouchType touchType;

	private void checkAndroidButtons()
	{
		if (!Input.GetKeyDown(keyCode))
		{
			return;
		}
		TouchObject touchObject = GetComponent<TouchObject>();
		if (touchType == TouchType.TOUCH)
		{
			touchObject.OnTouchEvent.Invoke();
		}
		else
		{
			touchObject.OnTapEvent.Invoke();
		}
	}

	private void Update()
	{
		checkAndroidButtons();
	}
}
