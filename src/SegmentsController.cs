/*
 * Builds an endless strip of segments around a viewport: each frame, segments far outside the
 * visible area are destroyed and new ones are spawned along segsShift to cover the screen plus one
 * shift past each edge. New segments are random prototype clones chosen through Randomizer, while
 * segFirst sits at the origin and segLast is placed once the strip reaches distance, after which
 * IsSesComplete returns true. Start must run before Update, since it builds the list UpdateSegs
 * reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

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
		// Randomizer is sized to the prototype count, and its GetRandom result indexes segsProtos
		// in CreateSeg.
		rndSegs = new Randomizer(segsProtos.Count);
		foreach (GameObject segsProto in segsProtos)
		{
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
		// With no segItem a random prototype is cloned; with one, that existing object is moved
		// and reused rather than copied.
		GameObject obj = ((!(segItem != null)) ? Object.Instantiate(segsProtos[rndSegs.GetRandom()]) : segItem);
		obj.SetActive(value: true);
		// Every segment is parented under the first prototype's parent, so all local positions
		// share one space.
		obj.transform.SetParent(segsProtos[0].transform.parent);
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = pos_local;
		return obj;
	}

	/// <summary>
	/// Places up to count segments at posFrom plus one, two, three steps and so on, stopping at the
	/// first fixed segment, and returns true only when that segment is segLast. For example, with a
	/// shift of (1024, 0) and distance 2500, a segment whose offset is 3000 along the shift falls
	/// in [2500, 3524) and becomes segLast.
	/// </summary>
	private bool AddSegs(int count, Vector3 posFrom, Vector3 step)
	{
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Vector3 pos = posFrom + (i + 1) * step;
				// The offset from the first segment is taken in world space so it can be compared
				// with segsShift and distance.
				Vector2 offset = segs[0].transform.parent.TransformVector(pos - segStartPos);
				GameObject fixedSeg = null;
				// An offset shorter than one shift means the origin, so segFirst is reused there
				// instead of a new clone.
				if (offset.magnitude < segsShift.magnitude)
				{
					fixedSeg = segFirst;
				}
				else if (offset.normalized == segsShift.normalized && offset.magnitude >= distance && offset.magnitude < distance + step.magnitude)
				{
					fixedSeg = segLast;
				}
				segs.Add(CreateSeg(pos, fixedSeg));
				if (fixedSeg != null)
				{
					if (fixedSeg == segLast)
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
		// Screen size in pixels and the viewport position are converted into the segments' parent
		// space so they compare directly with localPosition.
		Vector3 screenSize = segs[0].transform.parent.InverseTransformVector(new Vector3(Screen.width, Screen.height));
		Vector3 viewportPos = segs[0].transform.parent.InverseTransformPoint(viewport.transform.position);
		Vector3 frontPos = new Vector3(float.MinValue, float.MinValue, 0f);
		Vector3 backPos = new Vector3(float.MaxValue, float.MaxValue, 0f);
		float shiftX = Mathf.Abs(segsShift.x);
		float shiftY = Mathf.Abs(segsShift.y);
		List<GameObject> farSegs = new List<GameObject>();
		foreach (GameObject seg in segs)
		{
			Vector3 localPosition = seg.transform.localPosition;
			// A segment counts as far once it lies more than two shifts beyond any screen edge.
			if (localPosition.x < viewportPos.x - screenSize.x / 2f - shiftX * 2f || localPosition.x > viewportPos.x + screenSize.x / 2f + shiftX * 2f || localPosition.y < viewportPos.y - screenSize.y / 2f - shiftY * 2f || localPosition.y > viewportPos.y + screenSize.y / 2f + shiftY * 2f)
			{
				farSegs.Add(seg);
			}
			else
			{
				// frontPos and backPos track the furthest kept segment forward and backward.
				if (localPosition.x > frontPos.x || localPosition.y > frontPos.y)
				{
					frontPos = localPosition;
				}
				if (localPosition.x < backPos.x || localPosition.y < backPos.y)
				{
					backPos = localPosition;
				}
			}
		}
		if (farSegs.Count > 0)
		{
			foreach (GameObject farSeg in farSegs)
			{
				// Far segments other than segFirst and segLast are removed and destroyed; those
				// two stay in the list.
				if (farSeg != segLast && farSeg != segFirst)
				{
					segs.Remove(farSeg);
					Object.Destroy(farSeg);
				}
			}
		}
		int countForward = 0;
		int countBackward = 0;
		// Filling reaches one shift past the screen while removal waits until two shifts, so a
		// segment just added is not far on the next frame.
		float edgeRight = viewportPos.x + screenSize.x / 2f + shiftX;
		float edgeLeft = viewportPos.x - screenSize.x / 2f - shiftX;
		float edgeTop = viewportPos.y + screenSize.y / 2f + shiftY;
		float edgeBottom = viewportPos.y - screenSize.y / 2f - shiftY;
		// The shiftX > 0 check guards against division by zero when the shift has no x part.
		if (edgeRight > frontPos.x && shiftX > 0f)
		{
			// For example, an edge 2500 past frontPos with a 1024 shift needs ceil(2.44) = 3 new
			// segments.
			countForward = Mathf.CeilToInt((edgeRight - frontPos.x) / shiftX);
		}
		else if (edgeTop > frontPos.y && shiftY > 0f)
		{
			countForward = Mathf.CeilToInt((edgeTop - frontPos.y) / shiftY);
		}
		if (edgeLeft < backPos.x && shiftX > 0f)
		{
			countBackward = Mathf.CeilToInt(Mathf.Abs(edgeLeft - backPos.x) / shiftX);
		}
		else if (edgeBottom < backPos.y && shiftY > 0f)
		{
			countBackward = Mathf.CeilToInt(Mathf.Abs(edgeBottom - backPos.y) / shiftY);
		}
		// Forward steps use the absolute shift and backward steps its negation; each call reports
		// whether it placed segLast.
		bool lastAddedForward = AddSegs(countForward, frontPos, new Vector3(shiftX, shiftY, 0f));
		bool lastAddedBackward = AddSegs(countBackward, backPos, new Vector3(-shiftX, -shiftY, 0f));
		// Complete once either direction has placed segLast, and stays so.
		segs_complete = segs_complete || lastAddedBackward || lastAddedForward;
	}

	private void Update()
	{
		UpdateSegs();
	}
}
