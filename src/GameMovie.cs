/*
 * Cartoon player screen. Each frame it polls MovieManager until the movie source is ready, then
 * points the VideoPlayer at the movie URL and prepares it. The button states are recomputed from
 * two flags: readiness and the player's prepared state. Play mutes the music; Back restores it
 * only if it was on when the screen opened. isPreparing prevents overlapping Prepare calls, and
 * the prepareCompleted handler removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameMovie : Game {

	public VideoPlayer player;

	public GameObject buttonPlay;
	public GameObject buttonReplay;
	public GameObject buttonPause;
	public GameObject objLoading;
	
	public Text textPath;
	public Indicator indicatorWWW;
	public ProgressBar progressLoad;

	#region INIT

	/// <summary>
	/// Mute state captured in Go, so that OnBack unmutes only music that playback muted.
	/// </summary>
	bool isMusicMuted = false;
	
	bool isReady = false;
	bool isPreparing = false;

	protected override void Init()
	{
		ROOT.EnableRefreshMemory = false;
		CheckReady(true);
	}

	/// <summary>
	/// Sets alpha recursively on every Image in the hierarchy; 0.3 is used to show a control as
	/// inactive.
	/// </summary>
	void SetAlpha(GameObject obj, float a)
	{
		Image img = obj.GetComponent<Image>();
		if(img != null)
		{
			Color clr = img.color;
			clr.a = a;
			img.color = clr;
		}
		if(obj.transform.childCount > 0)
		{
			for(int i = 0; i < obj.transform.childCount; i++)
				SetAlpha(obj.transform.GetChild(i).gameObject, a);
		}
	}

	/// <summary>
	/// Acts only when readiness changes, or when anyway forces it during Init; a switch to ready
	/// triggers Prepare.
	/// </summary>
	void CheckReady(bool anyway = false)
	{
		bool ready = MovieManager.IsReady();
		if(isReady != ready || anyway)
		{
			isReady = ready;

			CheckButtons();

			if(isReady)
				Prepare();
		}
	}

	void CheckButtons()
	{
		// The loading object stays visible until the source is ready and the player is prepared.
		objLoading.SetActive(!isReady || !player.isPrepared);
		buttonPlay.SetActive(isReady && player.isPrepared);
		SetAlpha(buttonReplay, (isReady && player.isPrepared) ? 1f : 0.3f);

		CheckPauseButton();

		if(indicatorWWW != null)
			indicatorWWW.SetOn(!isReady);
	}

	void CheckPauseButton()
	{
		SetAlpha(buttonPause, (isReady && player.isPlaying) ? 1f : 0.3f);
	}

	void Prepare()
	{
		// isPreparing is cleared in OnPrepareCompleted, so a second call before then does nothing.
		if(!isPreparing)
		{
			Debug.Log("prepare");

			isPreparing = true;

			string url = MovieManager.GetCartoonsPath();
			player.url = url;

			player.source = VideoSource.Url;

			if(player.isPlaying)
				player.Stop();
			player.Prepare();
			player.prepareCompleted += OnPrepareCompleted;

			if(textPath != null)
				textPath.text = url;
		}
	}

	#endregion

	#region GAME

	public override void Go()
	{
		isMusicMuted = SoundManager.MANAGER.isMuted;
		StartGame();
	}

	void OnPrepareCompleted(VideoPlayer player)		
	{
		Debug.Log("--- OnPrepareCompleted");

		isPreparing = false;

		// Unsubscribing here means the next Prepare leaves exactly one handler attached.
		player.prepareCompleted -= OnPrepareCompleted;

		CheckButtons();
	}


	public void OnPlay()
	{
		if(isReady && player.isPrepared)
		{
			Debug.Log("--- Play");

			player.Play();
			buttonPlay.SetActive(false);

			SoundManager.MANAGER.Mute();

			CheckPauseButton();
		}
	}

	public void OnBack()
	{
		// Unmutes only when music was on at Go and is muted now.
		if(!isMusicMuted && SoundManager.MANAGER.isMuted)
			SoundManager.MANAGER.Unmute();

		player.Pause();
		OnMain();
	}

	public void OnPause()
	{
		if(isReady && player.isPlaying)
		{
			player.Pause();
			buttonPlay.SetActive(true);

			CheckPauseButton();
		}
	}
	
	public void OnReplay()
	{
		// player.time > 0 limits replay to a video that has actually advanced.
		if(isReady && player.isPrepared && player.time > 0)
		{
			player.Stop();
			Prepare();

			CheckPauseButton();
		}
	}

	protected override void Update_This_Always()
	{
		if(progressLoad != null && !isReady)
			progressLoad.Set(MovieManager.GetLoadedRate());

		// Polling stops once the source is ready.
		if(!isReady)
			CheckReady();
	}

	#endregion

	protected override void onAndroidEscape () {
		Debug.Log(name + " onAndroidEscape");
		
		OnBack();
	}
}
