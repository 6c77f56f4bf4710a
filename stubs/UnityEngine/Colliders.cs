// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, PhysicMaterial (see README): world bounds as axis-aligned boxes.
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
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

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

		internal override void World(out Vector3 c, out Vector3 e)
		{
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			c = transform.TransformPoint(center);
			Vector3 a = transform.TransformPoint(center + axis * Mathf.Max(0f, height * 0.5f - radius)) - c;
			float r = radius * MaxScale();
			e = new Vector3(Mathf.Abs(a.x) + r, Mathf.Abs(a.y) + r, Mathf.Abs(a.z) + r);
		}
	}

	public class MeshCollider : Collider
	{
	}

	public class PhysicMaterial
	{
		public float bounciness;
		public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;
	}

	public enum PhysicMaterialCombine
	{
		Average,
		Minimum,
		Multiply,
		Maximum
	}
}
