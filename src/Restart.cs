using UnityEngine;

public class Restart : MonoBehaviour {

	public Restart() {
	
	}

	public void RestartGame()
	{
		Application.LoadLevel(Application.loadedLevel);
	}
}
