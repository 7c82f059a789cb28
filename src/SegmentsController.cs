using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps a strip of background segments covering the viewport, adding random ones ahead and
/// destroying ones far off-screen.
/// </summary>
public class SegmentsController : MonoBehaviour
{
	public Transform viewport;

	public Vector2 segsShift = new Vector2(1024f, 0f);

	public float distance = -1f;

	public List<GameObject> segsProtos;

	public GameObject segFirst;

	public GameObject segLast;

	private Vector3 segStartPos = Vector3.zero;

	private List<GameObject> segs;

	private Randomizer rndSegs;

	private bool segs_complete;

	private void Start()
	{
		// Randomizer is sized to the prototype list, so GetRandom must index into segsProtos.
		rndSegs = new Randomizer(segsProtos.Count);
		foreach (GameObject segsProto in segsProtos)
		{
			// Prototypes stay hidden; only clones and the first and last segments are shown.
			segsProto.SetActive(value: false);
		}
		segLast.SetActive(value: false);
		InitSegs();
	}

	public bool IsSesComplete()
	{
		return segs_complete;
	}

	private void InitSegs()
	{
		if (segs == null)
		{
			// The first segment is reused in place at the origin, and its local position becomes
			// the reference for distance checks.
			segs = new List<GameObject>
			{
				CreateSeg(Vector3.zero, segFirst)
			};
			segStartPos = segs[0].transform.localPosition;
			UpdateSegs();
		}
		Debug.Log("SegmentsCotroller: InitSegs complete");
	}

	private GameObject CreateSeg(Vector3 pos_local, GameObject segItem = null)
	{
		// A given segItem is reused rather than cloned; otherwise a random prototype is
		// instantiated.
		GameObject obj = ((!(segItem != null)) ? Object.Instantiate(segsProtos[rndSegs.GetRandom()]) : segItem);
		obj.SetActive(value: true);
		// All segments share the prototypes' parent, so local positions are in one space.
		obj.transform.SetParent(segsProtos[0].transform.parent);
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = pos_local;
		return obj;
	}

	private bool AddSegs(int count, Vector3 posFrom, Vector3 step)
	{
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				// Positions start one step past posFrom, so the edge segment itself is not
				// duplicated.
				Vector3 vector = posFrom + (float)(i + 1) * step;
				// Offset from the start, in world units, decides whether this slot is the first or
				// the last segment.
				Vector2 normalized = segs[0].transform.parent.TransformVector(vector - segStartPos);
				GameObject gameObject = null;
				// Slots closer than one shift to the start get segFirst back instead of a new
				// clone.
				if (normalized.magnitude < segsShift.magnitude)
				{
					gameObject = segFirst;
				}
				else if (normalized.normalized == segsShift.normalized && normalized.magnitude >= distance && normalized.magnitude < distance + step.magnitude)
				{
					// segLast is placed once the offset along the shift direction reaches
					// distance; with distance -1 any slot in that direction qualifies.
					gameObject = segLast;
				}
				segs.Add(CreateSeg(vector, gameObject));
				// Placing either fixed segment stops this batch; only segLast marks the strip as
				// complete.
				if (gameObject != null)
				{
					if (gameObject == segLast)
					{
						return true;
					}
					return false;
				}
			}
		}
		return false;
	}

	private void UpdateSegs()
	{
		// Screen size converted into the parent's local space to size the visible window.
		Vector3 inNormal = segs[0].transform.parent.InverseTransformVector(new Vector3(Screen.width, Screen.height));
		Vector3 vector = segs[0].transform.parent.InverseTransformPoint(viewport.transform.position);
		Vector3 lhs = new Vector3(float.MinValue, float.MinValue, 0f);
		Vector3 rhs = new Vector3(float.MaxValue, float.MaxValue, 0f);
		float num = Mathf.Abs(segsShift.x);
		float num2 = Mathf.Abs(segsShift.y);
		List<GameObject> list = new List<GameObject>();
		foreach (GameObject seg in segs)
		{
			Vector3 localPosition = seg.transform.localPosition;
			// Segments more than two shifts beyond any screen edge are queued for removal.
			if (localPosition.x < vector.x - inNormal.x / 2f - num * 2f || localPosition.x > vector.x + inNormal.x / 2f + num * 2f || localPosition.y < vector.y - inNormal.y / 2f - num2 * 2f || localPosition.y > vector.y + inNormal.y / 2f + num2 * 2f)
			{
				list.Add(seg);
			}
			else
			{
				// lhs and rhs track the furthest kept segment forward and backward.
				if (localPosition.x > lhs.x || localPosition.y > lhs.y)
				{
					lhs = localPosition;
				}
				if (localPosition.x < rhs.x || localPosition.y < rhs.y)
				{
					rhs = localPosition;
				}
			}
		}
		if (list.Count > 0)
		{
			foreach (GameObject item in list)
			{
				// First and last segments are never destroyed, so they can be reused when scrolled
				// back.
				if (item != segLast && item != segFirst)
				{
					segs.Remove(item);
					Object.Destroy(item);
				}
			}
		}
		int num3 = 0;
		int num4 = 0;
		float num5 = float.MaxValue;
		float num6 = float.MinValue;
		float num7 = float.MaxValue;
		float num8 = float.MinValue;
		// Edges of the window padded by one shift; gaps between them and the outermost segment are
		// filled.
		num5 = vector.x + inNormal.x / 2f + num;
		num6 = vector.x - inNormal.x / 2f - num;
		num7 = vector.y + inNormal.y / 2f + num2;
		num8 = vector.y - inNormal.y / 2f - num2;
		// The num > 0 check guards against division by zero when the shift has no x part.
		if (num5 > lhs.x && num > 0f)
		{
			// For example, an edge 2500 past lhs with a 1024 shift needs ceil(2.44) = 3 new
			// segments.
			num3 = Mathf.CeilToInt((num5 - lhs.x) / num);
		}
		else if (num7 > lhs.y && num2 > 0f)
		{
			num3 = Mathf.CeilToInt((num7 - lhs.y) / num2);
		}
		if (num6 < rhs.x && num > 0f)
		{
			num4 = Mathf.CeilToInt(Mathf.Abs(num6 - rhs.x) / num);
		}
		else if (num8 < rhs.y && num2 > 0f)
		{
			num4 = Mathf.CeilToInt(Mathf.Abs(num8 - rhs.y) / num2);
		}
		bool flag = AddSegs(num3, lhs, new Vector3(num, num2, 0f));
		bool flag2 = AddSegs(num4, rhs, new Vector3(0f - num, 0f - num2, 0f));
		// Complete once either direction has placed segLast, and stays so.
		segs_complete = segs_complete || flag2 || flag;
	}

	private void Update()
	{
		UpdateSegs();
	}
}
