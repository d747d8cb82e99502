// Stand-in for the Unity engine (not Unity's code): the player loop that the host program drives.
// It keeps every object, runs the MonoBehaviour lifecycle, coroutines and invokes frame by frame,
// destroys at the end of a frame and loads scenes from the host's build order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Host
	{
		internal sealed class Invocation { public MonoBehaviour owner; public string method; public float due, rate; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		internal static int suspended;
		internal static int? pendingLoad;

		/// <summary>The scenes in build order: a name and the host's code that builds its objects.</summary>
		public static readonly List<(string name, Action build)> Scenes = new List<(string, Action)>();

		/// <summary>Runs once a frame after the Updates (the animators).</summary>
		internal static event Action Animate;

		/// <summary>Loads a scene at once, as the player does at start.</summary>
		public static void LoadScene(int index)
		{
			pendingLoad = null;
			foreach (GameObject g in objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToArray()) DestroyNow(g);
			Application.loadedLevel = index;
			Application.loadedLevelName = Scenes[index].name;
			suspended++;
			try { Scenes[index].build(); }
			finally { suspended--; }
			foreach (GameObject g in objects.Where(o => o.transform.parent == null).ToArray()) Refresh(g);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.on) Messages.Call(b, "OnLevelWasLoaded", index, true);
		}

		/// <summary>Destroys every object and clears the loop's state (for a fresh start in tests).</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); coroutines.Clear(); invokes.Clear(); pendingStart.Clear();
			pendingLoad = null;
			Input.touches.Clear();
		}

		/// <summary>Runs one frame at Time.deltaTime with the touches given.</summary>
		public static void Frame(params Touch[] touches)
		{
			Time.time += Time.deltaTime;
			Input.touches.Clear();
			Input.touches.AddRange(touches);
			while (pendingStart.Count > 0)
			{
				MonoBehaviour[] starting = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour b in starting)
					if (b.on && !b.started) { b.started = true; Messages.Call(b, "Start"); }
			}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.on && b.started) Messages.Call(b, "Update");
			foreach (Invocation i in invokes.ToArray())
			{
				for (int n = 0; n < 10 && invokes.Contains(i) && i.due <= Time.time && !i.owner.destroyed; n++)
				{
					if (i.rate < 0) invokes.Remove(i); else i.due += Math.Max(i.rate, 1e-4f);
					Messages.Call(i.owner, i.method);
				}
			}
			foreach (Coroutine c in coroutines.ToArray())
				if (coroutines.Contains(c) && c.resumeAt <= Time.time && (c.waitFor == null || c.waitFor.done)) Step(c);
			Animate?.Invoke();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.on && b.started) Messages.Call(b, "LateUpdate");
			foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
			destroyQueue.Clear();
			if (pendingLoad.HasValue) LoadScene(pendingLoad.Value);
		}

		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds, params Touch[] touches)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
			for (int i = 0; i < frames; i++) Frame(i == 0 ? touches : new Touch[0]);
		}

		/// <summary>Brings each behaviour of the object and its children in line with its active state:
		/// Awake once it is active, then OnEnable, or OnDisable when it goes off.</summary>
		internal static void Refresh(GameObject g)
		{
			if (suspended > 0 || g.destroyed) return;
			bool active = g.activeInHierarchy;
			foreach (Animator a in g.components.OfType<Animator>()) a.SetLive(active);
			foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
			{
				if (b.destroyed) continue;
				if (active && !b.awoken) { b.awoken = true; Messages.Call(b, "Awake"); }
				bool shouldBeOn = !b.destroyed && b.enabled && g.activeInHierarchy;
				if (shouldBeOn && !b.on)
				{
					b.on = true;
					if (!b.started) pendingStart.Add(b);
					Messages.Call(b, "OnEnable");
				}
				else if (!shouldBeOn && b.on)
				{
					b.on = false;
					Messages.Call(b, "OnDisable");
				}
				if (!g.activeInHierarchy) coroutines.RemoveAll(c => c.owner == b);
			}
			foreach (Transform child in g.transform.children.ToArray()) Refresh(child.gameObject);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject g)
			{
				foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				g.transform.SetParentRaw(null);
				g.destroyed = g.transform.destroyed = true;
				objects.Remove(g);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (c is MonoBehaviour b)
				{
					if (b.on) { b.on = false; Messages.Call(b, "OnDisable"); }
					if (b.awoken) Messages.Call(b, "OnDestroy");
					behaviours.Remove(b);
					coroutines.RemoveAll(x => x.owner == b);
					invokes.RemoveAll(x => x.owner == b);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			c.waitFor = null;
			if (!c.routine.MoveNext()) { c.done = true; coroutines.Remove(c); return; }
			switch (c.routine.Current)
			{
				case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; break;
				case Coroutine other: c.waitFor = other; break;
				case IEnumerator nested: c.waitFor = StartCoroutine(c.owner, nested); break;
				default: c.resumeAt = Time.time + Time.deltaTime / 2; break;
			}
		}

		/// <summary>The device asks the application to close: OnApplicationQuit to every behaviour.</summary>
		public static void RequestQuit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray()) if (!b.destroyed) Messages.Call(b, "OnApplicationQuit");
		}
	}
}
