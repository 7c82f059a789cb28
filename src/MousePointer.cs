/*
 * Moves this object to follow the mouse and plays a "tap" animation when TouchObject reports a
 * global touch. After a tap the object stays put for busyDT seconds, and a new tap needs the touch
 * to be released first.
 */
using UnityEngine;

public class MousePointer : TouchObject
{
	public float dz = 1f;

	public float busyDT = 0.5f;

	public Animator anime;

	private float busyTime = -1f;

	private bool isTouched;

	/// <summary>
	/// Falls back to the Animator on this object when none is assigned.
	/// </summary>
	private Animator Anime
	{
		get
		{
			if (anime == null)
			{
				anime = GetComponent<Animator>();
			}
			return anime;
		}
	}

	protected override void onGlobalTouchAction()
	{
		// Fires only when not busy and not already touched. Without an Animator nothing happens
		// and no busy time starts.
		if (!(Time.time < busyTime) && !isTouched)
		{
			Debug.Log(base.name + " tap");
			if (Anime != null)
			{
				Anime.SetTrigger("tap");
				busyTime = Time.time + busyDT;
				isTouched = true;
			}
		}
	}

	protected override void Update_This()
	{
		if (Time.time >= busyTime)
		{
			Vector3 position = (Camera.main != null) ? Camera.main.ScreenToWorldPoint(Input.mousePosition) : base.transform.position;
			// Places the object dz units along z from the main camera; with no main camera it
			// keeps its position.
			position.z = ((Camera.main != null) ? (Camera.main.transform.position.z + dz) : base.transform.position.z);
			base.transform.position = position;
			if (!TouchObject.isGlobalTouch())
			{
				isTouched = false;
			}
		}
		else
		{
			// During the busy time isTouched follows the touch state, so releasing inside that
			// time allows the next tap as soon as it ends.
			isTouched = TouchObject.isGlobalTouch();
		}
	}
}
