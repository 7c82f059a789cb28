/*
 * Shows one child at a time, picked at random from the configured items. Items without a message
 * form the default rotation, and the next one is picked after the current item's duration, or
 * never when that duration is negative. Items with a message appear only when CatchMessage
 * receives that message, and the default rotation resumes after their duration.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ObjectList_Item {
	public string message;
	public GameObject obj;
	public float duration = -1f;
	// A negative duration sets no timer: the item stays until a message switches.
	public float GetDuration() { return duration < 0 ? float.PositiveInfinity : duration; }
}

public class ObjectList : MonoBehaviour {
	public List<ObjectList_Item> objects = null;
	public bool random = false;
	private List<ObjectList_Item> items;
	private List<ObjectList_Item> itemsMessages;
	private int n = 0;
	
	private Randomizer rnd = null;
	System.Collections.IEnumerator ieSwitch = null;

	void Start(){
		items = new List<ObjectList_Item>();
		itemsMessages = new List<ObjectList_Item>();
		foreach(ObjectList_Item item in objects){
			if(item != null && item.obj != null){
				if(!string.IsNullOrEmpty(item.message)){
					itemsMessages.Add(item);
				} else {
					items.Add(item);
				}
				// Every listed object starts hidden, including those that can only be reached by a
				// message.
				item.obj.SetActive(false);
			}
		}
		Switch();
	}
	
	void OnDestroy(){
		if(ieSwitch!=null){
			StopCoroutine(ieSwitch);
		}
	}
	
	void Switch(string message=null){
		if(string.IsNullOrEmpty(message)){
			Switch(items);
			return;
		}
		List <ObjectList_Item> filteredItems = new List<ObjectList_Item>();
		if(itemsMessages!=null && itemsMessages.Count>0){
			foreach(ObjectList_Item item in itemsMessages){
				if(item!=null && item.message == message){
					filteredItems.Add(item);
				}
			}
		}
		if(filteredItems.Count>0){
			int index = Random.Range(0, filteredItems.Count);
			// A message with no matching item leaves the current item and its timer untouched.
			Switch(filteredItems[index].obj, filteredItems[index].GetDuration());
		}
	}
	
	/// <summary>
	/// Кушает список, на всякий.
	/// </summary>
	/// <param name="list">List.</param>
	void Switch(List<ObjectList_Item> list){
		if(list == null || list.Count == 0) return;
		int index = Random.Range(0, list.Count);
		Switch(list[index].obj, list[index].GetDuration());
	}
	
	void Switch(GameObject item, float delay){
		// Stopping the old coroutine keeps only one switch timer pending.
		if(ieSwitch != null) StopCoroutine(ieSwitch);
		for(int i=0; i<transform.childCount; i++){
			GameObject itemChild = transform.GetChild(i).gameObject;
			// Only direct children are toggled, so an item object that is not a direct child is
			// never shown.
			itemChild.SetActive(item.GetInstanceID()==itemChild.GetInstanceID());
		}
		ieSwitch = IESwitch(delay);
		StartCoroutine(ieSwitch);
	}
	
	System.Collections.IEnumerator IESwitch(float delay){
		yield return new WaitForSeconds(delay);
		ieSwitch = null;
		Switch();
	}
	
	public void CatchMessage(string message) {
		if(!string.IsNullOrEmpty(message)){
			Switch(message);
		}
	}
}
