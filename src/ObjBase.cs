/*
 * Base component with shared helpers for game objects. It relays messages to the ROOT object and
 * plays audio with throttling: a clip whose name started playing under 0.25 s ago on any ObjBase
 * is refused. Freezing cascades to child ObjBase components, and helpers search the hierarchy by
 * name or instance id, read and set material alpha, play legacy Animation clips, and destroy
 * objects recursively together with their meshes. The audio throttle state is the static
 * audioList, shared by every instance, which is pruned on each lookup before a new clip is
 * recorded. Subclasses hook in through the virtual onFreeze, onUnfreeze, OnPause and CatchMessage
 * methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ObjBase : MonoBehaviour {

	/// <summary>
	/// Static, so it silences every ObjBase at once; while set, playAudio(AudioClip) and
	/// playAudio() return null without touching the AudioSource.
	/// </summary>
	public static bool mute = false;

	/// <summary>
	/// When set, freeze and unfreeze do nothing here and do not descend either, so the whole
	/// subtree below keeps its state.
	/// </summary>
	public bool ignoreFreeze = false;

	protected static bool hack;
	protected static bool phoophell;

	/// <summary>
	/// Null or empty messages are dropped; otherwise ROOT is initialised on demand before the
	/// message is forwarded.
	/// </summary>
	public static void SendMessageDown(string message)
	{
		if (message != null && message.Length > 0) {
			if (ROOT.Root == null) {
				ROOT.initROOT ();
			}
			ROOT.Root.SendMessageDown (message);
		
		}
	}

	/// <summary>
	/// Same guard as SendMessageDown, but the message goes to ROOT.Root.MessageManager.
	/// </summary>
	public static void SendMessageUp(string message)
	{
		if (message != null && message.Length > 0) {
			if (ROOT.Root == null) {
				ROOT.initROOT ();
			}
			ROOT.Root.MessageManager (message);
		}
	}

	/// <summary>
	/// Clips started recently by any instance, with their start times; null stands for an empty
	/// list.
	/// </summary>
	private static AudioData[] audioList;
	private static void CheckAudioList()
	{
		if (audioList != null) 
		{
			ArrayList tmpList = new ArrayList ();
			for (int i = 0; i < audioList.Length; i++) {
				// Keeps entries at most 0.25 s old, e.g. a clip started at 10.0 survives a check
				// at 10.25 and is dropped at 10.26.
				if (Time.time - audioList [i].startTime <= 0.25f) {
					tmpList.Add (audioList [i]);
				}
			}
			if (tmpList.Count > 0) {
				audioList = new AudioData[tmpList.Count];
				for (int i = 0; i < tmpList.Count; i++) {
					audioList [i] = (AudioData)tmpList [i];
				}
			} else {
				audioList = null;
			}
		}
	}

	private static bool HasAudio(AudioClip clip)
	{
		CheckAudioList ();

		if (audioList == null || clip == null) return false;

		for (int i = 0; i < audioList.Length; i++)
		{
			// Matches by clip name, so two different clip assets with the same name throttle each
			// other.
			if (audioList[i].clip != null && audioList[i].clip.name == clip.name)
			{
				return true;
			}
		}
		return false;
	}

	private static void AddAudio(AudioClip clip)
	{
		AudioData data = new AudioData (); 
		data.clip = clip;
		data.startTime = Time.time;

		if (audioList == null) {
			audioList = new AudioData[]{ data };
		} else {
			// Grows the array by one; pruning in CheckAudioList keeps it to clips from the last
			// quarter second.
			AudioData[] tmp = new AudioData[ audioList.Length + 1 ];
			audioList.CopyTo (tmp, 0);
			tmp [tmp.Length - 1] = data;
			audioList = tmp;
		}

	}

	public void flip()
	{
		flip (gameObject);
	}

	public bool flipped()
	{
		return isFlipped;
	}

	bool free;

	private bool isFree()
	{
		return free;
	}

	/// <summary>
	/// Mirrors by negating z scale and turning 180 degrees about the local up axis; a second call
	/// restores both, and isFlipped toggles to match.
	/// </summary>
	protected void flip (GameObject obj)
	{
		Vector3 scale = obj.transform.localScale;
		obj.transform.localScale = new Vector3 (scale.x, scale.y, -scale.z);
		obj.transform.Rotate (Vector3.up, 180.0f);
		isFlipped = !isFlipped;
	}

	public AudioSource playAudio(AudioClip[] clips)
	{
		// Needs a non-empty array; the integer Random.Range excludes its maximum, so any index
		// from 0 to Length - 1 can be picked.
		return playAudio (clips [UnityEngine.Random.Range(0, clips.Length)]);
	}

	public AudioSource playAudio(string clipName)
	{
		// Loads from a Resources folder; a missing asset or one that is not an AudioClip yields
		// null.
		AudioClip clip = Resources.Load (clipName) as AudioClip;
		if (clip != null)
		{
			return playAudio (clip);
		}
		return null;
	}

	protected AudioSource cachedAudioSource;

	/// <summary>
	/// Reuses an existing AudioSource or adds one with playOnAwake off, so later calls get the same
	/// cached source.
	/// </summary>
	protected AudioSource GetAudioSource()
	{
		if (cachedAudioSource == null) {
			cachedAudioSource = GetComponent<AudioSource> ();
		}
		if (cachedAudioSource == null) {
			cachedAudioSource = gameObject.AddComponent<AudioSource> ();
			cachedAudioSource.playOnAwake = false;
		}
		return cachedAudioSource;
	}

	public bool IsAudioPlaying()
	{
		AudioSource src = GetAudioSource ();
		return (src != null && src.isPlaying);
	}

	public AudioSource playAudio(AudioClip clip)
	{
		if (clip != null && !mute)
		{
			GetAudioSource().clip = clip;
			return playAudio ();
		}
		return null;
	}

	public AudioSource playAudio()
	{
		// Refuses, returning null, when a clip of the same name started on any ObjBase within 0.25
		// s; the clip is recorded before playing so later calls see it.
		if (GetAudioSource() != null && !mute && !HasAudio(GetAudioSource ().clip))
		{
			AddAudio (GetAudioSource ().clip);
			// No Doppler shift, and linear rolloff over an enormous maxDistance, so volume barely
			// drops with distance.
			GetAudioSource ().dopplerLevel = 0;
			GetAudioSource ().rolloffMode = AudioRolloffMode.Linear;
			GetAudioSource ().maxDistance = 10000000000f;
			GetAudioSource ().Play ();
			return GetAudioSource ();
		}
		return null;
	}

	/// <summary>
	/// Adds an ObjBase to obj if it has none, so any GameObject can use the shared throttle and
	/// mute.
	/// </summary>
	public static AudioSource PlayAudio(GameObject obj, AudioClip clip)
	{
		ObjBase objb = obj.GetComponent<ObjBase> ();
		if (objb == null) {
			objb = obj.AddComponent<ObjBase> ();
		}
		return objb.playAudio (clip);
	}

	/// <summary>
	/// Set by freeze and cleared by unfreeze; subclasses read it.
	/// </summary>
	protected bool frozen = false;
	protected bool isFlipped = false;

	/// <summary>
	/// Calls MessageManager on this object and its ancestors with the message as argument; no error
	/// is raised if none handles it.
	/// </summary>
	public void SendMessage(string message)
	{
		if (message != null && message.Length > 0)
		{
			SendMessageUpwards ("MessageManager", message, SendMessageOptions.DontRequireReceiver);
		}
	}

	public GameObject[] findWithNameDeepSet(string findName)
	{
		return findWithNameDeepSet (this.gameObject, findName);
	}

	/// <summary>
	/// Returns null rather than an empty array when nothing matches.
	/// </summary>
	public static GameObject[] findWithNameDeepSet(GameObject objParent, string findName)
	{
		GameObject[] arrayObj = null;
		ArrayList list = findWithNameDeepArray (objParent, findName);
		if (list != null && list.Count > 0) {
			arrayObj = new GameObject[list.Count];
			for (int i = 0; i < list.Count; i++) {
				arrayObj[i] = (GameObject)list[i];
			}
		}
		return arrayObj;
	}

	private static ArrayList findWithNameDeepArray(GameObject objParent, string findName)
	{
		ArrayList objList = new ArrayList ();
		for (int i = 0; i < objParent.transform.childCount; i++) {
			GameObject obj = objParent.transform.GetChild (i).gameObject;
			// A matching child is collected but its own subtree is not searched, so same-named
			// objects nested under a match are left out.
			if (obj.name == findName) {
				objList.Add (obj);
			} else {
				ArrayList list = findWithNameDeepArray (obj, findName);
				if (list != null && list.Count > 0) {
					for (int k = 0; k < list.Count; k++) {
						objList.Add (list [k]);
					}
				}
			}
		}
		return objList;
	}

	public GameObject findWithNameDeep(string findName)
	{
		return findWithNameDeep (this.gameObject, findName);
	}

	/// <summary>
	/// Depth-first in child order; the loop condition stops at the first match, and a match's
	/// descendants are not searched.
	/// </summary>
	public static GameObject findWithNameDeep(GameObject objParent, string findName)
	{
		GameObject result = null;
		for (int i = 0; i < objParent.transform.childCount && result == null; i++) {
			GameObject obj = objParent.transform.GetChild (i).gameObject;
			if (obj.name == findName) {
				result = obj;
			} else {
				result = findWithNameDeep (obj, findName);
			}
		}
		return result;
	}

	protected virtual void OnPause(bool pause)
	{
	}

	protected virtual void CatchMessage(string message)
	{
	}

	protected virtual void onFreeze()
	{
	}

	protected virtual void onUnfreeze()
	{
	}

	/// <summary>
	/// Only direct children are visited; each child ObjBase recurses further, so a child without an
	/// ObjBase ends the cascade for its subtree.
	/// </summary>
	public void freeze()
	{
		if (!ignoreFreeze) {
			frozen = true;
			onFreeze ();
			if (transform.childCount > 0) {
				for (int i = 0; i < transform.childCount; i++) {
					GameObject obj = transform.GetChild (i).gameObject;
					if (obj != null) {
						ObjBase[] objs = obj.GetComponents<ObjBase> ();
						if (objs != null && objs.Length > 0) {
							foreach (ObjBase o in objs) {
								o.freeze ();
							}
						}
					}
				}
			}
		}
	}

	public void unfreeze()
	{
		if (!ignoreFreeze) {
			frozen = false;
			onUnfreeze ();
			if (transform.childCount > 0) {
				for (int i = 0; i < transform.childCount; i++) {
					ObjBase[] objs = transform.GetChild (i).gameObject.GetComponents<ObjBase> ();
					if (objs != null && objs.Length > 0) {
						foreach (ObjBase o in objs) {
							o.unfreeze ();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Takes alternating keys and values, e.g. Hash("x", 1, "time", 2) gives x to 1 and time to 2;
	/// an odd count logs an error and returns null, and a repeated key makes Hashtable.Add throw.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length/2);
		if (args.Length %2 != 0) {
			Debug.LogError("Error: Hash requires an even number of arguments!");
			return null;
		} else {
			for (int i = 0; i < args.Length-1; i+=2) {
				hashTable.Add(args[i], args[i+1]);
			}
			return hashTable;
		}
	}

	private static string invertString(string str)
	{
		string result = "";
		for (int i = 0; i < str.Length; i++)
		{
			result += str [str.Length - i - 1];
		}
		return result;
	}

	/// <summary>
	/// Groups digits in threes from the right, e.g. 1234567 becomes "1 234 567". A sign sits right
	/// before the digits, so -123456 becomes "-123 456".
	/// </summary>
	public static string intToString(int n)
	{
		string outs = null;
		string s = n.ToString ();
		s = invertString (s);
		for (int i = 0; i < s.Length; i++)
		{
			// Adds a space before every third reversed character after the first.
			if (i > 0 && i - Mathf.FloorToInt(i / 3)*3 == 0 && s [i] != '-')
			{
				outs += " ";
			}
			outs += s [i];
 		}
		outs = invertString (outs);
		return outs;
	}

	/// <summary>
	/// With a BoxCollider, only x and y are tested, against the unscaled, unrotated box around
	/// position plus center. For a box at the origin of size (2, 2, 2), the point (1, 0.5, 5)
	/// counts as inside because z is ignored.
	/// </summary>
	public bool PointInRange(Vector3 pos)
	{
		BoxCollider col = GetComponent<BoxCollider> ();
		if (col != null) {
			Vector3 center = transform.position + col.center;
			if (Mathf.Abs(pos.x - center.x) <= col.size.x/2
			   && Mathf.Abs(pos.y - center.y) <= col.size.y/2) {
				return true;
			} else {
				return false;
			}
		} else {
			// Without a box, it projects pos to the screen through Camera.main and casts a ray
			// from there; only a first hit on this object's own collider counts, not one on a
			// child's.
			RaycastHit hit;
			Physics.Raycast (Camera.main.ScreenPointToRay (Camera.main.WorldToScreenPoint (pos)), out hit);

			if (hit.collider != null && hit.collider.gameObject.GetInstanceID () == gameObject.GetInstanceID ()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reads its own material's alpha; otherwise the loop returns on its first pass, so only the
	/// first child's subtree is consulted; defaults to 1.
	/// </summary>
	public static float GetAlpha(GameObject obj)
	{
		Renderer renderer = obj.GetComponent<Renderer> ();
		if (renderer != null && renderer.material != null) {
			return renderer.material.color.a;
		} else if (obj.transform.childCount > 0) {
			for (int i = 0; i < obj.transform.childCount; i++) {
				return GetAlpha(obj.transform.GetChild(i).gameObject);
			}
		}
		return 1;
	}

	public float GetAlpha()
	{
		return GetAlpha (this.gameObject);
	}

	/// <summary>
	/// Unlike GetAlpha, this sets its own material and then every descendant's.
	/// </summary>
	public static void SetAlpha(GameObject obj, float a)
	{
		Renderer renderer = obj.GetComponent<Renderer> ();
		if (renderer != null && renderer.material != null) {
			Color clr = renderer.material.color;
			clr.a = a;
			renderer.material.color = clr;
		} 
		if (obj.transform.childCount > 0) {
			for (int i = 0; i < obj.transform.childCount; i++) {
				SetAlpha (obj.transform.GetChild(i).gameObject, a);
			}
		}
	}

	public void SetAlpha(float a)
	{
		SetAlpha (this.gameObject, a);
	}

	/// <summary>
	/// Per-instance cache pairing each clip array with its own Randomizer, matched by array
	/// reference: passing the same array again reuses its Randomizer, while a new array holding the
	/// same clips gets a fresh one.
	/// </summary>
	private AnimationData[] animDataList;

	private AnimationData getAnimData(ref AnimationClip[] clips)
	{
		if (animDataList != null) {
			foreach (AnimationData a in animDataList) {
				if (clips == a.clips) {
					return a;
				}
			}
		}
		return null;
	}

	public void playAnimation(ref AnimationClip[] clips)
	{
		Randomizer rnd = null;
		if (animDataList != null) {
			AnimationData data = getAnimData(ref clips);
			if (data != null) {
				rnd = data.rnd;
			} else {
				rnd = new Randomizer(clips.Length);
				data = new AnimationData();
				data.clips = clips;
				data.rnd = rnd;

				AnimationData[] data_tmp = new AnimationData[animDataList.Length + 1];
				animDataList.CopyTo(data_tmp, 0);
				data_tmp[data_tmp.Length - 1] = data;
				animDataList = data_tmp;
			}
		} else {
			rnd = new Randomizer(clips.Length);
			AnimationData data = new AnimationData();
			data.clips = clips;
			data.rnd = rnd;
			animDataList = new AnimationData[]{data};
		}

		AnimationClip clip = clips [rnd.GetRandom ()];
		// Adds a legacy Animation component when absent, so the clip always has a player.
		Animation anime = GetComponent<Animation> ();
		if (anime == null) {
			anime = gameObject.AddComponent<Animation> ();
		}

		PlayAnimation (anime, clip);
	}

	public void playAnimation(AnimationClip clip)
	{
		Animation anime = GetComponent<Animation> ();
		if (anime == null) {
			anime = gameObject.AddComponent<Animation> ();
		}
		PlayAnimation (anime, clip);
	}

	public int getChildCount()
	{
		return GetChildCount (gameObject);
	}

	public static List<GameObject> GetChildsList(GameObject objParent)
	{
		List<GameObject> list = null;
		if (objParent.transform.childCount > 0) {
			list = new List<GameObject> ();
			for (int i = 0; i < objParent.transform.childCount; i++) {
				list.Add (objParent.transform.GetChild (i).gameObject);
			}
		}
		return list;
	}

	public List<GameObject> GetChildsList()
	{
		return GetChildsList (this.gameObject);
	}

	public GameObject[] GetChilds()
	{
		List<GameObject> list = this.GetChildsList ();
		if (list != null) {
			return list.ToArray ();
		}
		return null;
	}

	public void delete()
	{
		Delete (gameObject);
	}

	private static void deleteObj(GameObject gameObj)
	{
		// Children go first so their meshes are freed before the parent is destroyed; from the
		// last, since each one leaves its parent at once.
		for (int i = gameObj.transform.childCount - 1; i >= 0; i--) {
			deleteObj (gameObj.transform.GetChild (i).gameObject);
		}

		// The meshes are cleared and destroyed before the object itself.
		MeshFilter mMesh = gameObj.GetComponent<MeshFilter> ();
		if (mMesh != null) {
			if (mMesh.mesh != null) {
				mMesh.mesh.Clear ();
				DestroyImmediate (mMesh.mesh);
			}
			if (mMesh.sharedMesh != null) {
				mMesh.sharedMesh.Clear ();
				DestroyImmediate (mMesh.sharedMesh);
			}
		}

		// DestroyImmediate acts at once rather than at frame end, so the object is gone when
		// Delete returns.
		DestroyImmediate (gameObj);
		if (mMesh != null) {
			DestroyImmediate (mMesh);
		}
	}

	public static void Delete(GameObject obj)
	{
		if (obj != null) {
			deleteObj (obj);
		}
	}

	protected void Delete()
	{
		Delete (gameObject);
	}

	/// <summary>
	/// Counts all descendants but not obj itself, e.g. two children, one holding three more, gives
	/// 2 + 3 = 5; null gives 0.
	/// </summary>
	public static int GetChildCount(GameObject obj)
	{
		if (obj == null) {
			return 0;
		}
		int count = obj.transform.childCount;
		for (int i = 0; i < obj.transform.childCount; i++)
		{
			count += GetChildCount(obj.transform.GetChild(i).gameObject);
		}

		return count;
	}

	/// <summary>
	/// The container is the first depth-first name match below parentObj; only its direct children
	/// are listed, and null is returned when it is missing or has no children.
	/// </summary>
	public static List<GameObject> GetChildsList(GameObject parentObj, string containerName)
	{
		GameObject containerObj = findWithNameDeep (parentObj, containerName);

		if (containerObj != null && containerObj.transform.childCount > 0) {
			List<GameObject> list = new List<GameObject> ();
			for (int i = 0; i < containerObj.transform.childCount; i++) {
				list.Add (containerObj.transform.GetChild (i).gameObject);
			}
			return list;
		}
		return null;
	}

	public static GameObject[] GetChilds(GameObject parentObj)
	{
		List<GameObject> list = GetChildsList (parentObj);
		if (list != null) {
			return list.ToArray ();
		}
		return null;
	}

	public static GameObject[] GetChilds(GameObject parentObj, string containerName)
	{
		List<GameObject> list = GetChildsList (parentObj, containerName);
		if (list != null) {
			return list.ToArray ();
		}
		return null;
	}

	public static void SetAnimation(Animation anime, AnimationClip clip)
	{
		if (anime != null && clip != null) {
			if (anime.GetClip (clip.name) == null) {
				anime.AddClip (clip, clip.name);
			}
			anime.clip = anime.GetClip (clip.name);
		}
	}
	
	/// <summary>
	/// Registers the clip under its name if needed. A positive duration sets speed to clip length /
	/// duration, e.g. a 2 s clip over 0.5 s plays at speed 4. Otherwise the state's earlier speed
	/// is kept.
	/// </summary>
	public static void PlayAnimation(Animation anime, AnimationClip clip, float duration)
	{
		if (anime != null && clip != null) {
			if (anime.GetClip (clip.name) == null) {
				anime.AddClip (clip, clip.name);
			}
			anime.clip = anime.GetClip (clip.name);

			if (duration > 0) {
				SetAnimationSpeed(anime, anime.clip.length / duration);
			}

			anime.Play ();
		}
	}

	public static void PlayAnimation(Animation anime, AnimationClip clip)
	{
		PlayAnimation (anime, clip, -1f);
	}

	public static void SetAnimationSpeed(Animation anime, float speed)
	{
		if (anime != null && anime.clip != null) {
			// Acts on the state of anime.clip, so the clip must be assigned before calling.
			AnimationState state = anime [anime.clip.name];
			if (state != null) {
				state.speed = speed;
			}
		}
	}

	/// <summary>
	/// Checks objParent itself, then children depth-first; returns the first match or null.
	/// </summary>
	public static GameObject findObjectById(GameObject objParent, int id)
	{
		if (objParent.GetInstanceID () == id) {
			return objParent;
		} 
		if (objParent.transform.childCount > 0) {
			GameObject obj = null;
			for (int i = 0; i < objParent.transform.childCount && obj == null; i++) {
				obj = findObjectById (objParent.transform.GetChild (i).gameObject, id);
			}
			return obj;
		}
		return null;
	}

	public static GameObject findObjectById(GameObject[] objs, int id)
	{
		if (objs != null) {
			foreach(GameObject obj in objs) {
				if (obj != null && obj.GetInstanceID () == id) {
					return obj;
				}
			}
		}
		return null;
	}

	public static GameObject findObjectById(ArrayList objs, int id)
	{
		if (objs != null && objs.Count > 0) {
			for (int i = 0; i < objs.Count; i++) {
				GameObject obj = (GameObject)objs[i];
				if (obj != null && obj.GetInstanceID () == id) {
					return obj;
				}
			}
		}
		return null;
	}
}
