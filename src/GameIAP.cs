/*
 * Purchase screen for the full version, with an option to unlock one more level by watching an ad.
 * The price label shows "..." until the IAP service reports ready; SetPrice is retried every
 * update until it succeeds once. Buy and restore both pass through a parent gate before calling
 * IAP. A non-null product id on completion closes the screen and opens the next game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameIAP : Game {

	public GameObject buttonBuy;
	public GameObject buttonRestore;
	public GameObject buttonAds;

	public Text textCost;

	bool priceDone = false;

	protected override void Init()
	{
		textCost.text = "...";

		SetPrice();

		// levelsMax is the last entry of FREE_LEVELS_COUNTS, so the ads button stays visible only
		// while fewer levels than that are unlocked.
		int levelsMax = ACCOUNT.FREE_LEVELS_COUNTS[ACCOUNT.FREE_LEVELS_COUNTS.Length - 1];
		buttonAds.SetActive(ACCOUNT.GetLevelsUnlocked() < levelsMax);

		buttonRestore.SetActive(false);
	}

	void SetPrice()
	{
		// priceDone makes the price text get written once; until IAP is ready, Update_This keeps
		// calling this method.
		if(!priceDone && IAP.IsReady())
		{
			priceDone = true;
			string textFor = RecordLocalization.getStringLoc("for").getString();
            textCost.text = textFor + " " + IAP.GetProductPrice("studio.rendanor.snowman.full");
		}
	}

	public void OnClose()
	{
		Close(() => { ROOT.OpenMain(); });
	}


	public void OnRestore()
	{
		OnAction(() => { OnRestoreSubmitted(); }, MenuParentGate.Mode.Purchase, true);
	}

	void OnRestoreSubmitted()
	{
		IAP.RestorePurchase("studio.rendanor.snowman.full", (product_id) => { OnBuyComplete(product_id); });
	}

	/// <summary>
	/// With parentGate set, the action does not run here but is handed to the MENU-PARENT gate, and
	/// a tap made while any other menu is open is ignored. Without the gate, the action runs at
	/// once.
	/// </summary>
	void OnAction(System.Action action, MenuParentGate.Mode mode, bool parentGate)
	{
		if(parentGate)
		{
			if(!Menu.HasOpenMenu())
			{
				StopAudio();
				SoundManager.MANAGER.setVolume(1f);
				Menu.GetMenu("MENU-PARENT", transform).GetComponent<MenuParentGate>().Show(action, null, mode);
			}
		}
		else if(action != null)
			action();
	}

	public void OnBuy()
	{
		OnAction(() => { OnBuySubmitted(); }, MenuParentGate.Mode.Purchase, true);
	}

	void OnBuySubmitted()
	{
		Darkness.riseDarkness(() => { OnBuyStart(); });
	}

	void OnBuyStart()
	{
		IAP.Purchase("studio.rendanor.snowman.full", (product_id) => { OnBuyComplete(product_id); });
	}

	/// <summary>
	/// A null id counts as a failed or cancelled purchase, and only the darkness is lowered so the
	/// screen can be used again.
	/// </summary>
	void OnBuyComplete(string product_id)
	{
		Debug.Log("OnBuyComplete: id=" + product_id);
		if(product_id != null)
		{
			Close(() => { ROOT.OpenNextGame(); });
		}
		else
			Darkness.downDarkness();
	}


	public void OnAds()
	{
		// The parent gate is skipped when the account is already in ads mode.
		OnAction(() => { OnAdsSubmitted(); }, MenuParentGate.Mode.Ads, !ACCOUNT.IsAdsMode());
	}

	void OnAdsSubmitted()
	{
		Debug.Log(". . . . .  has ads: " + ((BANNER.providerMyAds != null) ? BANNER.providerMyAds.hasRewardedVideo().ToString() : "null"));
		// The extra level is unlocked and saved before the video is shown, so it is kept even if
		// no video plays.
		ACCOUNT.UpdateLevelsUnlocked(ACCOUNT.GetLevelsUnlocked() + 1);
		ACCOUNT.Save();
		if(BANNER.providerMyAds != null && BANNER.providerMyAds.hasRewardedVideo())
		{
			// Volume is muted for the video and set back to 1 in OnAdsComplete.
			SoundManager.MANAGER.setVolume(0f);
			BANNER.providerMyAds.showRewardedVideo( (id) => OnAdsCompleteInt(id) );
		}
		else
			OnAdsComplete();
	}

	void OnAdsComplete()
	{
		SoundManager.MANAGER.setVolume(1f);
		BANNER.ShowBanner();
		Close(() => { ROOT.OpenNextGame(); });
	}

	/// <summary>
	/// Matches the int-argument callback of showRewardedVideo; the id is not used.
	/// </summary>
	void OnAdsCompleteInt(int id = 0)
	{
		OnAdsComplete();
	}

	protected override void Update_This()
	{
		if(!priceDone)
			SetPrice();
	}
}
