using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Random values without repeats: every value comes once, in random order, before any comes again
/// (a shuffle bag). Draws use UnityEngine.Random.
/// </summary>
public class Randomizer {
	private int min;
	private int max;
	private List<int> excluded = new List<int>();
	private List<int> bag = new List<int>();

	/// <summary>
	/// Values 0 to count-1, e.g. the indexes of a list of count items.
	/// </summary>
	public Randomizer(int count) : this(0, count-1) {
	}

	/// <summary>
	/// Values min to max, both included.
	/// </summary>
	public Randomizer(int min, int max) {
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// When every value has come, the bag is filled again. With nothing left to give (an empty
	/// range or every value excluded) it gives min-1.
	/// </summary>
	public int GetRandom() {
		if(bag.Count == 0) {
			for(int i=min; i<=max; i++) {
				if(!excluded.Contains(i)) bag.Add(i);
			}
			if(bag.Count == 0) return min-1;
		}
		int index = Random.Range(0, bag.Count);
		int value = bag[index];
		bag.RemoveAt(index);
		return value;
	}

	/// <summary>
	/// The value never comes again.
	/// </summary>
	public void Exclude(int value) {
		if(!excluded.Contains(value)) excluded.Add(value);
		bag.Remove(value);
	}
}
