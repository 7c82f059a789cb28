/*
 * Serializable data record with two string fields, id and visual.
 */
using System;
using UnityEngine;

[Serializable]
public class RecordPage
{
	public string id;

	public string visual;
}
