using System.Collections.Generic;

/// <summary>
/// The pending presses of TouchObjectController, at most one entry per id.
/// </summary>
public class IdDataList {
	private List<IdData> list = new List<IdData>();

	/// <summary>
	/// An id already in the list keeps its entry, so the time of the first press stays.
	/// </summary>
	public void Add(int id, float time) {
		if(IndexOf(id) < 0) list.Add(new IdData{ id=id, time=time });
	}

	public void Add(IdData[] items) {
		foreach(IdData item in items) Add(item.id, item.time);
	}

	public void Remove(int id) {
		list.RemoveAll(item => item.id == id);
	}

	/// <summary>
	/// A null list removes nothing.
	/// </summary>
	public void Remove(IdData[] items) {
		if(items == null) return;
		foreach(IdData item in items) Remove(item.id);
	}

	public void Clear() {
		list.Clear();
	}

	public IdData[] GetList() {
		return list.ToArray();
	}

	/// <summary>
	/// The entries of items whose id is not in this list. E.g. the pending presses that are gone
	/// from this frame's list are the released ones.
	/// </summary>
	public IdData[] Compare(IdData[] items) {
		List<IdData> result = new List<IdData>();
		foreach(IdData item in items) {
			if(IndexOf(item.id) < 0) result.Add(item);
		}
		return result.ToArray();
	}

	private int IndexOf(int id) {
		return list.FindIndex(item => item.id == id);
	}
}
