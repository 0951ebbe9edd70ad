/*
 * Drives the online high-score table. DoScores fetches the server list and fills up to ten UI
 * rows; when the finished game's score beats a listed score, that row is given to the player and a
 * name dialog opens. GetName cleans the typed name and starts SubmitData, which posts the score,
 * the time, a keyed MD5 value and the recorded placements, then colors the row by the reply.
 * myIndex links the row chosen in Scores to GetName and SubmitData, and the replay buttons pass a
 * row's stored placement string back to the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System;

public class HighscoreManager : MonoBehaviour {

	public PixelCollision game;
		
	// panels
	public GameObject hsPanel;
	public GameObject loadingPanel;
	public Text loadingInfo;
	public GameObject inputPanel;
	public InputField inputName;                   // name input
		
	// texts for rows
	public Text[] names;                           // rows
	public Text[] times;                           // rows
	public Text[] scores;                          // rows
	public Text[] dates;                           // rows
	public Button[] replayButtons;                 // rows
	
	// for replay buttons
	string[] replayStrings;

	// current row
	int myIndex = -1;

	// player name
	string newname = string.Empty;


	void Awake()
	{
	
		for (int i=0;i<replayButtons.Length;i++) {
			// Copying i gives each lambda its own row number; capturing i directly would make
			// every button use the loop's final value.
			int index = i;
			replayButtons[i].onClick.AddListener(() => { PlayReplay(index); });
		}
		
	}
	
	void Start()
	{
	
			// Ten slots, matching the ten-row limit in Scores.
			replayStrings = new string[10];

			myIndex=-1;
			hsPanel.SetActive(false);
			loadingPanel.SetActive(false);
			inputPanel.SetActive(false);
			
	}	
	
	/// <summary>
	/// loadOnly true shows the table without inserting the current score, as happens after a replay
	/// is stopped.
	/// </summary>
	public void DoScores(bool loadOnly)
	{
		Screen.showCursor=true;
		StartCoroutine(Scores(loadOnly));
	}
	
	public void PlayReplay(int index) {

		hsPanel.SetActive(false);
		loadingPanel.SetActive(false);
		inputPanel.SetActive(false);
		game.StartReplayPlayback(replayStrings[index]);
	}
	
	/// <summary>
	/// The reply is rows separated by '|', each split on ':' into name, score, time in seconds,
	/// date and replay string; spaces are stripped from the first three fields.
	/// </summary>
	IEnumerator Scores(bool loadOnly)
	{

		string highscore_url = "http://scores.example/game/data/otapisteet2.php";
		WWW hs_get = new WWW(highscore_url);
		hsPanel.SetActive(true);
		loadingPanel.SetActive(true);
		yield return hs_get;
		
		if (!string.IsNullOrEmpty(hs_get.error))
		{
			Debug.Log("There was an error posting the high score: " + hs_get.error);
		}
		else
		{
				// disable loadingscreen
				loadingPanel.SetActive(false);	
		
				// split results to lines
				string[] dataIn = hs_get.text.Split('|');
			
				int row = 0;
				bool gotIn = false;
				// tarkista top10
				for (int i=0;i<dataIn.Length;i++) { // rivejä
				
					// split to name,content
					string[] line = dataIn[i].Split(':');
					
					string tempName = line[0].Replace(" ", String.Empty);
					string tempScore = line[1].Replace(" ", String.Empty);
					string tempTime = line[2].Replace(" ", String.Empty);
					string tempDate = line[3];

					// row.score>line.score
					if (!loadOnly && gotIn==false && game.score > int.Parse(tempScore)) {
					
						// The first server row with a lower score is where the player goes: that
						// slot gets a placeholder name, and row is advanced so the server row
						// moves down one. Example: score 50 against 80, 60, 40 puts the player in
						// slot 2 and the 40 row in slot 3.
						gotIn = true;
						myIndex = row; // keep track which row

						names[row].color = Color.white;
						scores[row].color = Color.white;
						times[row].color = Color.white;
						dates[row].color = Color.white;
						names[row].text = "____________";
						scores[row].text = game.score.ToString();
						times[row].text = game.FormatTime(game.secondsPlayed);
						dates[row].text =System.DateTime.Today.ToString("dd.MM.yy");
						replayButtons[row].interactable = false;
						row++;

					}
					
					
					// After an insertion, row can reach names.Length, so the last server row is
					// dropped rather than written past the arrays.
					if (row<names.Length) {
						// update texts
						
						names[row].color = Color.red;
						scores[row].color = Color.red;
						times[row].color =Color.red;
						dates[row].color = Color.red;
						
						names[row].text = tempName;
						scores[row].text = tempScore;
						times[row].text = game.FormatTime(int.Parse(tempTime));
						dates[row].text = tempDate;
						
						// A replay is kept only when the fifth field contains a '+', meaning at
						// least two placements.
						if (line[4].Split('+').Length>1) {
							replayStrings[row] = line[4];
							replayButtons[row].interactable = true;
						} else {
							replayStrings[row] = null;
							replayButtons[row].interactable = false;
						}

					}
					
					
					
					// look only 10 best
					row++;
					// row counts shown slots, including an inserted one, so at most ten rows are
					// filled.
					if (row>=10) break;
					
				} // dataIn lines
				
				
				// enable input name dialog
				if (gotIn) 
				{
					// Focuses the field so the player can type at once.
					inputPanel.SetActive(true);
					inputName.Select();
					inputName.ActivateInputField();
				}

		}
	}	
	

	
	public void GetName()
	{
	
		newname = inputName.text;
			
		// Only ASCII letters, digits and spaces remain; a name that ends up empty leaves the
		// dialog open and nothing is sent.
		Regex rgx = new Regex("[^a-zA-Z0-9 ]");
		newname = rgx.Replace(newname, "");


		if (newname == string.Empty || newname == null)
		{
			return;
		}
		else
		{
			inputName.transform.parent.gameObject.SetActive(false); // hide our inputPanel parent
			
			// update our score to temporary display
			if (myIndex>-1) {
				
				names[myIndex].color = Color.yellow;
				scores[myIndex].color = Color.yellow;
				times[myIndex].color = Color.yellow;
				dates[myIndex].color = Color.yellow;
				
				names[myIndex].text = newname;
				scores[myIndex].text = game.score.ToString();
				times[myIndex].text = game.FormatTime(game.secondsPlayed);
				dates[myIndex].text = System.DateTime.Today.ToString("dd.MM.yy");

				// Submits only when Scores gave the player a row.
				StartCoroutine(SubmitData());
			}
		}
	}


	IEnumerator SubmitData ()
	{
	
		string highscore_url = "http://scores.example/game/data/tallenna2.php";
		


		// Each placement becomes "index.x.y", joined with '+', which is the format ShowReplay
		// splits.
		string replayDataString = string.Empty;
		string vectorSep = "+";
		for (int i=0;i<game.recordedPositions.Count;i++) {
			replayDataString+=game.recordedPositions[i].ToSeparator(".");
			
			// add separator if not last entry
			if (i<game.recordedPositions.Count-1) {
				replayDataString+=vectorSep;
			}
		}

		// post new score to highscore table
		WWWForm form = new WWWForm();
		
		//register as formposter:
		Hashtable headers = form.headers;
		headers["Content-Type"] = "application/x-www-form-urlencoded";
		
		
		// add values
		form.AddField("n",WWW.EscapeURL(newname));
		form.AddField("s", game.score.ToString());
		form.AddField("t", game.secondsPlayed.ToString());
		// Hash of the score string with a key that changes daily; see Hassi.
		form.AddField("h", Hassi(game.score.ToString()));
		form.AddField("r", replayDataString);


		// post values
		WWW hs_post = new WWW(highscore_url, form.data, headers);
		loadingInfo.text = "Please wait, sending scores...";
		loadingPanel.SetActive(true);
		yield return hs_post;
		
		loadingInfo.text = "Received server reply..";

		if (!string.IsNullOrEmpty(hs_post.error))
		{
			loadingInfo.text = "Server error..";
			Debug.Log("There was an error posting the high score..");
		}
		else
		{
			// Only a reply that parses to 1 counts as saved.
			if (hs_post.text!=string.Empty && int.Parse(hs_post.text)==1)
			{
				

				loadingInfo.text = "Highscores saved to server!";
				
				// set row color to green

				if (myIndex>-1) {
											
					names[myIndex].color = Color.green;
					scores[myIndex].color = Color.green;
					times[myIndex].color = Color.green;
					dates[myIndex].color = Color.green;
					

				
				}
				
				

				
			}
			else
			{
				loadingInfo.text = "Sending scores failed! Sorry about that..";
			
			}
			
			


		}

	}
	




	/// <summary>
	/// Appends a key plus today's day and month (ddMM) to the input, MD5-hashes the UTF-8 bytes and
	/// returns lowercase hex.
	/// </summary>
	public string Hassi(string strToEncrypt) {
	
		string k = "YOUR_HASH_SECRET" + System.DateTime.Today.ToString("ddMM");

		UTF8Encoding utfenc = new UTF8Encoding();
		byte[] data = utfenc.GetBytes(strToEncrypt + k);
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] result = md5.ComputeHash(data);
		string s = String.Empty;
		// Each byte is padded to two digits, e.g. 0x0a becomes "0a", so the 16 bytes always give
		// 32 characters.
		for (int i = 0; i < result.Length; i++) s += Convert.ToString(result[i], 16).PadLeft(2, '0');

		return s.PadLeft(32, '0');
	}
	

	

}
