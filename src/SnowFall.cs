using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the area with up to count falling, spinning snowflakes cloned from its children.
/// </summary>
public class SnowFall : MonoBehaviour
{
	public int count = 500;

	public float timeMin = 20f;

	public float timeMax = 40f;

	public float timeRotateMin = 15f;

	public float timeRotateMax = 25f;

	private void Start()
	{
		List<GameObject> list = new List<GameObject>();
		List<GameObject> list2 = new List<GameObject>();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			GameObject gameObject = base.transform.GetChild(i).gameObject;
			list2.Add(gameObject);
			list.Add(gameObject);
		}
		float targetHeight = Camera2D.targetHeight;
		// Visible width derived from the target height and screen aspect, e.g. 768 * 1024 / 768 =
		// 1024.
		float num = targetHeight * (float)Screen.width / (float)Screen.height;
		Debug.Log("w=" + Screen.width + " h=" + Screen.height);
		// The existing children count towards count and are not repositioned.
		for (int j = list2.Count; j < count; j++)
		{
			GameObject gameObject2 = Object.Instantiate(list2[Random.Range(0, list2.Count)]);
			gameObject2.transform.SetParent(base.transform);
			float x = Random.Range((0f - num) / 2f, num / 2f);
			// New flakes start 30 units above the top edge.
			gameObject2.transform.localPosition = new Vector3(x, targetHeight / 2f + 30f, 0f);
			gameObject2.transform.localScale *= Random.Range(0.2f, 1f);
			list.Add(gameObject2);
		}
		foreach (GameObject item in list)
		{
			ObjectMoveTo objectMoveTo = item.AddComponent<ObjectMoveTo>();
			objectMoveTo.moveTime = Random.Range(timeMin, timeMax);
			// Fall distance is the target height plus 60, so flakes pass fully off-screen before
			// looping.
			objectMoveTo.moveVector = new Vector3(0f, 0f - targetHeight - 60f, 0f);
			objectMoveTo.startOnAwake = true;
			objectMoveTo.startPhase = -1f;
			objectMoveTo.loop = true;
			ObjectRotate objectRotate = item.AddComponent<ObjectRotate>();
			objectRotate.rotationTime = Random.Range(timeRotateMin, timeRotateMax);
			objectRotate.startOnAwake = true;
		}
	}
}
