/*
 * Serializable record with a localized title, two level index bounds, a prior star count and a
 * time.
 */
using System;
using UnityEngine;

[Serializable]
public class RecordQuest
{
	public string id;

	public string pic;

	public StringLocalized txt_title;

	public int level_idx_from;

	public int level_idx_to;

	public int required_prev_stars;

	public float required_time;
}
