// Stand-in for the Unity engine (not Unity's code): an Animator that plays the clips the scene set-up
// hands it, picks its state from its parameters and sends each clip's animation events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
		public bool hasInt;
	}

	/// <summary>A state of the Animator with its one clip: chosen while its parameter has the value
	/// (true is 1 for a bool or a trigger), or by default when it names no parameter.</summary>
	[Serializable]
	public class AnimatorClip
	{
		public string state;
		public float length = 1;
		public bool loop;
		public string parameter;
		public int value = 1;
		public List<AnimationEvent> events = new List<AnimationEvent>();
	}

	public struct AnimatorStateInfo
	{
		public int fullPathHash;
		public float normalizedTime;
	}

	public class Animator : Behaviour
	{
		static readonly List<Animator> all = new List<Animator>();
		static Animator() { Host.Animate += StepAll; }

		public List<AnimatorClip> clips = new List<AnimatorClip>();
		/// <summary>The controller's bools that start true.</summary>
		public List<string> trueAtStart = new List<string>();
		public float speed { get; set; } = 1;

		readonly Dictionary<string, int> parameters = new Dictionary<string, int>();
		readonly HashSet<string> triggers = new HashSet<string>();
		AnimatorClip current;
		float stateTime;
		bool entered, holding, live;

		public Animator() { all.Add(this); }

		public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;
		public bool GetBool(string name) => parameters.TryGetValue(name, out int v) && v != 0;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public void SetTrigger(string name) => triggers.Add(name);

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name) h = (h ^ c) * 16777619;
				return h;
			}
		}

		/// <summary>
		/// The layer argument is ignored in this stub, unlike Unity, which reports the state of the
		/// layer asked for.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo
		{
			fullPathHash = current == null ? 0 : StringToHash("Base." + current.state),
			normalizedTime = current == null || current.length <= 0 ? 0 : stateTime / current.length
		};

		/// <summary>
		/// A hash that matches no clip does nothing here, where Unity logs a warning that the state
		/// could not be found; the layer is ignored as well.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			AnimatorClip clip = clips.FirstOrDefault(c => StringToHash("Base." + c.state) == stateNameHash || StringToHash(c.state) == stateNameHash);
			if (clip != null) Enter(clip, normalizedTime * clip.length);
		}

		/// <summary>Unity resets an Animator whose object is switched on again.</summary>
		internal void SetLive(bool active)
		{
			if (active && !live)
			{
				parameters.Clear(); triggers.Clear(); current = null; holding = false;
				foreach (string name in trueAtStart) parameters[name] = 1;
			}
			live = active;
		}

		void Enter(AnimatorClip clip, float time)
		{
			current = clip;
			stateTime = time;
			entered = true;
			holding = false;
		}

		bool Holds(AnimatorClip c) => c.parameter != null && (triggers.Contains(c.parameter) || (parameters.TryGetValue(c.parameter, out int v) && v == c.value));

		static void StepAll()
		{
			all.RemoveAll(a => a.destroyed);
			foreach (Animator a in all.ToArray())
				if (a.gameObject != null && a.enabled && a.gameObject.activeInHierarchy) a.Step(Time.deltaTime * a.speed);
		}

		void Step(float dt)
		{
			SetLive(true);
			// A new state takes over at once, with no transition time or blending, unlike a Unity
			// controller, whose transitions can last a set duration.
			if (!holding || stateTime >= current.length)
			{
				AnimatorClip next = clips.FirstOrDefault(Holds) ?? clips.FirstOrDefault(c => c.parameter == null);
				if (next != null && next != current)
				{
					bool byTrigger = triggers.Remove(next.parameter ?? "");
					Enter(next, 0);
					holding = byTrigger && !next.loop;
				}
				else if (next != null) triggers.Remove(next.parameter ?? "");
			}
			if (current == null) return;
			AnimatorClip clip = current;
			float from = stateTime, to = stateTime + dt;
			bool includeFrom = entered;
			stateTime = to;
			entered = false;
			if (clip.length <= 0) return;
			int lastCycle = clip.loop ? (int)Math.Floor(to / clip.length) : 0;
			for (int k = (int)Math.Floor(from / clip.length); k <= lastCycle; k++)
				foreach (AnimationEvent e in clip.events.OrderBy(e => e.time))
				{
					float t = k * clip.length + e.time;
					if ((t > from || (includeFrom && t == from)) && t <= to)
					{
						if (e.hasInt) SendMessage(e.functionName, e.intParameter);
						else SendMessage(e.functionName);
						if (current != clip || !enabled || destroyed || !gameObject.activeInHierarchy) return;
					}
				}
		}
	}
}
