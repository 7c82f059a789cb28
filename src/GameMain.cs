/*
 * Main menu scene. While the movie download is incomplete, the scene shows a progress bar that is
 * updated every frame and listens for MovieManager's load-complete event, which hides the bar and
 * removes the listener. It also fills the language and version labels from localized strings.
 * Tapping the version label opens the purchase scene when the account is not full, and Android
 * back opens the exit menu when no menu is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameMain : Game {

	public ProgressBar progressMovie;
	public Text textVersion;
	public Text textLanguage;
	public Menu menuLanguage;

	protected override void Init()
	{
		// A loaded rate of 1 or more means the movie is fully available.
		bool has_movie = MovieManager.GetLoadedRate() >= 1f;

		if(progressMovie != null)
			progressMovie.gameObject.SetActive(!has_movie);

		if(!has_movie)
			SubscribeMovieManager();

		interfaceGame.SetGameMode(false);

		Debug.Log("- - - - hasMovie=" + has_movie);

		// Any language other than Russian shows the English label.
		string txt_lang = ACCOUNT.language == Language.Russian ? "txt_language_russian" : "txt_language_english";
		textLanguage.text = RecordLocalization.getStringLoc("txt_language").getString() + ": " +
			RecordLocalization.getStringLoc(txt_lang).getString();

		string txt_version = ACCOUNT.IsFull() ? "txt_full_version" : "txt_free_version";
		textVersion.text = RecordLocalization.getStringLoc(txt_version).getString();

		// A language menu left open is closed when the scene initialises.
		if(menuLanguage.IsActive())
			menuLanguage.SwitchOff();
	}

	public override void Go()
	{
		StartGame();
	}	

	/// <summary>
	/// Removes the listener so MovieManager does not call MovieReady after this object is
	/// destroyed.
	/// </summary>
	void OnDestroy()
	{
		UnsubscribeMovieManager();
	}

	#region MOVIE MANAGER
	
	/// <summary>
	/// Set only when the subscription actually happened, and it drives the per-frame progress
	/// updates.
	/// </summary>
	bool isMovieLoading = false;
	void SubscribeMovieManager()
	{
		if(MovieManager.Instance != null && MovieManager.Instance.onLoadComplete != null)
		{
			MovieManager.Instance.onLoadComplete.AddListener(MovieReady);
			isMovieLoading = true;
		}
	}

	void UnsubscribeMovieManager()
	{
		if(MovieManager.Instance != null && MovieManager.Instance.onLoadComplete != null)
		{
			MovieManager.Instance.onLoadComplete.RemoveListener(MovieReady);
			isMovieLoading = false;
		}
	}

	/// <summary>
	/// Unsubscribes first so the listener does not fire again, then hides the bar.
	/// </summary>
	void MovieReady()
	{
		UnsubscribeMovieManager();
		
		if(progressMovie != null)
			progressMovie.gameObject.SetActive(false);
	}

	#endregion


	public void OnLanguage()
	{
		Debug.Log("on language");

		menuLanguage.SwitchOn();
	}

	public void OnVersion()
	{
		Debug.Log("on version");

		if(!ACCOUNT.IsFull())
		{
			Close(() => { ROOT.OpenScenePurchase(); });
		}
	}

	protected override void onAndroidEscape()
	{
		// The exit menu opens only when the active-menu list is null or empty.
		if(Menu.GetActiveMenues() == null || Menu.GetActiveMenues().Count < 1)
		{
			Debug.Log("open menu exit");
			
			Menu.OpenMenu("MENU-EXIT");
		}
	}

	protected override void Update_This_Always()
	{
		if(isMovieLoading && MovieManager.Instance != null)
		{
			float rate = MovieManager.GetLoadedRate();

			if(progressMovie != null)
				progressMovie.Set(rate);
		}
	}
}
