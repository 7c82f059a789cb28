/*
 * Drag-and-drop placement puzzle. Every item gets an ObjectDrag whose touch and release callbacks
 * switch the other items' colliders off and back on. On release, the nearest of the item's places
 * within placePrecision is chosen; the item snaps there, its drag is disabled, and that place is
 * removed from every item's list. When the number of placed items reaches items.Count, the game is
 * won. A release with no place in range counts as a fail.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GamePlaceTo_Item {
	public GameObject item;
	public List<GameObject> places;
	public AudioClip audioOk;
	public AudioClip audioWrong;
}

public class GamePlaceTo : Game {

	/// <summary>
	/// Maximum distance in world units, measured on x and y only, for a drop to count.
	/// </summary>
	public float placePrecision = 100f;
	public List<GamePlaceTo_Item> items;

	public AudioClip audioOnComplete;

	/// <summary>
	/// Number of items placed so far.
	/// </summary>
	int count;
	
	protected override void Init()
	{
		// Colliders stay off until StartGame turns them on.
		EnableItems(false);
		foreach (GamePlaceTo_Item item in items) {
			if(item != null && item.item != null)
			{
				ObjectDrag od = item.item.GetComponent<ObjectDrag>();
				if(od == null)
					od = item.item.AddComponent<ObjectDrag>();
				od.onTouchActionExternId = OnItemTouch;
				od.onReleaseAction = OnItemRelease;
			}
		}
	}

	protected override void StartGame()
	{
		base.StartGame();
		EnableItems(true);
	}

	/// <summary>
	/// Returns null for an unknown id, which CheckPlace then ignores.
	/// </summary>
	GamePlaceTo_Item GetItem(int item_id)
	{
		foreach (GamePlaceTo_Item item in items) {
			if(item != null && item.item != null && item.item.GetInstanceID() == item_id)
				return item;
		}
		return null;
	}

	void OnItemTouch(int id)
	{
		// Every item except the dragged one becomes untouchable while it is held.
		EnableItems(false, id);
	}

	void OnItemRelease(int id)
	{
		EnableItems(true);
		CheckPlace(GetItem(id));
	}

	void CheckPlace(GamePlaceTo_Item item)
	{
		if(item != null)
		{
			GameObject place = null;
			float dist_min = float.MaxValue;

			foreach(GameObject some_place in item.places)
			{
				// Example: places at distances 40 and 80 with a precision of 100 both qualify, and
				// the one at 40 wins.
				float dist = ((Vector2)some_place.transform.position - (Vector2)item.item.transform.position).magnitude;
				if(dist < placePrecision && dist < dist_min)
				{
					place = some_place;
					dist_min = dist;
				}
			}

			if(place != null)
			{
				// The item goes to local zero under the place's parent, not to the place's own
				// position.
				item.item.transform.SetParent(place.transform.parent);
				item.item.transform.localPosition = Vector3.zero;
				iTween.ScaleTo(item.item, iTween.Hash(
					"scale", Vector3.one, "time", 0.5f, "islocal", true));
				iTween.RotateTo(item.item, iTween.Hash(
					"angle", Vector3.one, "time", 0.5f, "islocal", true));

				ObjectDrag od = item.item.GetComponent<ObjectDrag>();
				if(od != null)
				{
					// Drag is reset to the origin and disabled, so a placed item cannot be moved
					// again.
					od.setBasePosition(Vector3.zero);
					od.enabled = false;
				}

				Animator anim = item.item.GetComponent<Animator>();
				if(anim != null)
					anim.SetTrigger("idle");

				Animator anim_place = place.GetComponent<Animator>();
				if(anim_place != null)
					anim_place.SetTrigger("hide");
				else
					place.SetActive(false);

				// Removes the place from every item's list so no other item can use it.
				foreach (GamePlaceTo_Item t in items) {
					if(t.places.Contains(place))
						t.places.Remove(place);
				}

				PlayAudio(item.item, item.audioOk);

				// For example, with 4 items the game is won after the fourth successful drop.
				if(++count >= items.Count)
				{
					GameWin();

					PlayAudio(gameObject, audioOnComplete);

					foreach (GamePlaceTo_Item t in items) {
						if(t != null && t.item != null)
						{
							Animator anim_i = t.item.GetComponent<Animator>();
							if(anim_i != null)
								anim_i.SetTrigger("complete");
						}
					}
				}
			}
			else
			{
				PlayAudio(item.item, item.audioWrong);

				failsCount++;
				OutFail(failsCount);
			}
		}
	}

	void EnableItems(bool enable, int exlude_id = 0)
	{
		foreach (GamePlaceTo_Item item in items) {
			if(item != null && item.item != null && item.item.GetInstanceID() != exlude_id)
			{
				Collider col = item.item.GetComponent<Collider>();
				if(col != null)
					col.enabled = enable;
			}
		}
	}
}
