/*
 * Drives the example game end to end through Host.Command, against the UnityEngine classes and a
 * separate score server process, and checks what the scripts show, play and save. xUnit creates
 * the ScoreServer fixture once for the class. It copies the starting table to a temp file, starts
 * the server on a free loopback port and sets http_proxy to that port, so the game's web requests
 * go there. xUnit makes a new GameTests for each test, and its constructor resets the table,
 * captures console output, restores the 800 x 600 screen and reloads the scene. Each test then
 * sends commands through Run and reads the captured text and the scene's components.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The score server stand-in, started once on a copy of its starting table; the game reaches it through http_proxy.
public class ScoreServer : IDisposable {
	/// <summary>
	/// Only ever copied, never written, so every reset starts from the same rows.
	/// </summary>
	public static readonly string start = Path.Combine(AppContext.BaseDirectory, "table.txt");
	public readonly string table = Path.GetTempFileName();
	/// <summary>
	/// One URL is both the server's listen address and the proxy the game sends its requests
	/// through.
	/// </summary>
	public readonly string proxy = "http://127.0.0.1:" + FreePort();
	readonly Process process;

	public ScoreServer() {
		File.Copy(start, table, true);
		process = Process.Start(new ProcessStartInfo("dotnet", $"ScoreServer.dll {table} --urls {proxy}") {
			WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
		// Reading the redirected output keeps the server's per-request log lines from filling the
		// pipe and stalling it.
		process.BeginOutputReadLine();
		// Set before the game makes any request, because HttpClient reads its default proxy once.
		Environment.SetEnvironmentVariable("http_proxy", proxy);
		// Tries up to 100 times, 200 ms apart, for the server to accept a connection, then goes on
		// anyway.
		for (int i = 0; i < 100; i++) {
			try { new TcpClient().Connect(new Uri(proxy).Host, new Uri(proxy).Port); return; }
			catch (SocketException) { System.Threading.Thread.Sleep(200); }
		}
	}

	/// <summary>
	/// Port 0 makes the system pick a free loopback port, which is released again before it is
	/// returned.
	/// </summary>
	public static int FreePort() {
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose() => process.Kill();
}

public class GameTests : IClassFixture<ScoreServer> {
	readonly ScoreServer server;
	readonly StringWriter output = new StringWriter();

	public GameTests(ScoreServer server) {
		this.server = server;
		// Otherwise saves made by earlier tests would shift the rows the assertions expect.
		File.Copy(ScoreServer.start, server.table, true);
		Console.SetOut(output);
		Screen.width = 800;
		Screen.height = 600;
		Engine.Load(Host.Build);
	}

	string Run(params string[] lines) {
		// Clearing first makes the result only what these lines printed.
		output.GetStringBuilder().Clear();
		foreach (var line in lines) Host.Command(line);
		return output.ToString();
	}

	static HighscoreManager Table => Host.highscores;
	static PixelCollision Game => Table.game;
	static T Find<T>(string name) where T : Component => Engine.scene.Single(g => g.name == name).components.OfType<T>().Single();
	static int Opaque(Transform plane) => ((Texture2D)plane.renderer.material.mainTexture).GetPixels32().Count(p => p.a > 0);

	[Fact]
	public void AimingOverAPlacedIgorDrawsItPlaysTheHitSoundAtItsRateAndAClickPlacesNothing() {
		Run("click 100 100");
		// The two moves are two frames 0.125 s apart, and the test expects exactly one Hit sound
		// from them.
		Assert.Single(Regex.Matches(Run("move 105 100", "move 105 100"), "sound: Hit"));
		// The overlay shows the next image, allIgors[1]: 60 x 20 = 1200 opaque pixels.
		Assert.Equal(60 * 20, Opaque(Game.planeOverlay));
		Assert.DoesNotContain("sound: Insert", Run("click 105 100"));
		Assert.Equal("1", Game.scoreText.text);
	}

	[Fact]
	public void AClickWhereTheIgorFitsSplatsItCountsRecordsAndTakesTheNextIgor() {
		Assert.Contains("sound: Insert", Run("click 100 100"));
		Assert.Equal("1", Game.scoreText.text);
		Assert.Equal(40 * 30, Opaque(Game.planeBg));
		Assert.Equal("0.100.100", Game.recordedPositions.Single().ToSeparator("."));
		Assert.Same(Game.allIgors[1], Game.playerImage);
	}

	[Fact]
	public void AnIgorPlacedAtTheEdgesStaysInsideTheCanvas() {
		Run("click 0 0", "click 799 599");
		var canvas = (Texture2D)Game.planeBg.renderer.material.mainTexture;
		// Both images land whole: 1200 + 1200 opaque pixels.
		Assert.Equal(40 * 30 + 60 * 20, Opaque(Game.planeBg));
		Assert.True(canvas.GetPixel(0, 0).a > 0 && canvas.GetPixel(799, 599).a > 0);
	}

	[Fact]
	public void TheTimerShowsTheTimeEachSecond() {
		Run("wait 1");
		var before = TimeSpan.Parse(Game.timerText.text);
		Run("wait 1");
		Assert.Equal(before + TimeSpan.FromSeconds(1), TimeSpan.Parse(Game.timerText.text));
	}

	[Fact]
	public void ReturnGivesUpAndOpensTheTableWithThePlayersRowInItsPlace() {
		Assert.Contains("sound: Give up", Run("click 100 100", "click 300 300", "click 500 300", "wait 1", "key Return"));
		Assert.InRange(Game.secondsPlayed, 1, 2);
		// With a score of 3, the player's row is expected at index 8, named with underscores,
		// between Sam and Noa.
		Assert.Equal(new[] { "Sam", "____________", "Noa" }, Table.names[7..10].Select(t => t.text));
		Assert.Equal("3", Table.scores[8].text);
		Assert.True(Table.inputPanel.activeInHierarchy);
		var timer = Game.timerText.text;
		Run("wait 2");
		Assert.Equal(timer, Game.timerText.text);
	}

	[Fact]
	public void ANameIsFilteredAndSentWithTheReplayAndAnEmptyOneKeepsTheFieldOpen() {
		Run("click 100 100", "click 300 300", "click 500 300", "key Return", "name !!!");
		Assert.True(Table.inputPanel.activeInHierarchy);
		// The starting table has 10 rows, so 10 rows here means nothing was saved for "!!!".
		Assert.Equal(10, File.ReadAllLines(server.table).Length);
		Run("name Al!ice 7");
		Assert.False(Table.inputPanel.activeInHierarchy);
		Assert.Equal("Highscores saved to server!", Table.loadingInfo.text);
		Assert.Equal(("Alice 7", Color.green), (Table.names[8].text, Table.names[8].color));
		// The saved row holds the name, score 3, seconds, the date as dd.MM.yy, then the three
		// placements joined by +, each as index.x.y.
		Assert.Matches(@"^Alice 7:3:\d+:\d\d\.\d\d\.\d\d:0\.100\.100\+1\.300\.300\+2\.500\.300$", File.ReadAllLines(server.table)[8]);
	}

	[Fact]
	public void AScoreThatBeatsNoRowOpensNoNameField() {
		Run("key Return");
		Assert.Equal("Ulf", Table.names[9].text);
		Assert.False(Table.inputPanel.activeInHierarchy);
	}

	[Fact]
	public void AReplayPlacesTheRowsIgorsOnAResetCanvasUntilEscapeShowsTheTableAgain() {
		// The table is expected to stay open after replay 3.
		Run("click 400 300", "key Return", "replay 3");
		Assert.True(Table.hsPanel.activeInHierarchy);
		Run("replay 0");
		Assert.False(Table.hsPanel.activeInHierarchy);
		Assert.Equal(40 * 30, Opaque(Game.planeBg));
		Run("wait 1");
		// After one second of frames, all three of row 0's images are expected to be placed.
		Assert.Equal("3", Game.scoreText.text);
		Assert.Contains("sound: Give up", Run("key Escape"));
		Assert.True(Table.hsPanel.activeInHierarchy);
	}

	[Fact]
	public void EscapeWhilePlayingQuits() {
		Run("key Escape");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void TheBestScoreComesFromTheServer() => Assert.Equal("HI:12", Find<Text>("Best").text);

	[Fact]
	public void WithNoServerTheErrorsAreLoggedAndTheGameGoesOn() {
		Run("click 100 100", "click 300 300", "key Return");
		// Sends every request to a port nobody listens on; the finally restores the proxy for
		// later tests.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ScoreServer.FreePort());
		try {
			Run("name Bob");
			Assert.Equal("Server error..", Table.loadingInfo.text);
			Assert.Contains("There was an error reading the high score", Run("restart"));
			Assert.Contains("There was an error posting the high score", Run("click 100 100", "key Return"));
			Assert.Equal("1", Game.scoreText.text);
		} finally {
			HttpClient.DefaultProxy = new WebProxy(server.proxy);
		}
	}

	[Fact]
	public void RestartLoadsANewGame() {
		Run("click 100 100", "restart");
		Assert.Equal("0", Game.scoreText.text);
		Assert.Equal(0, Opaque(Game.planeBg));
		Assert.Contains("sound: Insert", Run("click 100 100"));
	}

	[Fact]
	public void PixelPerfectCameraFollowsTheScreenHeight() {
		Run("screen 1000 500");
		Assert.Equal(2.5f, Find<Camera>("Main Camera").orthographicSize);
	}

	[Fact]
	public void ScaleCameraFollowsTheTargetWidthAndTheScreensShape() {
		Run("screen 1000 500");
		Assert.Equal(1.6f, Find<Camera>("Scaled Camera").orthographicSize, 4);
	}

	[Fact]
	public void TheSpritesSortingOrderFollowsItsHeight() {
		Run("wait 0.1");
		Assert.Equal(-15, Find<Renderer>("Sprite").sortingOrder);
	}
}
