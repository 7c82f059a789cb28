/*
 * Rebuilds a saved assembly at start. It loads a RecordAssemble from the XML named by fileName,
 * asks it for the item stored under each place's mode name, and instantiates the prefab at
 * resourcePath plus that name into the place.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectAssembled : MonoBehaviour {

	public string fileName;
	public string resourcePath;
	public List<GameAssemble_AssembleItem> places;

	void Start()
	{
		RecordAssemble record = (RecordAssemble) XMLStoreClass.LoadFromXml (typeof(RecordAssemble), fileName);
		if (record != null) {
			foreach (GameAssemble_AssembleItem p in places) {
				string itemName = record.GetItem (p.mode.ToString());
				Insert (itemName, p.gameObject);
			}
		}
	}

	private void Insert(string itemName, GameObject place)
	{
		if (!string.IsNullOrEmpty (itemName)) {
			GameObject res = Resources.Load(resourcePath + itemName) as GameObject;
			// An item with no resource leaves its place untouched.
			if (res != null) Insert(Instantiate(res), place);
		}
	}

	/// <summary>
	/// Destroy on old children takes effect at frame end. The item is parented at the local origin
	/// with unit scale, and its first Collider is disabled.
	/// </summary>
	private void Insert(GameObject item, GameObject place)
	{
		if (item != null && place != null) {
			if (place.transform.childCount > 0) {
				for(int i = 0; i < place.transform.childCount; i++) {
					Destroy(place.transform.GetChild(i).gameObject);
				}
			}
			item.transform.SetParent(place.transform);
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;
			Collider c = item.GetComponent<Collider>();
			if (c != null) {
				c.enabled = false;
			}
		}
	}
}
