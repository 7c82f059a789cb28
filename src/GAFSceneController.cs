/*
 * Loads scenes by name, and any left mouse release outside "Main" returns to the "Main" scene.
 */
using UnityEngine;

public class GAFSceneController : MonoBehaviour
{
	public void RunDemoScene(string _SceneName)
	{
		Application.LoadLevel(_SceneName);
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(0) && Application.loadedLevelName != "Main")
		{
			Application.LoadLevel("Main");
		}
	}
}
