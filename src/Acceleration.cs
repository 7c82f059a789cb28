using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Acceleration : MonoBehaviour {
	public Vector3 acceleration = Vector3.zero;

    private Rigidbody _rigid;
    private Rigidbody rigid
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

	/// <summary>
	/// Runs per frame rather than per physics step, so the applied velocity change per second
	/// scales with frame rate.
	/// </summary>
	private void Update() {
        rigid.AddForce (acceleration, ForceMode.Acceleration);
	}
}
