using UnityEngine;

public class ObjectOnTap: TouchObject
{ 

	public bool blockImpulseUntilCollide = true;
	public Vector3 impulse;
	public string animatorTrigger;
	public Animator animator;
	public float delay;

	private Rigidbody _rigid;
	private Rigidbody rigid {
		get {
			if (_rigid == null) {
				_rigid = GetComponent<Rigidbody> ();
			}
			return _rigid;
		}
	}
	private float lastTapTime;
	private bool impulseLocked;
	void Start ()
	{
		// Lets the very first tap pass the delay check at time zero.
		lastTapTime = -delay;
	}
	void OnCollisionEnter(Collision collision) {
		// Any collision re-arms the impulse, so a tapped object must land before it can be pushed
		// again.
		impulseLocked = false;
	}
	protected override void onTapAction ()
	{
		if (Time.time - lastTapTime >= delay) {
			if (!string.IsNullOrEmpty (animatorTrigger)) {
				if (animator == null) {
					animator = GetComponent<Animator> ();
				}
				if (animator != null) {
					animator.SetTrigger (animatorTrigger);
				}
			}
			// With blockImpulseUntilCollide only tapping again after a collision adds another
			// impulse; the animator trigger still fires on every tap past the delay.
			if (impulse.magnitude > 0 && rigid != null && !(blockImpulseUntilCollide && impulseLocked)) {
				rigid.AddForce (impulse, ForceMode.Impulse);
				impulseLocked = true;
			}
			lastTapTime = Time.time;
		}
	}
}
