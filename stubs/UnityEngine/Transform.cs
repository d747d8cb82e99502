// Stand-in for the Unity engine (not Unity's code): Transform with a parent chain and full 3D rotation.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Scales multiply per axis here, ignoring any rotation in the chain; Unity derives lossyScale
	/// from the world matrix, so under a rotated, unevenly scaled parent the two differ.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		Vector3 localPos, scale = Vector3.one;
		Quaternion localRot = Quaternion.identity;
		Vector3? eulerHint;
		Transform parentTransform;
		/// <summary>Counts every change of any transform, so colliders know when to recompute their outline.</summary>
		internal static int moves;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get => localPos; set { localPos = value; moves++; } }
		public Quaternion localRotation { get => localRot; set { localRot = value; eulerHint = null; moves++; } }
		public Vector3 localScale { get => scale; set { scale = value; moves++; } }

		/// <summary>As Unity does, the angles last set are given back (in 0..360).</summary>
		public Vector3 localEulerAngles
		{
			get { if (!eulerHint.HasValue) return localRot.eulerAngles; Vector3 e = eulerHint.Value; return new Vector3(Mathf.Repeat(e.x, 360), Mathf.Repeat(e.y, 360), Mathf.Repeat(e.z, 360)); }
			set { localRot = Quaternion.Euler(value); eulerHint = value; moves++; }
		}

		public Vector3 position
		{
			get => parentTransform == null ? localPos : parentTransform.TransformPoint(localPos);
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); moves++; }
		}

		public Quaternion rotation
		{
			get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => parentTransform == null ? localEulerAngles : rotation.eulerAngles;
			set { if (parentTransform == null) localEulerAngles = value; else rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale => parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = localPos + localRot * Vector3.Scale(scale, p);
			return parentTransform == null ? q : parentTransform.TransformPoint(q);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 q = Quaternion.Inverse(localRot) * ((parentTransform == null ? p : parentTransform.InverseTransformPoint(p)) - localPos);
			return new Vector3(Div(q.x, scale.x), Div(q.y, scale.y), Div(q.z, scale.z));
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				scale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				moves++;
				Host.Refresh(gameObject);
			}
		}

		internal void SetParentRaw(Transform value)
		{
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
			moves++;
		}

		internal void CopyLocal(Transform from, Transform newParent)
		{
			localPos = from.localPos; localRot = from.localRot; scale = from.scale; eulerHint = from.eulerHint; moves++;
			SetParentRaw(newParent);
		}

		public Transform root => parentTransform == null ? this : parentTransform.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => !c.destroyed && c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		internal T[] ComponentsBelow<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (t.destroyed || (!includeInactive && !t.gameObject.activeInHierarchy)) return;
			found.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
			foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, found);
		}
	}
}
