/*
 * Passes touches on a child to the ObjectRotor given by setParentRotor: a tap records where the
 * drag starts, a slide turns the rotor.
 */
using UnityEngine;

public class ObjectRotorChild: TouchObject
{
	private ObjectRotor parentRotor;

	public void setParentRotor(ObjectRotor parentRotor)
	{
		this.parentRotor = parentRotor;
	}
	protected override void onTapAction ()
	{
		parentRotor.setLastTouch (getTouchPoint ());
	}

	protected override void onSlideAction (Vector2 delta)
	{
		parentRotor.setRotation (TouchObject.getTouchPoint ());
	}
}
