/*
 * Runs a stamping game on an 800x600 pixel canvas. The mouse is raycast onto a textured plane and
 * the current sprite is previewed on an overlay; a click stamps it into the background unless any
 * of its opaque pixels lands on a background pixel with nonzero alpha. Each stamp scores a point,
 * is recorded for replay and moves on to the next sprite. Enter ends the game and opens the
 * high-score flow, and HighscoreManager can later call StartReplayPlayback to redraw a recorded
 * sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;


public class PixelCollision : MonoBehaviour
{
	
	public Texture2D[] allIgors;
	public Texture2D playerImage;
	public Transform planeBg;
	public Texture2D planeBgTexture;
	public Transform planeOverlay;

	public AudioSource insertSound;
	public AudioSource giveupSound;

	public HighscoreManager hsManager;
	
	int currentIgor;
	
	public Text timerText;
	public Text scoreText;
	public int score;
	
	/// <summary>
	/// Canvas size; every texture and byte buffer is width*height*4 bytes, and hit coordinates are
	/// scaled by bgTex size, so one texel is one canvas pixel.
	/// </summary>
	private int width = 800;
	private int height = 600;
	
	private Texture2D bgTex;
	private Texture2D playerTex;
	/// <summary>
	/// bgPixels holds the canvas with stamped sprites; playerPixels is the preview overlay, reset
	/// from clearPixels every frame.
	/// </summary>
	private byte[] bgPixels;
	private byte[] playerPixels;
	private byte[] clearPixels;
	private byte[] collisionMask;
	/// <summary>
	/// Current sprite, stored column by column: pixel (x,y) sits at (x*spriteHeight+y)*4.
	/// </summary>
	private byte[] spritePix;
	private Camera cam;
	private RaycastHit hit;
	private Ray ray;
	private Vector2 pixelUV = Vector2.zero;
	private int customBrushHeight;
	private int customBrushWidth;
	private int customBrushWidthHalf;
	private int customBrushHeightHalf;
	private int startX;
	private int startY;
	/// <summary>
	/// Largest start coordinates that still keep the whole sprite on the canvas.
	/// </summary>
	private int texWidthMinusCustomBrushWidth;
	private int texHeightMinusCustomBrushHeight;
	
	private float fireRate = 0.15f;
	private float nextFire;
	
	private bool gameOver=false;
	
	
	[HideInInspector]
	public int secondsPlayed;

	private float replaySpeed = 0.5f;
	
	/// <summary>
	/// Time.time in whole seconds at Start, subtracted to get elapsed play time.
	/// </summary>
	int startupDelay=0;
	
	void Awake() {
		
		recordedPositions = new List<Vector2i>();

		score =0;
		
		cam = Camera.main;
		if (!cam)
		{
			Debug.LogError("Main camera not founded..");
		}
		
		InitTextures();

		ReadCurrentIgor();
		
		Screen.showCursor=false;
		
	}
	
	void Start() {
	
		startupDelay = (int)Time.time;
		// Updates the clock display once a second, starting after one second.
		InvokeRepeating ("Timer", 1, 1);
		
	}
	
	void Update()
	{
	
	

		// play back igor examples
		if (playingReplay==true) {
			// During a replay, Escape or Enter stops it (StopAllCoroutines ends ShowReplay) and
			// shows the table in load-only mode; the return skips all game input.
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) {
				playingReplay=false;
				StopAllCoroutines();
				giveupSound.audio.Play();
				score = 0;
				secondsPlayed=0;
				hsManager.DoScores(true);
				
			}
			return; // skip wait clicking
		}
			
			
		
		
		// Outside replays Escape quits, even after game over.
		if (Input.GetKeyDown(KeyCode.Escape)) {
		
			Application.Quit();
		
		}
		
		if (gameOver) {
			
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.Return)) { // give up
		
			CancelInvoke("Timer");
			gameOver = true;
						// Elapsed whole seconds, used for submission and the table.
						secondsPlayed = (int)(Time.time-startupDelay);
		
			giveupSound.audio.Play();
			
			
			// save score / replay, show high score panel
			hsManager.DoScores(false);
			
		}
		
		// fire pixel ray at mouse position
		ray = cam.ScreenPointToRay(Input.mousePosition);
		
		// raycast to pixel
		if (!Physics.Raycast(ray, out hit)) return;
				
		// only for mesh collider?
		pixelUV = hit.textureCoord;
		
		// convert to texture size
		pixelUV.x *= bgTex.width;
		// textureCoord is 0 to 1, so scaling gives texel coordinates; u 0.5 on the 800-wide
		// texture gives x 400.
		pixelUV.y *= bgTex.height;
		
		
		// check pixel hit from Igors
			if (CheckPixels((int)pixelUV.x, (int)pixelUV.y)) {
			
				// Limits the hit sound to once every fireRate seconds while the sprite overlaps.
				if (Time.time > nextFire) {
					nextFire = Time.time + fireRate;
					audio.Play();
				}
				
			
			} else
			
			// or place new igor
			if (Input.GetMouseButtonDown(0)) {
				Screen.showCursor=false;
				AddScore();
				insertSound.audio.Play();

				// place current igor
				SplatIgor((int)pixelUV.x,(int)pixelUV.y);
				
				// save to replay data
				recordedPositions.Add(new Vector2i(currentIgor,(int)pixelUV.x,(int)pixelUV.y));

				// Advancing only after recording keeps each entry paired with the sprite that was
				// placed.
				NextIgor();
				
				
			}
		
	}
	
	
	void Timer() {
		timerText.text = FormatTime((int)Time.time-startupDelay);
	}
	
	/// <summary>
	/// Formats as hours:minutes:seconds, e.g. 75 gives "00:01:15".
	/// </summary>
	public string FormatTime(int t) {
		return TimeSpan.FromSeconds(t).ToString();
	}
	
	void AddScore() {
		score++;
		scoreText.text = score.ToString();
	}
	
	void NextIgor() {
	
		// Cycles through the sprites, wrapping back to 0.
		currentIgor=(currentIgor+1)%allIgors.Length;
		ReadCurrentIgor();
	}
	
	void ReadCurrentIgor() {
		
		playerImage = allIgors[currentIgor];
			spritePix = new byte[playerImage.width*playerImage.height*4];
			customBrushHeight = playerImage.height;
			customBrushWidth = playerImage.width;
			int pix = 0;
			// The outer loop runs over width and is passed as x, so spritePix ends up
			// column-major, as CheckPixels and SplatIgor expect.
			for (int iy=0;iy<customBrushWidth;iy++) {
				for (int ix=0;ix<customBrushHeight;ix++) {
					Color tested = playerImage.GetPixel(iy,ix);
					spritePix[pix] = (byte)(tested.r*255);
					spritePix[pix+1] = (byte)(tested.g*255);
					spritePix[pix+2] = (byte)(tested.b*255);
					spritePix[pix+3] = (byte)(tested.a*255);
					pix+=4;

				}

			}
			
			// Integer halves used to center the sprite on the cursor; an odd width of 65 gives 32.
			customBrushWidthHalf = customBrushWidth / 2;
			customBrushHeightHalf = customBrushHeight / 2;
			
			texWidthMinusCustomBrushWidth = width - customBrushWidth;
			texHeightMinusCustomBrushHeight = height - customBrushHeight;
			
	}

	/// <summary>
	/// Redraws the preview at the cursor and reports whether the sprite overlaps the canvas.
	/// </summary>
	bool CheckPixels(int px, int py)
	{
	
		// Clearing first removes the previous frame's preview.
		Array.Copy(clearPixels,playerPixels,bgPixels.Length); 
		
	
			startX = px - customBrushWidthHalf;
			startY = py - customBrushHeightHalf;
			
			// Clamps so the sprite stays fully on the canvas: a 64-wide sprite at px 790 gives
			// startX 758, which overflows, so it becomes 736.
			if (startX<0) startX = 0;
			else
			if (startX + customBrushWidth > width) {
				startX = texWidthMinusCustomBrushWidth;
			}
			
			if (startY<0) startY = 0;
			else
			if (startY + customBrushHeight > height) {
				startY = texHeightMinusCustomBrushHeight;
			}
			
			
			
			// The canvas buffer is row-major: (width*y+x)*4.
			int pix = (width * startY + startX)*4;
			int s = 0;
			
			bool wasHit=false;
			for (int iy=0;iy<customBrushHeight;iy++) {
				for (int ix=0;ix<customBrushWidth;ix++) {
				
						// Column-major read that matches the layout built in ReadCurrentIgor.
						s=(customBrushHeight * (ix) + (iy))*4;
						
						// sprite first
						playerPixels[pix] = spritePix[s];
						playerPixels[pix+1] = spritePix[s+1];				
						playerPixels[pix+2] = spritePix[s+2];				
						playerPixels[pix+3] = spritePix[s+3];		
						

						// A hit needs nonzero values at offset 3 in both the sprite pixel and the
						// canvas pixel at the same spot.
						if (wasHit==false && spritePix[s+3] > 0 && bgPixels[pix+3]>0) {
								
							wasHit = true;
						}

												
				
					pix+=4;
				
				} // ix
				
					// Jumps to the start of the sprite's area on the next canvas row.
					pix = (width * (startY+iy+1) + startX)*4;
			
			} // iy
			
			// update our plane texture
			playerTex.LoadRawTextureData(playerPixels);
			playerTex.Apply(false);
			
			return wasHit;

	}
	
	
	
	/// <summary>
	/// Uses the same placement and clamping as CheckPixels but writes into bgPixels, copying only
	/// pixels with nonzero alpha so transparent areas keep the canvas.
	/// </summary>
	void SplatIgor(int px, int py)
	{
	
			
	
			startX = px - customBrushWidthHalf;
			startY = py - customBrushHeightHalf;
			
			if (startX<0) startX = 0;
			else
			if (startX + customBrushWidth > width) {
				startX = texWidthMinusCustomBrushWidth;
			}
			
			if (startY<0) startY = 0;
			else
			if (startY + customBrushHeight > height) {
				startY = texHeightMinusCustomBrushHeight;
			}
						
			int pix = (width * startY + startX)*4;
			int s=0;
			
			for (int iy=0;iy<customBrushHeight;iy++) {
				for (int ix=0;ix<customBrushWidth;ix++) {
					
						s=(customBrushHeight * ix + iy)*4;
						
						if (spritePix[s+3]!=0)
						{
							bgPixels[pix] = spritePix[s];
							bgPixels[pix+1] = spritePix[s+1];				
							bgPixels[pix+2] = spritePix[s+2];				
							bgPixels[pix+3] = spritePix[s+3];
						}
				
					pix+=4;
				
				}
				pix = (width * (startY+iy+1) + startX)*4;
			
			}
			
			
			// update our plane texture
			bgTex.LoadRawTextureData(bgPixels);
			bgTex.Apply(false);
			
	}
	
	[HideInInspector]
	public List<Vector2i> recordedPositions;
	
	void InitTextures() {
		
		bgTex = new Texture2D(width,height, TextureFormat.ARGB32, false);
		bgTex.filterMode = FilterMode.Point;
		
		Texture2D clearTex = new Texture2D(width,height,TextureFormat.ARGB32, false);
		// Copies planeBgTexture, whose pixel count has to equal width*height for SetPixels32 to
		// accept it.
		clearTex.SetPixels32(planeBgTexture.GetPixels32());
		clearTex.Apply(false);
		
		playerTex = new Texture2D(width,height, TextureFormat.ARGB32, false);
		playerTex.filterMode = FilterMode.Point;
			
		bgPixels = new byte[width*height*4]; // background image		
		playerPixels = new byte[width*height*4]; // player image		
		clearPixels = new byte[width*height*4]; // dummy empty
		collisionMask = new byte[width*height*4]; // collision mask		
		
		int idx = 0;
		
		Color alphaMask = new Color(0.5f,0.5f,0.5f,1.0f);
		Color32[] pix = clearTex.GetPixels32();
		Destroy(clearTex);
		for (int ix=0;ix<width;ix++) {
				
				for (int iy=0;iy<height;iy++) {
					
					alphaMask = Color.white;
					// idx/4 equals iy+ix*height, so the pixels are copied in their array order;
					// the loop nesting does not reorder them.
					Color32 pixelColor = pix[iy+ix*height];
					
					bgPixels[idx] = pixelColor.r;
					bgPixels[idx+1] = pixelColor.g;
					bgPixels[idx+2] = pixelColor.b;
					bgPixels[idx+3] = pixelColor.a;
					
					// dummy pixels
					playerPixels[idx] = 255;
					playerPixels[idx+1] = 255;
					playerPixels[idx+2] = 255;
					playerPixels[idx+3] = 0; // transparent
					
					clearPixels[idx] = 255;
					clearPixels[idx+1] = 255;
					clearPixels[idx+2] = 255;
					clearPixels[idx+3] = 0; // transparent
				
					collisionMask[idx] = (byte)(alphaMask.r*255);
					collisionMask[idx+1] = (byte)(alphaMask.g*255);
					collisionMask[idx+2] = (byte)(alphaMask.b*255);
					collisionMask[idx+3] = (byte)(alphaMask.a*255);
		
					idx+=4;
				}
		}
		
		bgTex.LoadRawTextureData(bgPixels);
		bgTex.Apply(false);
		
		playerTex.LoadRawTextureData(clearPixels);
		playerTex.Apply(false);
		
		// update main texture	
	  	planeBg.renderer.material.mainTexture = bgTex;
		// The canvas shows on the background plane and the preview on the overlay plane.
		planeOverlay.renderer.material.mainTexture = playerTex;
		
		
	}
	
	
	/// <summary>
	/// Rebuilds the textures so the replay starts from the untouched background, then draws the
	/// placements one by one.
	/// </summary>
	public void StartReplayPlayback(string r) {
		timerText.text = string.Empty;
		Destroy(bgTex);
		Destroy(playerTex);
		InitTextures();
		StartCoroutine(ShowReplay(r));
	
	}
	
	bool playingReplay=false;
	
	IEnumerator ShowReplay(string r) {

		playingReplay = true;
		// Each step is "index.x.y", the format SubmitData writes.
		string[] steps = r.Split('+');

		for (int i=0;i<steps.Length;i++) {
			string[] line = steps[i].Split('.');

			// Sets currentIgor, so the last replayed sprite stays current.
			currentIgor = int.Parse(line[0]);
			ReadCurrentIgor();
			SplatIgor(int.Parse(line[1]),int.Parse(line[2]));
			scoreText.text = (i+1).ToString();
			

			yield return new WaitForSeconds(replaySpeed);
			
			// Checked after each wait, so a stop ends the loop before the next placement.
			if (playingReplay==false) break; // skip out if playback was stopped
		}	

	
	}
	
	
	void ClearCanvas() {
	}
	
	
	
	
}
