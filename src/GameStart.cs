/*
 * Start screen that goes to the main menu through OnTap.
 */
using UnityEngine;

public class GameStart : Game {

	protected override void StartGame()
	{
		base.StartGame();
	}

	public void OnTap()
	{
		OnMain();
	}
}
