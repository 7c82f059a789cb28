/*
 * Fills the object with count snowflakes on Start: existing children act as templates and also
 * fall, and clones of random templates are added until count is reached. Every flake gets an
 * ObjectMoveTo that loops it downward and an ObjectRotate, each with a random duration from its
 * min and max fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnowFall : MonoBehaviour
{
	public int count = 500;

	public float timeMin = 20f;

	public float timeMax = 40f;

	public float timeRotateMin = 15f;

	public float timeRotateMax = 25f;

	private void Start()
	{
		List<GameObject> flakes = new List<GameObject>();
		List<GameObject> templates = new List<GameObject>();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			GameObject child = base.transform.GetChild(i).gameObject;
			templates.Add(child);
			flakes.Add(child);
		}
		float targetHeight = Camera2D.targetHeight;
		// Visible width is the target height times the screen aspect; for example, 768 high on a
		// 1920 by 1080 screen gives about 1365.
		float visibleWidth = targetHeight * Screen.width / Screen.height;
		Debug.Log("w=" + Screen.width + " h=" + Screen.height);
		// Starting at the template count means the templates count toward the total, so with as
		// many children as count nothing is cloned.
		for (int j = templates.Count; j < count; j++)
		{
			GameObject flake = Object.Instantiate(templates[Random.Range(0, templates.Count)]);
			flake.transform.SetParent(base.transform);
			float x = Random.Range(-visibleWidth / 2f, visibleWidth / 2f);
			// Clones start 30 units above the top edge at a random x across the visible width,
			// scaled to between 0.2 and 1 of the template.
			flake.transform.localPosition = new Vector3(x, targetHeight / 2f + 30f, 0f);
			flake.transform.localScale *= Random.Range(0.2f, 1f);
			flakes.Add(flake);
		}
		foreach (GameObject flake in flakes)
		{
			ObjectMoveTo objectMoveTo = flake.AddComponent<ObjectMoveTo>();
			objectMoveTo.moveTime = Random.Range(timeMin, timeMax);
			// Fall distance is the target height plus 60, so flakes pass fully off-screen before
			// looping.
			objectMoveTo.moveVector = new Vector3(0f, -targetHeight - 60f, 0f);
			objectMoveTo.startOnAwake = true;
			objectMoveTo.startPhase = -1f;
			objectMoveTo.loop = true;
			ObjectRotate objectRotate = flake.AddComponent<ObjectRotate>();
			objectRotate.rotationTime = Random.Range(timeRotateMin, timeRotateMax);
			objectRotate.startOnAwake = true;
		}
	}
}
