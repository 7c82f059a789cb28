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
	/// Runs per physics step, so the velocity changes by acceleration each second whatever the
	/// frame rate.
	/// </summary>
	private void FixedUpdate() {
        rigid.AddForce (acceleration, ForceMode.Acceleration);
	}
}
