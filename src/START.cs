/*
 * Waits until the screen orientation matches the target aspect, then deletes the "star" object
 * and, half a second later, starts loading the "main" scene asynchronously. Start and each later
 * Update re-check orientation until it matches; after that, Update polls the load's progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class START : ObjBase
{
	private float startTime = -1f;

	private bool toLoad;

	private AsyncOperation async;

	private void Start()
	{
		CheckOrientation();
	}

	private bool isLandscape()
	{
		if (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			return true;
		}
		return false;
	}

	private bool isPortrait()
	{
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Non-Android platforms always pass; on Android the orientation must agree with whether
	/// Camera2D's target width exceeds its height, so a square target never passes there.
	/// </summary>
	private bool correctRotation()
	{
		bool result = false;
		if (Application.platform != RuntimePlatform.Android)
		{
			result = true;
		}
		if (Camera2D.targetWidth > Camera2D.targetHeight && isLandscape())
		{
			result = true;
		}
		if (Camera2D.targetWidth < Camera2D.targetHeight && isPortrait())
		{
			result = true;
		}
		return result;
	}

	private void CheckOrientation()
	{
		if (correctRotation())
		{
			ObjBase.Delete(findWithNameDeep("star"));
			startTime = Time.time;
			toLoad = true;
		}
	}

	private void setProgress(float progress)
	{
		Mathf.RoundToInt(progress * 100f);
	}

	private void Update()
	{
		if (toLoad)
		{
			// The half-second delay counts from when orientation first matched, and the async ==
			// null check keeps the scene load from starting twice.
			if (Time.time - startTime > 0.5f && async == null)
			{
				string sceneName = "main";
				async = SceneManager.LoadSceneAsync(sceneName);
			}
		}
		else
		{
			CheckOrientation();
		}
		if (async != null)
		{
			if (async.isDone)
			{
				setProgress(1f);
			}
			else
			{
				setProgress(async.progress);
			}
		}
	}
}
