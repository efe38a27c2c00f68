// Stand-in for UnityEngine's colliders: world-space overlap tests that the frame loop uses to send
// OnTriggerEnter (Unity is not on this machine).
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>World-space axis-aligned box around the shape.</summary>
		public abstract Bounds bounds { get; }

		internal virtual bool Overlaps(Collider other)
		{
			if (this is SphereCollider a && other is SphereCollider b)
				return Vector3.Distance(a.WorldCenter, b.WorldCenter) < a.WorldRadius + b.WorldRadius;
			if (other is SphereCollider s) return s.Overlaps(this);
			// Every pair other than two spheres is tested against world axis-aligned bounds, so a
			// rotated box counts as its enclosing box and overlaps more than Unity's exact shapes.
			return bounds.Intersects(other.bounds);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var m = transform.localToWorldMatrix;
				Vector3 lo = m.MultiplyPoint3x4(center), hi = lo;
				for (int i = 0; i < 8; i++)
				{
					var p = m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));
					lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p);
				}
				var b = new Bounds();
				b.SetMinMax(lo, hi);
				return b;
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
		internal float WorldRadius
		{
			get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
		}
		public override Bounds bounds { get { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f); } }

		internal override bool Overlaps(Collider other)
		{
			if (other is SphereCollider) return base.Overlaps(other);
			var b = other.bounds;
			var c = WorldCenter;
			var closest = new Vector3(Mathf.Clamp(c.x, b.min.x, b.max.x), Mathf.Clamp(c.y, b.min.y, b.max.y), Mathf.Clamp(c.z, b.min.z, b.max.z));
			return Vector3.Distance(closest, c) < WorldRadius;
		}
	}
}
