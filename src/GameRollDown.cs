/*
 * Endless-track rolling level driven by physics. The roller's rigidbody sleeps without gravity
 * until StartGame. The track is built from randomly picked segment prototypes, each one offset
 * from the last by segsShift. Every frame, the area object follows the roller. UpdateSegs drops
 * segments far outside the view around that area and appends new ones past the furthest. Once a
 * new segment would lie beyond distance, segLast is placed and generation stops. The level is won
 * when the roller drops to the finish object's height. If the roller stalls, a helper is shown on
 * the nearest obstacle.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameRollDown : Game {

	/// <summary>
	/// Offset between consecutive segments in the segments' parent local space.
	/// </summary>
	public Vector2 segsShift = new Vector2(1024, 512);
	/// <summary>
	/// World-space x span after which segLast is placed instead of a random segment.
	/// </summary>
	public float distance = 5000f;

	public Rigidbody roller;
	public GameObject area;

	public List<GameObject> segsProtos;
	public GameObject segLast;

	public ProgressBar progress;
	public GameObject finishLevel;
	public AudioClip onFinishLevelAudio;

	public GameObject obstacleHelper;
	public float obstacleHelperDelay = 1f;

	List<GameObject> segs;
	Randomizer rndSegs;

	Vector3 segStartPos = Vector3.zero;
	Vector3 rollerStartPos;
	/// <summary>
	/// -1 means the roller is not currently counted as stalled.
	/// </summary>
	float rollerStopTime = -1;

	#region INIT

	protected override void Init()
	{
		roller.Sleep();
		roller.useGravity = false;

		InitGame();
		InitSegs();
	}

	void InitGame()
	{
		rndSegs = new Randomizer(segsProtos.Count);
		foreach (GameObject proto in segsProtos)
		{
			// Prototypes stay hidden and are only copied.
			proto.SetActive(false);
		}

		segLast.SetActive(false);

		if(progress != null)
			progress.Set(0f, distance);

		rollerStartPos = roller.transform.localPosition;

		Debug.Log("GameRollDown: InitGame complete");
	}

	void InitSegs()
	{
		if(segs == null)
		{
			segs = CreateSegs();
			// The first segment's position is the reference for the distance check in UpdateSegs.
			segStartPos = segs[0].transform.localPosition;
		}

        Debug.Log("GameRollDown: InitSegs complete");
	}

    /// <summary>
    /// Update_This does nothing until Go sets this.
    /// </summary>
    bool gameReady = false;

	public override void Go()
	{
		gameReady = true;
		base.Go();
	}
	
	protected override void StartGame()
	{
		roller.WakeUp();
		roller.useGravity = true;

		base.StartGame();
	}

	#endregion

	#region SEGMENTS

	GameObject CreateSeg(Vector3 pos_local, bool last = false)
	{
		// The last segment is the scene's segLast object itself, not a copy.
		GameObject obj = last ? segLast : GameObject.Instantiate(segsProtos[rndSegs.GetRandom()]);
		obj.SetActive(true);
		obj.transform.SetParent(segsProtos[0].transform.parent);
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = pos_local;

		return obj;
	}

	List<GameObject> CreateSegs()
	{
		List<GameObject> segments = new List<GameObject>();

		Vector2 scr = new Vector2(Screen.width, Screen.height);
		scr = segsProtos[0].transform.parent.InverseTransformVector(scr);
		// Example: a local screen width of 2048 with a shift x of 1024 gives ceil(2 + 2) = 4
		// segments.
		int count = Mathf.CeilToInt(scr.x / segsShift.x + 2);

		for(int i = 0; i < count; i++)
		{
			// With width 2048 and 4 segments, the first segment starts at x = -2048, and each
			// following one adds segsShift.
			Vector3 pos = Vector2.left * scr.x * count/4 + segsShift * i;
			segments.Add(CreateSeg(pos));
		}

		return segments;
	}

	bool segs_complete = false;

	void UpdateSegs()
	{
		Vector3 scr = new Vector2(Screen.width, Screen.height);
		scr = segs[0].transform.parent.InverseTransformVector(scr);
		
		Vector3 base_pos = segs[0].transform.parent.InverseTransformPoint(area.transform.position);
		
		Vector3 pos_max = new Vector3(float.MinValue, 0, 0);
		Vector3 pos_min = new Vector3(float.MaxValue, 0, 0);

		List<GameObject> seg_rm = new List<GameObject>();
		
		foreach (GameObject seg in segs) {
			Vector3 pos = seg.transform.localPosition;
			// Example: with the area at 0, a width of 2048 and a shift of 1024, segments are kept
			// between -3072 and 3072.
			if(pos.x < base_pos.x - scr.x / 2 - segsShift.x * 2
				|| pos.x > base_pos.x + scr.x / 2 + segsShift.x * 2)
				seg_rm.Add(seg);
			else
			{
				if(pos.x > pos_max.x)
					pos_max = pos;
				
				if(pos.x < pos_min.x)
					pos_min = pos;
			}
		}

		if(seg_rm.Count > 0)
		foreach (GameObject seg in seg_rm) {
			// segLast is never removed or destroyed.
			if(seg != segLast)
			{
				segs.Remove(seg);
				Destroy(seg);
			}
		}
		
		int add_count = 0;
		
		float pos_end_max = float.MaxValue;
		float pos_end_min = float.MinValue;
		
		// With a positive shift, the track must reach one shift past the right screen edge; for
		// area 0, width 2048 and shift 1024, that is 2048.
		if(segsShift.x > 0)
			pos_end_max = base_pos.x + scr.x / 2 + segsShift.x;
		else
			pos_end_min = base_pos.x - scr.x / 2 - segsShift.x;
		
		// Example: a furthest segment at 1024 with a target of 2048 adds ceil(1024 / 1024) = 1
		// segment.
		if(pos_end_max > pos_max.x)
			add_count = Mathf.CeilToInt((pos_end_max - pos_max.x) / Mathf.Abs(segsShift.x));

		if(pos_end_min < pos_min.x)
		{
			Mathf.CeilToInt(Mathf.Abs(pos_end_min - pos_min.x) / Mathf.Abs(segsShift.x));
		}
		
		if(add_count > 0)
		for (int i = 0; i < add_count; i++) {
			Vector3 posLocal = pos_max + (Vector3)segsShift * (i + 1);
			// Compares the world x offset of the new segment from the start, less one shift,
			// against distance.
			bool last = Mathf.Abs(segs[0].transform.parent.TransformVector(posLocal - segStartPos - (Vector3)segsShift).x) > distance;
			segs.Add(CreateSeg(posLocal, last));

			if(last)
			{
				// Stops all further calls to UpdateSegs.
				segs_complete = true;
				break;
			}
		}
	}
	
	#endregion

	GameObject GetNearestObstacle(GameObject roller)
	{
		GameObject obj_nearest = null;
		GameObject[] objs = GameObject.FindGameObjectsWithTag("OBSTACLE");
		if(objs != null)
		{
			float dist_min = float.MaxValue;
			foreach (GameObject t in objs) {
				float dist = ((Vector2)roller.transform.position - (Vector2)t.transform.position).magnitude;
				if(dist < dist_min)
				{
					obj_nearest = t;
					dist_min = dist;
				}
			}
		}
		return obj_nearest;
	}

	/// <summary>
	/// An x speed under 10 counts as stalled. After obstacleHelperDelay seconds of stalling, a
	/// helper is created once and reused, and it is centred on the nearest OBSTACLE-tagged object
	/// with its own z kept. Moving again resets the timer and hides the helper under this object.
	/// </summary>
	void CheckHelper()
	{
		if(Mathf.Abs(roller.velocity.x) < 10)
		{
			if(rollerStopTime < 0)
			{
				rollerStopTime = Time.time;
			}
			else
			{
				if(Time.time - rollerStopTime > obstacleHelperDelay)
				{
					GameObject obstacle = GetNearestObstacle(roller.gameObject);
					if(obstacle != null)
					{
						if(helper == null)
						{
							helper = GameObject.Instantiate(obstacleHelper);
							helper.transform.localPosition = Vector3.zero;
						}

						helper.transform.SetParent(obstacle.transform);
						helper.transform.localPosition = new Vector3(0, 0, helper.transform.localPosition.z);
						helper.SetActive(true);
					}
				}
			}
		}
		else
		{
			rollerStopTime = -1;
			if(helper != null && helper.activeSelf)
			{
				helper.transform.SetParent(transform);
				helper.SetActive(false);
			}
		}
	}

	bool level_complete = false;
	GameObject helper;
	protected override void Update_This()
	{
        if (!gameReady) return;

		CheckHelper();

		if(!level_complete)
		{
			// The area follows the roller's x and y but keeps its own z; segments are generated
			// around it.
			Vector3 area_pos = roller.transform.position;
			area_pos = new Vector3(area_pos.x, area_pos.y, area.transform.position.z);

			area.transform.position = area_pos;

			// The finish counts only while it is active in the hierarchy and the roller is at or
			// below its y.
			level_complete = finishLevel.activeInHierarchy && roller.transform.position.y <= finishLevel.transform.position.y;

			if(level_complete)
			{
				Debug.Log("---- level complete ----");

				Game.PlayAudio(finishLevel, onFinishLevelAudio);

				ObjectCollisionSound ocs = roller.GetComponent<ObjectCollisionSound>();
				// Collision sounds are switched off once the level is complete.
				if(ocs != null) ocs.enabled = false;
			}
		}

		if(!segs_complete)
			UpdateSegs();

		if(!finished)
		{
			// Progress is the roller's local x distance from where it started.
			float dist = Mathf.Abs(roller.transform.localPosition.x - rollerStartPos.x);

			if(progress != null)
				progress.Set(dist);

			if(level_complete)
				GameWin();
		}
	}
}
