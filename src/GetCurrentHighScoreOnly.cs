/*
 * Fetches the best score from a web endpoint once at startup and writes it as "HI:" plus the
 * number into the Text on the same object; a failed request is only logged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GetCurrentHighScoreOnly : MonoBehaviour {

	IEnumerator Start()
	{


		string highscore_url = "http://scores.example/game/data/getbest12.php";
		WWW hs_get = new WWW(highscore_url);
		
	

		yield return hs_get;
		
		if (!string.IsNullOrEmpty(hs_get.error))
		{
			Debug.Log("There was an error reading the high score: " + hs_get.error);
		}
		else
		{
			

			int hs = int.Parse(hs_get.text);
			
			GetComponent<Text>().text = "HI:"+hs;
			
		}
	}	
	
}
