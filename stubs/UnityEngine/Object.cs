// Stand-in for the Unity engine (not Unity's code): Object, GameObject, Component, Behaviour and
// MonoBehaviour, with Instantiate's copy of serialized fields, destruction, the Find family and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get => objectName; set => objectName = value; }

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// Returns the bare name in this stub, while Unity's Object.ToString adds the object's type
		/// in parentheses after the name.
		/// </summary>
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, position, rotation);

		public static void Destroy(Object obj) { if (obj) Host.destroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object obj)
		{
			Transform t = obj is GameObject g ? g.transform : ((Component)obj).transform;
			// Marks the root of the hierarchy even when obj is a child object or a component on
			// one, while Unity applies DontDestroyOnLoad only to root objects and components on
			// them.
			t.root.gameObject.keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();

		/// <summary>Active objects only, as an array of exactly that type.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject g in Host.objects.ToArray())
			{
				if (g.destroyed || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) found.Add(g);
				else found.AddRange(g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
			}
			var result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		bool active = true;

		public Transform transform { get; }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Host.objects.Add(this);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour m) Host.behaviours.Add(m);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Host.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Host.Refresh(this);
			return c;
		}

		public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.ComponentsBelow<T>(includeInactive);

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Messages.Send(this, methodName, value, options, 0);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Messages.Send(this, methodName, value, options, 1);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Messages.Send(this, methodName, value, options, -1);

		public static GameObject Find(string path)
		{
			string[] parts = path.Trim('/').Split('/');
			foreach (GameObject g in Host.objects.ToArray())
			{
				if (g.destroyed || g.name != parts[0] || (path.StartsWith("/") && g.transform.parent != null)) continue;
				Transform t = g.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// Accepts any tag string in this stub and returns an empty array when no object has it,
		/// while Unity throws for a tag that is not defined in the project.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Host.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
	}

	public class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get => owner; internal set => owner = value; }
		public Transform transform => owner.transform;
		public override string name { get => owner.name; set => owner.name = value; }
		public string tag { get => owner.tag; set => owner.tag = value; }

		public T GetComponent<T>() => owner.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessageUpwards(methodName, value, options);
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; Host.Refresh(owner); } }
		public bool isActiveAndEnabled => m_Enabled && owner.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, on, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
		public void Invoke(string methodName, float time) => Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, due = Time.time + time, rate = -1 });
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
		public void CancelInvoke() => Host.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal Coroutine waitFor;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>Calls a method by name on the MonoBehaviours of objects, as SendMessage does.</summary>
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		internal static MethodInfo[] Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var found)) return found;
			var list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
			return cache[(type, name)] = list.ToArray();
		}

		/// <summary>Calls the method if the behaviour has it; true when it had one.</summary>
		internal static bool Call(MonoBehaviour b, string name, object value = null, bool hasValue = false)
		{
			MethodInfo[] methods = Find(b.GetType(), name);
			if (methods.Length == 0) return false;
			MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == (hasValue ? 1 : 0)) ?? methods[0];
			var ps = m.GetParameters();
			object result;
			try { result = m.Invoke(b, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) }); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			if (result is IEnumerator routine) b.StartCoroutine(routine);
			return true;
		}

		/// <summary>direction 0: the object itself; 1: it and its parents; -1: it and all children.</summary>
		internal static void Send(GameObject target, string name, object value, SendMessageOptions options, int direction)
		{
			var targets = new List<GameObject>();
			if (direction == 1) for (Transform t = target.transform; t != null; t = t.parent) targets.Add(t.gameObject);
			else if (direction == -1) targets.AddRange(target.GetComponentsInChildren<Transform>().Select(t => t.gameObject));
			else targets.Add(target);
			bool received = false;
			foreach (GameObject g in targets)
			{
				if (!g.activeInHierarchy) continue;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
					if (!b.destroyed) received |= Call(b, name, value, value != null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}

	/// <summary>Instantiate: copies a hierarchy with its serialized fields, remapping inner references.</summary>
	static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy;
			Host.suspended++;
			try
			{
				copy = CopyTree(source, null, map);
				foreach (var pair in map.ToArray())
					if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			}
			finally { Host.suspended--; }
			copy.name = source.name + "(Clone)";
			if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
			else { copy.transform.position = source.transform.position; copy.transform.rotation = source.transform.rotation; }
			Host.Refresh(copy);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			if (!source.activeSelf) copy.SetActive(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.CopyLocal(source.transform, parent);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var made = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.Attach(made);
				map[c] = made;
			}
			foreach (Transform child in source.transform) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField));
					if (serialized && !f.IsInitOnly && IsSerializable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
			// Arrays and lists of arrays or lists pass here because the check recurses on the
			// element type, while Unity's serializer skips nested collections such as T[][] or
			// List<List<T>>.
			if (t.IsArray) return IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (t.Namespace == "System" || (t.Namespace ?? "").StartsWith("System.")) return false;
			return t.IsValueType || t.IsSerializable;
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			switch (value)
			{
				// A null field stays null in the copy, while Unity's serializer gives a null field
				// of a serializable class a new default instance and a null array or list an empty
				// one.
				case null: return null;
				case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
				case string _: return value;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
					return arr;
				case IList l when value.GetType().IsGenericType:
					var list = (IList)Activator.CreateInstance(value.GetType());
					foreach (object item in l) list.Add(CopyValue(item, map));
					return list;
			}
			if (value.GetType().IsValueType) return value;
			// The copy takes the value's runtime type, so a derived instance stays derived, while
			// Unity stores a plain serialized field by its declared type and drops the derived
			// part.
			object copy = Activator.CreateInstance(value.GetType(), true);
			CopyFields(value, copy, map);
			return copy;
		}
	}
}
