// The start (the host's part, not the game): helpers that build objects in code, the inactive root
// that keeps the prefabs like assets, and the NeedsToBeInEveryScene prefab.
using System;
using UnityEngine;

namespace Example
{
	public static class Build
	{
		public static readonly int UI = LayerMask.NameToLayer("UI");

		/// <summary>An object under the parent (parented first, so nothing wakes under an inactive root).</summary>
		public static GameObject Obj(string name, Transform parent, float x = 0, float y = 0)
		{
			var g = new GameObject(name);
			if (parent) g.transform.parent = parent;
			g.transform.localPosition = new Vector3(x, y, 0);
			return g;
		}

		public static T Add<T>(this GameObject g, Action<T> set = null) where T : Component
		{
			T c = g.AddComponent<T>();
			set?.Invoke(c);
			return c;
		}

		public static GameObject Child(this GameObject g, string name, float x = 0, float y = 0) => Obj(name, g.transform, x, y);

		public static GameObject Inactive(this GameObject g) { g.SetActive(false); return g; }

		public static GameObject Also(this GameObject g, Action<GameObject> act) { act(g); return g; }

		/// <summary>Placed nearer the camera (smaller z) or farther from it.</summary>
		public static GameObject Z(this GameObject g, float z) { Vector3 p = g.transform.localPosition; g.transform.localPosition = new Vector3(p.x, p.y, z); return g; }

		/// <summary>An object with a blank sprite named like it.</summary>
		public static GameObject Art(string name, Transform parent, float x = 0, float y = 0) => Obj(name, parent, x, y).Also(g => g.Add<SpriteRenderer>(r => r.sprite = new Sprite(name)));

		/// <summary>A box collider on the layer, of the size and at the offset given.</summary>
		public static BoxCollider2D Box(this GameObject g, int layer, float w, float h, float x = 0, float y = 0)
		{
			g.layer = layer;
			return g.Add<BoxCollider2D>(c => { c.size = new Vector2(w, h); c.offset = new Vector2(x, y); });
		}

		/// <summary>A touch target: a blank sprite with a collider on the UI layer.</summary>
		public static GameObject Button(string name, Transform parent, float x, float y, float w = 1.2f, float h = 0.6f)
		{
			GameObject g = Art(name, parent, x, y);
			g.Box(UI, w, h);
			return g;
		}

		public static AnimationEvent Event(float time, string function, int? arg = null) =>
			new AnimationEvent { time = time, functionName = function, intParameter = arg ?? 0, hasInt = arg.HasValue };

		public static AnimatorClip Clip(string state, float length, bool loop, string parameter = null, int value = 1, params AnimationEvent[] events)
		{
			var clip = new AnimatorClip { state = state, length = length, loop = loop, parameter = parameter, value = value };
			clip.events.AddRange(events);
			return clip;
		}

		public static Animator Animate(this GameObject g, params AnimatorClip[] clips) => g.Add<Animator>(a => a.clips.AddRange(clips));

		/// <summary>Blank digit sprites named by what they show.</summary>
		public static Sprite[] Digits()
		{
			var digits = new Sprite[10];
			for (int i = 0; i < 10; i++) digits[i] = new Sprite(i.ToString());
			return digits;
		}

		public static DisplayNumber Number(string name, Transform parent, float x = 0, float y = 0) =>
			Obj(name, parent, x, y).Add<DisplayNumber>(d => { d.numbers = Digits(); d.minus = new Sprite("-"); d.slash = new Sprite("/"); });

		public static PlaySound Sound(string name, Transform parent, PlaySound.SoundType type = PlaySound.SoundType.Sound, float length = 1)
		{
			GameObject g = Obj(name, parent);
			AudioSource source = g.Add<AudioSource>();
			return g.Add<PlaySound>(p => { p.soundType = type; p.audioSource = source; p.soundsToPlay = new[] { new AudioClip(name, length) }; });
		}
	}

	public static partial class Prefabs
	{
		public static Transform Root;
		public static GameObject NeedsToBeInEveryScene;

		/// <summary>Builds the prefabs once under an inactive root that scene loads keep.</summary>
		public static void Build()
		{
			if (Root) return;
			Root = new GameObject("Prefabs").Inactive().transform;
			UnityEngine.Object.DontDestroyOnLoad(Root.gameObject);
			NeedsToBeInEveryScene = BuildPermanent();
			BuildBattle();
		}

		static partial void BuildBattle();

		/// <summary>An instance of a prefab in a scene, named as in the scene.</summary>
		public static GameObject Place(GameObject prefab)
		{
			GameObject g = UnityEngine.Object.Instantiate(prefab);
			g.name = prefab.name;
			return g;
		}

		static GameObject BuildPermanent()
		{
			GameObject g = Example.Build.Obj("NeedsToBeInEveryScene", Root);
			g.tag = "Permanent";
			g.Add<PermanentObject>();
			g.Add<AlwaysOnlyOne>();
			GameObject cam = g.Child("Main Camera").Z(-10);
			cam.Add<Camera>(c => c.orthographicSize = 5);
			cam.Add<CamManager>();
			g.Child("GameStartSetup").Add<GameStartSetup>();
			GameObject ads = g.Child("AdManager");
			GameObject blocker = Example.Build.Button("clickPreventer", ads.transform, 0, 0, 40, 20).Z(-5).Inactive();
			ads.Add<AdManager>(a => a.clickPreventer = blocker);
			g.Child("TouchManager").Add<TouchManager>(t => t.hitLayers = 1 << Example.Build.UI);
			PlaySound music = Example.Build.Sound("Music", g.transform, PlaySound.SoundType.Music, 60);
			music.playOnStart = music.playAfterMute = music.loop = true;
			PlaySound stream = Example.Build.Sound("StreamSound", g.transform, PlaySound.SoundType.Sound, 5);
			stream.gameObject.Add<StreamSound>(s => s.playSound = stream);
			return g;
		}
	}
}
