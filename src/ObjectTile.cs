/*
 * Steps the object by size, signed by core's X and Y movement, each time core has moved at least
 * size.x in X since the last step; size (10, 0) and core 12 to the right move it 10 right.
 */
using UnityEngine;

public class ObjectTile : MonoBehaviour
{
	public GameObject core;
	public Vector2 size;

	void Start () {
		ResetStartPos ();
	}

	private Vector3 startPosThis;
	private Vector3 startPosCore;

	void ResetStartPos () {
		startPosThis = transform.position;
		startPosCore = core.transform.position;
	}

	void Update () {
		Vector3 d = core.transform.position - startPosCore;
		if (Mathf.Abs(d.x)>=Mathf.Abs(size.x)) {
			float dx = size.x * Mathf.Sign (d.x);
			float dy = size.y * Mathf.Sign (d.y);
			transform.position = startPosThis +  new Vector3 (dx, dy, 0);
			ResetStartPos ();
		}
	}
}
