/*
 * Hides the version text at start; each OnTap toggles it and writes the localized label with
 * Application.version.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VersionMonitor : MonoBehaviour
{
	public Text text;

	private void Start()
	{
		if (text != null)
		{
			text.gameObject.SetActive(false);
		}
	}

	public void OnTap()
	{
		if (text != null)
		{
			text.gameObject.SetActive(!text.gameObject.activeSelf);
			text.text = RecordLocalization.Version + " : " + Application.version;
		}
	}
}
