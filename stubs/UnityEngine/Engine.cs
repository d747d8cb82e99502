// Stand-in for the Unity engine (not Unity's code): time, application and scenes, saved preferences,
// touches, the orthographic camera and screen, renderers, texts, audio, layers, logging and attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Game time; the host's frames advance it by deltaTime.</summary>
		public static float time { get; internal set; }
		/// <summary>
		/// Every frame lasts exactly one over targetFrameRate, or 1/30 of a second when that is not
		/// positive, unlike Unity, which measures the real time each frame took.
		/// </summary>
		public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
		/// <summary>
		/// In this stub this equals game time; Unity counts real seconds since start, apart from
		/// game time.
		/// </summary>
		public static float realtimeSinceStartup => time;
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = 30;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>The addresses handed to OpenURL (no browser here).</summary>
		public static readonly List<string> openedUrls = new List<string>();
		public static bool quitRequested { get; private set; }

		public static void LoadLevel(int index) => Host.pendingLoad = index;
		public static void LoadLevel(string name)
		{
			int index = Host.Scenes.FindIndex(s => s.name == name);
			if (index < 0) Debug.LogError("Scene '" + name + "' is not in the build order");
			else LoadLevel(index);
		}

		public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("OpenURL: " + url); }

		public static void Quit() { quitRequested = true; Host.RequestQuit(); }
	}

	/// <summary>Kept in a text file (one "key, tab, value" line each) so saves last between runs.</summary>
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, string> values;

		/// <summary>The file the preferences live in; setting it reloads them.</summary>
		public static string path
		{
			get => file ??= Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "castles-playerprefs.txt");
			set { file = value; values = null; }
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, string>();
				if (File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						int tab = line.IndexOf('\t');
						if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
					}
				return values;
			}
		}

		/// <summary>
		/// Each set rewrites the whole file at once, while Unity writes preferences to disk on Save
		/// or on quit.
		/// </summary>
		static void Set(string key, string value) { Values[key] = value; Save(); }
		public static void Save() => File.WriteAllLines(path, Values.Select(p => p.Key + "\t" + p.Value));
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
		public Touch(TouchPhase phase, Vector2 position) { this.phase = phase; this.position = position; }
	}

	/// <summary>The touches of the current frame, fed by the host.</summary>
	public static class Input
	{
		internal static readonly List<Touch> touches = new List<Touch>();
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is fixed at 1280 by 720 here; Unity reports the real size of the window or
		/// display.
		/// </summary>
		public static int width { get; } = 1280;
		public static int height { get; } = 720;
	}

	/// <summary>An orthographic camera looking along +z, without rotation.</summary>
	public class Camera : Behaviour
	{
		[SerializeField] float size = 5;
		public float orthographicSize { get => size; set => size = value; }
		float HalfWidth => size * Screen.width / Screen.height;

		public static Camera main => Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x / Screen.width * 2 - 1) * HalfWidth, c.y + (p.y / Screen.height * 2 - 1) * size, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (2 * HalfWidth) + 0.5f, (p.y - c.y) / (2 * size) + 0.5f, p.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0)), Vector3.forward);
	}

	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] int order;
		[SerializeField] string layerName = "Default";
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public int sortingOrder { get => order; set => order = value; }
		public string sortingLayerName { get => layerName; set => layerName = value; }
		public int sortingLayerID => SortingLayer.NameToID(layerName);
		/// <summary>Blank art: a unit square around the object's position, scaled by it.</summary>
		public Bounds bounds => new Bounds(transform.position, new Vector3(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y), 0));
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite spriteShown;
		[SerializeField] Color tint = Color.white;
		public Sprite sprite { get => spriteShown; set => spriteShown = value; }
		public Color color { get => tint; set => tint = value; }
	}

	public static class SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };
		public static int NameToID(string name)
		{
			if (!names.Contains(name)) names.Add(name);
			return names.IndexOf(name);
		}
	}

	/// <summary>Text placed in viewport space (0..1) by its transform's position.</summary>
	public class GUIText : Behaviour
	{
		[SerializeField] string shown = "";
		[SerializeField] int size = 12;
		public string text { get => shown; set => shown = value; }
		public int fontSize { get => size; set => size = value; }
	}

	public class AudioClip : Object
	{
		[SerializeField] float seconds;
		public float length => seconds;
		public AudioClip(string name, float length) { this.name = name; seconds = length; }
	}

	/// <summary>Plays nothing; it is playing until its clip's length has passed.</summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip audioClip;
		[SerializeField] float audioPitch = 1;
		float endsAt = -1;
		public AudioClip clip { get => audioClip; set => audioClip = value; }
		public float pitch { get => audioPitch; set => audioPitch = value; }
		public bool isPlaying => endsAt >= 0 && Time.time < endsAt;
		public void Play() => endsAt = Time.time + (audioClip ? audioClip.length / Math.Max(Math.Abs(audioPitch), 0.01f) : 0);
		public void Stop() => endsAt = -1;
	}

	public struct LayerMask
	{
		static readonly string[] layers = new string[32];
		static LayerMask()
		{
			string[] named = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Obstacle", "Mountain", "Castle" };
			named.CopyTo(layers, 0);
		}

		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		public static int NameToLayer(string name) => Array.IndexOf(layers, name);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	/// <summary>
	/// The required type is dropped in this stub, so nothing is added along with the component,
	/// unlike Unity, which adds the required component automatically.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}

namespace UnityEngine.UI { }
namespace UnityEngine.SceneManagement { }
