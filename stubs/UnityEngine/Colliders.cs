// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, PhysicMaterial (see README): world bounds as axis-aligned boxes; a turned BoxCollider (a slope) is met on its own faces by casts and sphere checks.
namespace UnityEngine
{
	public class Collider : Component
	{
		bool isEnabled = true;
		public bool isTrigger;
		PhysicMaterial mat;

		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public PhysicMaterial material { get { if (mat == null) mat = new PhysicMaterial(); return mat; } set { mat = value; } }

		public Bounds bounds
		{
			get { Vector3 c, e; World(out c, out e); return new Bounds(c, e * 2f); }
		}

		internal virtual void World(out Vector3 center, out Vector3 extents)
		{
			BoxWorld(Vector3.zero, Vector3.one, out center, out extents);
		}

		// The distance t along dir at which a box of half size ext meets this collider, and the face normal met.
		internal virtual bool Cast(Vector3 o, Vector3 ext, Vector3 dir, float tolerance, out float t, out Vector3 n)
		{
			Vector3 c, e;
			World(out c, out e);
			return Physics.RayBox(o, dir, c - e - ext, c + e + ext, tolerance, out t, out n);
		}

		internal virtual Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 c, e;
			World(out c, out e);
			return Physics.Closest(c, e, p);
		}

		internal void BoxWorld(Vector3 localCenter, Vector3 size, out Vector3 center, out Vector3 extents)
		{
			Vector3 h = size * 0.5f;
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = -min;
			for (int i = 0; i < 8; i++)
			{
				Vector3 p = transform.TransformPoint(localCenter + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
			center = (min + max) * 0.5f;
			extents = (max - min) * 0.5f;
		}

		internal float Scale(Vector3 axis)
		{
			return (transform.TransformPoint(axis) - transform.TransformPoint(Vector3.zero)).magnitude;
		}

		internal float MaxScale()
		{
			return Mathf.Max(Scale(Vector3.right), Mathf.Max(Scale(Vector3.up), Scale(Vector3.forward)));
		}

		internal bool Live
		{
			get { return this && isEnabled && gameObject.activeInHierarchy; }
		}

		internal Rigidbody Body()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Rigidbody rb = t.GetComponent<Rigidbody>();
				if (rb) return rb;
			}
			return null;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void World(out Vector3 c, out Vector3 e)
		{
			BoxWorld(center, size, out c, out e);
		}

		// A box turned off the world axes (a slope) is met on its own faces: casts are made in its frame.
		bool Turned(out Quaternion q, out Vector3 c, out Vector3 h)
		{
			q = transform.rotation;
			c = transform.TransformPoint(center);
			h = new Vector3(size.x * Scale(Vector3.right), size.y * Scale(Vector3.up), size.z * Scale(Vector3.forward)) * 0.5f;
			return !Aligned(q * Vector3.right) || !Aligned(q * Vector3.up);
		}

		static bool Aligned(Vector3 v)
		{
			return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))) > 0.9999f;
		}

		static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}

		internal override bool Cast(Vector3 o, Vector3 ext, Vector3 dir, float tolerance, out float t, out Vector3 n)
		{
			Quaternion q; Vector3 c, h;
			if (!Turned(out q, out c, out h)) return base.Cast(o, ext, dir, tolerance, out t, out n);
			Quaternion iq = Quaternion.Inverse(q);
			Vector3 e = Abs(iq * new Vector3(ext.x, 0f, 0f)) + Abs(iq * new Vector3(0f, ext.y, 0f)) + Abs(iq * new Vector3(0f, 0f, ext.z));
			bool met = Physics.RayBox(iq * (o - c), iq * dir, -h - e, h + e, tolerance, out t, out n);
			n = q * n;
			return met;
		}

		internal override Vector3 ClosestPoint(Vector3 p)
		{
			Quaternion q; Vector3 c, h;
			if (!Turned(out q, out c, out h)) return base.ClosestPoint(p);
			return c + q * Physics.Closest(Vector3.zero, h, Quaternion.Inverse(q) * (p - c));
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		/// <summary>
		/// Casts meet the cube around the sphere, so touching a corner of that cube counts as a
		/// hit, where Unity's sphere would not be touched.
		/// </summary>
		internal override void World(out Vector3 c, out Vector3 e)
		{
			c = transform.TransformPoint(center);
			float r = radius * MaxScale();
			e = new Vector3(r, r, r);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		/// <summary>
		/// Bounds become the box around the capsule, so its rounded ends collide like square
		/// corners, unlike Unity.
		/// </summary>
		internal override void World(out Vector3 c, out Vector3 e)
		{
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			c = transform.TransformPoint(center);
			Vector3 a = transform.TransformPoint(center + axis * Mathf.Max(0f, height * 0.5f - radius)) - c;
			float r = radius * MaxScale();
			e = new Vector3(Mathf.Abs(a.x) + r, Mathf.Abs(a.y) + r, Mathf.Abs(a.z) + r);
		}
	}

	/// <summary>
	/// Has no mesh, so its bounds and casts come from the base unit box around its transform,
	/// whereas Unity collides with the mesh's triangles.
	/// </summary>
	public class MeshCollider : Collider
	{
	}

	public class PhysicMaterial
	{
		public float bounciness;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;
	}

	/// <summary>
	/// Only Average is defined, whereas Unity also has Minimum, Multiply and Maximum.
	/// </summary>
	public enum PhysicMaterialCombine
	{
		Average
	}
}
