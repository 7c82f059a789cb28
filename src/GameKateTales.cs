/*
 * Question-and-answer round game that runs a list of items in strict order. For each item, kit
 * plays the question clip and kate then plays the answer clip, each step timed by the previous
 * clip's length. After that the answer buttons are shown. A tap on the correct button moves it to
 * the centre, plays the ok clip and hides it, then the next item starts; tapping after the last
 * item ends the game with GameWin. curr_item_index stays -1 while clips are playing, which blocks
 * taps and replays. ieTask holds the coroutine that is running, so OnDestroy can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameKateTales_Item {
	public AudioClipLocalized clipAsk;
	public AudioClipLocalized clipAnswer;
	public TouchObject button;
	public AudioClipLocalized clipOk;
	public AudioClipLocalized clipWrong;
}

public class GameKateTales : Game
{

	public List<GameKateTales_Item> items;

	public Animator kit;
	public Animator kate;
	public Animator buttonsContainer;
	public Animator bgMovie;
	
	/// <summary>
	/// -1 means no item is accepting taps or replays.
	/// </summary>
	int curr_item_index = -1;
	protected override void Init()
	{
		foreach (GameKateTales_Item item in items)
			item.button.onTapActionExternId = OnItemTap;
	}

	/// <summary>
	/// Only the most recently started coroutine is kept here.
	/// </summary>
	IEnumerator ieTask;
	protected override void StartGame()
	{
		base.StartGame();
		// The first question, for item 0, starts one second after the game starts.
		ieTask = IETaskAsk(1f, 0);
		StartCoroutine(ieTask);
	}

	IEnumerator IETaskAsk(float delay, int n)
	{
		yield return new WaitForSeconds(delay);
		ieTask = null;
		
		TaskAsk(n);
	}

	void TaskAsk(int n)
	{
		Debug.Log("ask n=" + n);
		
		// Locks input again while this item's question and answer play.
		curr_item_index = -1;

		AudioClip clip = items[n].clipAsk.audioClip;
		Game.PlayAudio(gameObject, clip);
		
		kit.SetTrigger("talk");
		
		bgMovie.gameObject.SetActive(false);
		
		// The answer starts when the question clip ends.
		ieTask = IETaskAnswer(clip.length, n);
		StartCoroutine(ieTask);
	}

	IEnumerator IETaskAnswer(float delay, int n)
	{
		yield return new WaitForSeconds(delay);
		ieTask = null;
		
		AudioClip clip = items[n].clipAnswer.audioClip;
		Game.PlayAudio(gameObject, clip);
		
		kate.SetTrigger("talk");
		
		ieTask = IEShowButtons(clip.length, n);
		StartCoroutine(ieTask);
	}

	IEnumerator IEShowButtons(float delay, int n)
	{
		yield return new WaitForSeconds(delay);
		
		// Taps and replays are accepted only after the answer clip has finished.
		curr_item_index = n;
		
		buttonsContainer.SetTrigger("show");
	}

	public void OnKit()
	{
		if(curr_item_index >= 0)
		{
			Game.PlayAudio(gameObject, items[curr_item_index].clipAsk.audioClip);
			kit.SetTrigger("talk");
		}
	}

	public void OnKate()
	{
		if(curr_item_index >= 0)
		{
			Game.PlayAudio(gameObject, items[curr_item_index].clipAnswer.audioClip);
			kate.SetTrigger("talk");
		}
	}

	void OnItemTap(int id)
	{
		int n = curr_item_index;
		if(n < 0)
			return;
		// The id from the tap callback is compared with the instance ID of the current item's
		// button, so any other button counts as wrong.
		if(items[n].button.gameObject.GetInstanceID() == id)
		{
			kate.SetTrigger("ok");
			OnItemOk(n);
		}
		else
		{
			kate.SetTrigger("wrong");
			Game.PlayAudio(gameObject, items[n].clipWrong.audioClip);
			// Each wrong tap raises the fail count, which is passed to OutFail.
			failsCount++;
			OutFail(failsCount);
		}
	}

	/// <summary>
	/// An Animator on the button, if there is one, plays "show"; otherwise the button is scaled to
	/// 1 over the same 1 s that the move to the origin takes. When the move finishes, iTween calls
	/// PlayMovie by name with n.
	/// </summary>
	void OnItemOk(int n)
	{
		float time = 1f;
		Animator anim = items[n].button.GetComponent<Animator>();
		if(anim != null)
			anim.SetTrigger("show");
		else
			iTween.ScaleTo(items[n].button.gameObject, Vector3.one, time);
		iTween.MoveTo(items[n].button.gameObject, iTween.Hash(
			"position", Vector3.zero,
			"time", time,
			"oncompletetarget", gameObject, "oncomplete", "PlayMovie", "oncompleteparams", n
	    ));

		bgMovie.gameObject.SetActive(true);
		bgMovie.SetTrigger("show");
	}

	// iTween's "PlayMovie" callback from OnItemOk: the ok clip, then the round ends.
	void PlayMovie(int n)
	{
		AudioClip clip = items[n].clipOk.audioClip;
		Game.PlayAudio(gameObject, clip);
		ieTask = IEMovieComplete(clip.length, n);
		StartCoroutine(ieTask);
	}

	IEnumerator IEMovieComplete(float delay, int n)
	{
		yield return new WaitForSeconds(delay);
		ieTask = null;
		
		float time = 0.5f;
		Animator anim = items[n].button.GetComponent<Animator>();
		if(anim != null)
			anim.SetTrigger("hide");
		else
			iTween.ScaleTo(items[n].button.gameObject, Vector3.zero, time);
		bgMovie.SetTrigger("hide");
		
		buttonsContainer.SetTrigger("hide");
		
		// n moves on to the next item here; with 3 items, finishing n = 2 makes n = 3 and the game
		// is won.
		if(++n >= items.Count)
			GameWin();
		else
		{
			// Waits 1.5 s (hide time plus 1) so the hide animations can play before the next
			// question.
			ieTask = IETaskAsk(time + 1f, n);
			StartCoroutine(ieTask);
		}
	}

	void OnDestroy()
	{
		if(ieTask != null)
			StopCoroutine(ieTask);
	}
}
