/*
 * Reloads the current scene, restarting the game.
 */
using UnityEngine;

public class Restart : MonoBehaviour {

	public void RestartGame()
	{
		Application.LoadLevel(Application.loadedLevel);
	}
}
