// Stand-in for the Unity engine (not Unity's code): 2D colliders placed by their transform, and the
// raycasts the game's scripts make against them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> all = new List<Collider2D>();
		[SerializeField] Vector2 shift;
		public Vector2 offset { get => shift; set { shift = value; stamp = -1; } }
		Vector2[] outline;
		Vector2 lo, hi;
		int stamp = -1;

		protected Collider2D() { all.Add(this); }

		internal Vector2 World(Vector2 local) => transform.TransformPoint(local + shift);

		/// <summary>The distance along the ray at which it first meets this collider, or -1.</summary>
		internal abstract float Cast(Vector2 origin, Vector2 direction, float distance);

		/// <summary>The outline in the collider's own space (box and polygon).</summary>
		internal virtual Vector2[] LocalOutline() => null;
		internal void Reshaped() => stamp = -1;

		/// <summary>Casts against the world outline, which is kept (with its bounds, for a quick miss) until
		/// a transform or this collider changes.</summary>
		internal float CastOutline(Vector2 origin, Vector2 direction, float distance)
		{
			if (stamp != Transform.moves || outline == null)
			{
				outline = LocalOutline().Select(World).ToArray();
				lo = hi = outline.Length > 0 ? outline[0] : Vector2.zero;
				foreach (Vector2 p in outline) { lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y)); hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y)); }
				stamp = Transform.moves;
			}
			Vector2 end = origin + direction * distance;
			if (outline.Length < 3 || Math.Max(origin.x, end.x) < lo.x || Math.Min(origin.x, end.x) > hi.x || Math.Max(origin.y, end.y) < lo.y || Math.Min(origin.y, end.y) > hi.y) return -1;
			return CastPolygon(outline, origin, direction, distance);
		}

		/// <summary>Ray against a closed polygon in world space; 0 when the ray starts inside.</summary>
		internal static float CastPolygon(Vector2[] poly, Vector2 origin, Vector2 direction, float distance)
		{
			bool inside = false;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
				if ((poly[i].y > origin.y) != (poly[j].y > origin.y) &&
					origin.x < (poly[j].x - poly[i].x) * (origin.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
					inside = !inside;
			if (inside) return 0;
			float best = -1;
			for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
			{
				Vector2 e = poly[i] - poly[j], w = poly[j] - origin;
				float denom = direction.x * e.y - direction.y * e.x;
				if (Math.Abs(denom) < 1e-9f) continue;
				float t = (w.x * e.y - w.y * e.x) / denom, u = (w.x * direction.y - w.y * direction.x) / denom;
				if (t >= 0 && t <= distance && u >= 0 && u <= 1 && (best < 0 || t < best)) best = t;
			}
			return best;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 extent = Vector2.one;
		public Vector2 size { get => extent; set { extent = value; Reshaped(); } }

		internal override Vector2[] LocalOutline()
		{
			Vector2 h = extent / 2;
			return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
		}

		internal override float Cast(Vector2 origin, Vector2 direction, float distance) => CastOutline(origin, direction, distance);
	}

	public class CircleCollider2D : Collider2D
	{
		[SerializeField] float r = 0.5f;
		public float radius { get => r; set => r = value; }

		internal override float Cast(Vector2 origin, Vector2 direction, float distance)
		{
			Vector3 s = transform.lossyScale;
			float wr = r * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
			Vector2 m = origin - World(Vector2.zero);
			float c = Vector2.Dot(m, m) - wr * wr;
			if (c <= 0) return 0;
			float b = Vector2.Dot(m, direction), disc = b * b - c;
			if (b > 0 || disc < 0) return -1;
			float t = -b - (float)Math.Sqrt(disc);
			return t <= distance ? t : -1;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		[SerializeField] Vector2[] points = new Vector2[0];
		public void SetPath(int index, Vector2[] path) { points = (Vector2[])path.Clone(); Reshaped(); }
		public Vector2[] GetPath(int index) => (Vector2[])points.Clone();

		internal override Vector2[] LocalOutline() => points;
		internal override float Cast(Vector2 origin, Vector2 direction, float distance) => CastOutline(origin, direction, distance);
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>Every enabled collider of an active object on the mask that the ray meets, nearest
		/// first (ties: nearest the camera, smaller z, first). A zero direction finds the colliders under the origin.</summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			Collider2D.all.RemoveAll(c => c.destroyed);
			Vector2 dir = direction.normalized;
			float reach = float.IsInfinity(distance) ? 1e6f : distance;
			var hits = new List<RaycastHit2D>();
			foreach (Collider2D c in Collider2D.all)
			{
				if (c.gameObject == null || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.enabled || !c.gameObject.activeInHierarchy) continue;
				float t = c.Cast(origin, dir, dir == Vector2.zero ? 0 : reach);
				if (t >= 0) hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + dir * t });
			}
			return hits.OrderBy(h => h.distance).ThenBy(h => h.transform.position.z).ToArray();
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
	}
}
