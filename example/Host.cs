// The start: the host's part. It builds the scene that the scripts' fields ask for, with blank placeholder
// art made here, loads it, then reads one command a line until the input ends or the game quits.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the two objects that Command needs after the scene is built. Build reassigns both each
/// time the engine rebuilds the scene, so they refer to the current one.
/// </summary>
public static class Host {
	public static HighscoreManager highscores;
	public static Button restartButton;

	/// <summary>
	/// Build and the scripts' Awake and Start run before the first line is read. The quit flag is
	/// checked before each read, so no line is consumed once the game has quit.
	/// </summary>
	public static void Main() {
		Engine.Load(Build);
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) Command(line);
	}

	static T Add<T>(string name, GameObject parent = null) where T : Component, new() {
		var g = new GameObject(name);
		g.transform.parent = parent?.transform;
		return g.AddComponent<T>();
	}

	/// <summary>
	/// Returns a solid, fully opaque rectangle of one colour, so all width * height pixels count as
	/// opaque: Igor(40, 30, ...) gives the 1200 the tests look for.
	/// </summary>
	static Texture2D Igor(int width, int height, byte red, byte green, byte blue) {
		var t = new Texture2D(width, height);
		t.SetPixels32(Enumerable.Repeat(new Color32(red, green, blue, 255), width * height).ToArray());
		return t;
	}

	public static void Build() {
		// Added first so that it is the camera Camera.main returns.
		Add<Camera>("Main Camera").gameObject.AddComponent<PixelPerfectCamera>();
		Add<Camera>("Scaled Camera").gameObject.AddComponent<ScaleCamera>();
		var sprite = Add<Renderer>("Sprite");
		sprite.transform.position = new Vector3(0, 1.5f, 0);
		sprite.gameObject.AddComponent<IsometricSpriteRenderer>();

		// The game component shares its object with the Hit audio source, so looking up an
		// AudioSource on that object finds Hit.
		var game = Add<AudioSource>("Hit").gameObject.AddComponent<PixelCollision>();
		game.allIgors = new[] { Igor(40, 30, 200, 60, 60), Igor(60, 20, 60, 160, 60), Igor(24, 48, 60, 60, 200) };
		// Same size as the default 800 x 600 screen. Its pixels start transparent, so a fresh
		// canvas counts 0 opaque pixels.
		game.planeBgTexture = new Texture2D(800, 600);
		game.planeBg = Add<Renderer>("Canvas").transform;
		game.planeOverlay = Add<Renderer>("Overlay").transform;
		game.insertSound = Add<AudioSource>("Insert");
		game.giveupSound = Add<AudioSource>("Give up");
		game.scoreText = Add<Text>("Score");
		game.scoreText.text = "0";
		game.timerText = Add<Text>("Timer");

		var hs = highscores = game.hsManager = Add<HighscoreManager>("Highscores");
		hs.game = game;
		// The rows and the name field are children of these panels, so hiding a panel makes them
		// unusable for Command.
		hs.hsPanel = new GameObject("Table");
		hs.names = new Text[10]; hs.scores = new Text[10]; hs.times = new Text[10]; hs.dates = new Text[10];
		hs.replayButtons = new Button[10];
		for (int i = 0; i < 10; i++) {
			hs.names[i] = Add<Text>("Name " + i, hs.hsPanel);
			hs.scores[i] = Add<Text>("Score " + i, hs.hsPanel);
			hs.times[i] = Add<Text>("Time " + i, hs.hsPanel);
			hs.dates[i] = Add<Text>("Date " + i, hs.hsPanel);
			hs.replayButtons[i] = Add<Button>("Replay " + i, hs.hsPanel);
			// Replay buttons start switched off, and the replay command ignores a row until its
			// button is made interactable.
			hs.replayButtons[i].interactable = false;
		}
		hs.loadingPanel = new GameObject("Loading");
		hs.loadingInfo = Add<Text>("Info", hs.loadingPanel);
		hs.inputPanel = new GameObject("Input");
		hs.inputName = Add<InputField>("Name field", hs.inputPanel);

		Add<Text>("Best").gameObject.AddComponent<GetCurrentHighScoreOnly>();
		restartButton = Add<Button>("Restart");
		restartButton.onClick.AddListener(restartButton.gameObject.AddComponent<Restart>().RestartGame);
	}

	static bool Usable(Component c) => c.gameObject.activeInHierarchy;

	/// <summary>
	/// Splits once, at the first space: "click 100 100" gives the verb click and the numbers [100,
	/// 100]. A word that does not parse becomes 0, and an empty rest gives [0].
	/// </summary>
	public static void Command(string line) {
		var words = line.Trim().Split(' ', 2);
		var rest = words.Length > 1 ? words[1] : "";
		var n = rest.Split(' ').Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0).ToArray();
		switch (words[0]) {
			case "move":
			case "click":
				Input.mousePosition = new Vector3(n[0], n[1], 0);
				// Only click presses the button. Frame ends by clearing the press and the keys, so
				// a click lasts one frame while the mouse position stays.
				Input.mouseDown = words[0] == "click";
				Engine.Frame();
				break;
			case "key":
				Input.keysDown.Add(Enum.Parse<KeyCode>(rest));
				Engine.Frame();
				break;
			case "wait":
				// Runs whole frames of Engine.step seconds: wait 1 runs 8 frames, wait 0.1 runs
				// one, and wait 0 runs none.
				for (float t = 0; t < n[0]; t += Engine.step) Engine.Frame();
				break;
			case "name":
				if (Usable(highscores.inputName) && highscores.inputName.isFocused) {
					highscores.inputName.text = rest;
					highscores.GetName();
				}
				break;
			case "replay":
				var button = highscores.replayButtons[(int)n[0]];
				if (Usable(button) && button.interactable) button.onClick.Invoke();
				break;
			case "restart":
				restartButton.onClick.Invoke();
				break;
			case "screen":
				Screen.width = (int)n[0];
				Screen.height = (int)n[1];
				Engine.Frame();
				break;
			case "show":
				// Lists active objects in scene order. Only Text, InputField, Button, Camera and
				// Renderer components print, and a Text with the default colour shows no colour.
				foreach (var c in Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components)) {
					string shown = c switch {
						Text t => t.text + (t.color == default ? "" : " (" + t.color + ")"),
						InputField f => "[" + f.text + "]" + (f.isFocused ? " focused" : ""),
						Button b => b.interactable ? "button" : "button, off",
						Camera k => "orthographic size " + k.orthographicSize,
						Renderer r => "sorting order " + r.sortingOrder
							+ (r.material.mainTexture is Texture2D x ? ", opaque pixels " + x.GetPixels32().Count(p => p.a > 0) : ""),
						_ => null
					};
					if (shown != null) Console.WriteLine(c.gameObject.name + ": " + shown);
				}
				break;
			default:
				Console.WriteLine("commands: move X Y, click X Y, key Return|Escape, wait SECONDS, name TEXT, replay ROW, restart, screen W H, show");
				break;
		}
	}
}
