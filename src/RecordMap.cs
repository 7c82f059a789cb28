/*
 * Serializable data record with string fields and an array of RecordArena entries.
 */
using System;
using UnityEngine;

[Serializable]
public class RecordMap
{
	public string id;

	public string name;

	public string visual;

	public RecordArena[] arenas;
}
