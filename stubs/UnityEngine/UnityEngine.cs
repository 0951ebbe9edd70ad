// Stand-in for the Unity engine, not the engine itself: only what the game's scripts call, and a small
// loop that runs them (scene load, frames, Update, InvokeRepeating, coroutines). No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine {

	// The engine's own part: the host hands it the scene to build, then runs frames.
	public static class Engine {
		public const float step = 0.125f;
		public static List<GameObject> scene = new List<GameObject>();
		public static bool quit;
		static Action build;
		internal static List<Routine> routines = new List<Routine>();
		internal static List<(MonoBehaviour b, string method, float due, float rate)> invokes = new();

		public static void Load(Action buildScene) {
			build = buildScene;
			Application.LoadLevel(0);
		}

		internal static void Reload() {
			scene.Clear(); routines.Clear(); invokes.Clear(); Input.Clear();
			quit = false;
			build();
			var all = Behaviours(false);
			foreach (var b in all) b.Call("Awake");
			foreach (var b in all) if (b.Call("Start") is IEnumerator e) b.StartCoroutine(e);
		}

		static List<MonoBehaviour> Behaviours(bool activeOnly) =>
			scene.Where(g => !activeOnly || g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

		public static void Frame() {
			Time.time += step;
			foreach (var b in Behaviours(true)) b.Call("Update");
			for (int i = 0; i < invokes.Count; i++) {
				var v = invokes[i];
				if (Time.time >= v.due) { invokes[i] = (v.b, v.method, v.due + v.rate, v.rate); v.b.Call(v.method); }
			}
			foreach (var r in routines.ToList()) if (routines.Contains(r) && Time.time >= r.due) r.Step();
			Input.Clear();
		}
	}

	internal class Routine {
		public MonoBehaviour owner;
		public IEnumerator e;
		public float due;

		// runs to the next yield; a WWW is done when it is yielded, so the routine goes straight on
		public void Step() {
			Engine.routines.Remove(this);
			while (e.MoveNext()) {
				if (e.Current is WWW) continue;
				due = Time.time + (e.Current is WaitForSeconds w ? w.seconds : Engine.step / 2);
				Engine.routines.Add(this);
				return;
			}
		}
	}

	public class GameObject {
		public string name;
		public Transform transform;
		public List<Component> components = new List<Component>();
		bool active = true;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => active = value;

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}
	}

	public class Component {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public Renderer renderer => GetComponent<Renderer>();
		public Camera camera => GetComponent<Camera>();
		public AudioSource audio => GetComponent<AudioSource>();
		public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();
		public static implicit operator bool(Component c) => c != null;
	}

	public class Transform : Component {
		public Transform parent;
		public Vector3 position;
	}

	public class MonoBehaviour : Component {
		internal object Call(string method) =>
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

		public void StartCoroutine(IEnumerator routine) => new Routine { owner = this, e = routine }.Step();
		public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.owner == this);
		public void InvokeRepeating(string method, float time, float repeatRate) => Engine.invokes.Add((this, method, Time.time + time, repeatRate));
		public void CancelInvoke(string method) => Engine.invokes.RemoveAll(v => v.b == this && v.method == method);
		public static void Destroy(Texture2D texture) => texture.raw = null;
	}

	public class Camera : Component {
		public float orthographicSize;
		/// <summary>
		/// Returns the first camera in the scene whatever its tag, unlike Unity, which returns the
		/// first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Engine.scene.SelectMany(g => g.components).OfType<Camera>().FirstOrDefault();
		/// <summary>
		/// The ray's origin is the screen point itself, unlike Unity, which casts the ray from the
		/// camera into world space.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) => new Ray(position);
	}

	public class Renderer : Component {
		public Material material = new Material();
		public int sortingOrder;
	}

	public class Material {
		public Texture mainTexture;
	}

	public class AudioSource : Component {
		/// <summary>
		/// Prints the object's name instead of playing a sound, unlike Unity; the tests match these
		/// lines.
		/// </summary>
		public void Play() => Console.WriteLine("sound: " + gameObject.name);
	}

	public class Texture {
		public int width, height;
		public FilterMode filterMode;
	}

	// pixels are kept as bytes r, g, b, a, row by row from the bottom
	public class Texture2D : Texture {
		internal byte[] raw;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipmap = true) {
			this.width = width;
			this.height = height;
			raw = new byte[width * height * 4];
		}

		public Color GetPixel(int x, int y) {
			// An x or y out of range reads outside the pixel data here, whereas Unity clamps or
			// repeats it according to the wrap mode.
			int i = (y * width + x) * 4;
			return new Color(raw[i] / 255f, raw[i + 1] / 255f, raw[i + 2] / 255f, raw[i + 3] / 255f);
		}

		public Color32[] GetPixels32() =>
			Enumerable.Range(0, width * height).Select(i => new Color32(raw[i * 4], raw[i * 4 + 1], raw[i * 4 + 2], raw[i * 4 + 3])).ToArray();

		public void SetPixels32(Color32[] colors) =>
			raw = colors.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).ToArray();

		public void LoadRawTextureData(byte[] data) => raw = (byte[])data.Clone();

		// nothing to upload: there is no GPU behind this stand-in
		public void Apply(bool updateMipmaps = true) { }
	}

	public enum TextureFormat { ARGB32 }
	public enum FilterMode { Bilinear, Point }

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color white => new Color(1, 1, 1, 1);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color yellow => new Color(1, 1, 0, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public override string ToString() =>
			this == white ? "white" : this == red ? "red" : this == yellow ? "yellow" : this == green ? "green" : $"RGBA({r}, {g}, {b}, {a})";
	}

	public record struct Color32(byte r, byte g, byte b, byte a);
	public record struct Ray(Vector3 origin);

	public struct RaycastHit {
		public Vector2 textureCoord;
	}

	// one plane that fills the screen
	public static class Physics {
		/// <summary>
		/// Hits whenever the point is on screen, and textureCoord is the point divided by the
		/// screen size: (400, 300) on 800 x 600 gives (0.5, 0.5). Unity tests the scene's colliders
		/// instead.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit) {
			var p = ray.origin;
			hit = new RaycastHit { textureCoord = new Vector2(p.x / Screen.width, p.y / Screen.height) };
			return p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height;
		}
	}

	public static class Mathf {
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Screen {
		public static bool showCursor = true;
		public static int width = 800, height = 600;
	}

	public static class Time {
		public static float time;
	}

	public enum KeyCode { Return = 13, Escape = 27 }

	// the host sets what is pressed for the next frame
	public static class Input {
		public static Vector3 mousePosition;
		public static bool mouseDown;
		public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		internal static void Clear() { mouseDown = false; keysDown.Clear(); }
	}

	public static class Application {
		public static int loadedLevel;
		public static void Quit() => Engine.quit = true;
		/// <summary>
		/// Rebuilds the scene at once, inside the call; in Unity the load completes in the next
		/// frame.
		/// </summary>
		public static void LoadLevel(int level) { loadedLevel = level; Engine.Reload(); }
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("error: " + message);
	}

	/// <summary>
	/// The constructor sends the request and waits for the whole reply, unlike Unity's WWW, which
	/// downloads in the background.
	/// </summary>
	public class WWW {
		public string text = "", error;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers) {
			try {
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
					foreach (DictionaryEntry h in headers)
						if (!request.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value))
							request.Content.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
				}
				using var client = new HttpClient();
				var response = client.Send(request);
				text = response.Content.ReadAsStringAsync().Result;
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			} catch (Exception e) {
				error = e.InnerException?.Message ?? e.Message;
			}
		}

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
	}

	public class WWWForm {
		List<string> fields = new List<string>();
		public Hashtable headers => new Hashtable { ["Content-Type"] = "application/x-www-form-urlencoded" };
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
		public void AddField(string name, string value) => fields.Add(WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(value));
	}

	public record WaitForSeconds(float seconds);
	public class ExecuteInEditMode : Attribute { }
	public class HideInInspector : Attribute { }
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text = "";
		public Color color;
	}

	public class InputField : Component {
		public string text = "";
		public bool isFocused;
		public void Select() => isFocused = true;
		public void ActivateInputField() => isFocused = true;
	}

	public class Button : Component {
		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent {
			Action listeners;
			public void AddListener(Action call) => listeners += call;
			public void Invoke() => listeners?.Invoke();
		}
	}
}
