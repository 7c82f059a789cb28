/*
 * Shows one full-screen ad from a RecordAdsData entry. Show creates the prefab once and passes the
 * data to Play. Play uses the given picture, or downloads pic_url first, and then prepares the
 * video at video_url. While the video plays, the picture and close button stay hidden; once Update
 * sees the player has stopped, it shows them instead. GoTo reports true and Close reports false to
 * the caller's callback, and both destroy the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class BannerMyShowController : MonoBehaviour
{
	/// <summary>
	/// The one live copy of the prefab. After Hide destroys it, Unity's null comparison makes it
	/// read as null, so the next Show loads a new one.
	/// </summary>
	private static BannerMyShowController Instance;

	public RawImage image;

	public VideoPlayer player;

	public GameObject buttonClose;

	private RecordAdsData ads;

	private Texture adsTexture;

	private Action<bool> onComplete;

	public static void Show(RecordAdsData ads, Texture adsTexture, Action<bool> onComplete)
	{
		ROOT.Root.CheckEventSystems();
		if (Instance == null)
		{
			// Loads the BannerMyShow prefab from Resources and takes its controller component.
			Instance = (Instantiate(Resources.Load("BannerMyShow")) as GameObject).GetComponent<BannerMyShowController>();
		}
		// If no controller could be created, the callback is told false at once.
		if (Instance != null)
		{
			Instance.Play(ads, adsTexture, onComplete);
		}
		else if (onComplete != null)
		{
			onComplete(obj: false);
		}
	}

	private void Play(RecordAdsData ads, Texture adsTexture, Action<bool> onComplete)
	{
		// A second Show on the same instance replaces the data, picture and callback of the first.
		this.ads = ads;
		this.adsTexture = adsTexture;
		this.onComplete = onComplete;
		if (adsTexture == null)
		{
			StartCoroutine(IEPlayPrepare(ads));
		}
		else
		{
			ShowAds(ads.video_url, adsTexture);
		}
	}

	private IEnumerator IEPlayPrepare(RecordAdsData ads)
	{
		WWW www = new WWW(ads.pic_url);
		yield return www;
		// Any download error leaves adsTexture null, so the banner closes and reports false.
		adsTexture = www.error == null ? www.texture : null;
		www.Dispose();
		if (adsTexture != null)
		{
			ShowAds(ads.video_url, adsTexture);
		}
		else
		{
			Close();
		}
	}

	private void ShowAds(string video_url, Texture image_tex)
	{
		if (this.image != null)
		{
			this.image.texture = image_tex;
		}
		if (player != null)
		{
			// The video surface and the picture stay hidden until preparation ends. The close
			// button stays hidden until playback stops or the video fails.
			player.gameObject.SetActive(true);
			player.GetComponent<RawImage>().enabled = false;
			// These handlers are added on each ShowAds. OnPlayerReady removes its own after the
			// first preparation.
			player.prepareCompleted += OnPlayerReady;
			player.errorReceived += OnPlayerError;
			player.url = video_url;
			player.Prepare();
			if (this.image != null)
			{
				this.image.gameObject.SetActive(false);
			}
			if (buttonClose != null)
			{
				buttonClose.SetActive(false);
			}
		}
		else
		{
			// Without a VideoPlayer the movie plays through Handheld, and the picture and close
			// button are left as they are.
			Handheld.PlayFullScreenMovie(video_url, Color.white, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
		}
	}

	private void OnPlayerReady(VideoPlayer player)
	{
		Debug.Log("OnPlayerReady player=" + player);
		player.GetComponent<RawImage>().enabled = true;
		player.Play();
		player.prepareCompleted -= OnPlayerReady;
		// Arms the stop watch in Update. One second ahead is enough because Update keeps pushing
		// the deadline forward while the video plays.
		checkPlayerStopTime = Time.realtimeSinceStartup + 1f;
	}

	private void OnPlayerError(VideoPlayer player, string message)
	{
		// A video that cannot be prepared or played ends as a stopped one: Update shows the picture
		// and the close button.
		checkPlayerStopTime = Time.realtimeSinceStartup + 1f;
	}

	public void GoTo()
	{
		if (ads != null)
		{
			// The link of the platform the game runs on.
			Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? ads.goto_url_ios : ads.goto_url_android);
		}
		if (onComplete != null)
		{
			onComplete(obj: true);
		}
		Hide();
	}

	public void Close()
	{
		if (onComplete != null)
		{
			onComplete(obj: false);
		}
		Hide();
	}

	private void Hide()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Deadline for watching the player: -1 means not watching, and any value ahead of the current
	/// real time arms the check in Update.
	/// </summary>
	private float checkPlayerStopTime = -1f;

	private void Update()
	{
		// While armed, each frame either ends the video or moves the deadline one second past now,
		// so the check stays on until the player stops. Real time keeps it running even when the
		// time scale is zero.
		if (checkPlayerStopTime > Time.realtimeSinceStartup)
		{
			if (player != null && !player.isPlaying)
			{
				player.Stop();
				player.gameObject.SetActive(value: false);
				if (image != null)
				{
					image.gameObject.SetActive(value: true);
				}
				if (buttonClose != null)
				{
					buttonClose.SetActive(value: true);
				}
				// Disarms the watch so the swap to the picture happens once.
				checkPlayerStopTime = -1f;
			}
			else
			{
				checkPlayerStopTime = Time.realtimeSinceStartup + 1f;
			}
		}
	}
}
