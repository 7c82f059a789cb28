/*
 * State machine driving an Animator by trigger. A collision with a catchTag-tagged collider sets
 * "catch", and a tap through onTapAction sets "hide". With a positive timeUnhide, a coroutine sets
 * "show" that many seconds after hiding.
 */
using UnityEngine;
using System.Collections;

public class ObjectCatcher : TouchObject {

	public Animator anime;
	public string catchTag = "ITEM";
	public float timeUnhide = -1f;

	private State state;

	private enum State { Idle, Catched, Hide, Show }

	Rigidbody _rigid;
	Rigidbody rigid
	{
		get
		{
			if (_rigid == null)
			{
				_rigid = GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}

	void OnDistroy()
	{
		if (ieUnhide != null) {
			StopCoroutine(ieUnhide);
		}
		ieUnhide = null;
	}

	void OnDisable()
	{
		if (ieUnhide != null) {
			StopCoroutine(ieUnhide);
		}
		ieUnhide = null;
	}

	private void SetState(State state)
	{
		// A request for the current state sets no trigger, so repeated taps while hidden do not
		// start a second unhide timer.
		if (state == this.state) return;

		string animation = "idle";
		switch (state) {
		case State.Catched: animation = "catch"; break;
		case State.Hide: 
			animation = "hide"; 
			if (ieUnhide == null && timeUnhide > 0) {
				ieUnhide = IEUnhide();
				StartCoroutine(ieUnhide);
			} 
			break;
		case State.Show: animation = "show"; break;
		}

		anime.SetTrigger (animation);
		this.state = state;
	}

	IEnumerator ieUnhide;
	private IEnumerator IEUnhide()
	{
		yield return new WaitForSeconds(timeUnhide);
		ieUnhide = null;
		SetState (State.Show);
	}

	void OnCollisionEnter(Collision col)
	{
		// Catching is ignored while Catched or Hide; after Show or Idle it can catch again.
		if (col.collider.tag == catchTag && state != State.Catched && state != State.Hide) {
			SetState(State.Catched);
		}
	}

	protected override void onTapAction()
	{
		SetState (State.Hide);
	}
}
