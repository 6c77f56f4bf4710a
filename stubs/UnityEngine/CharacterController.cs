// Stand-in for Unity's CharacterController, ControllerColliderHit, CollisionFlags (see README): Move slides an upright box along solid colliders.
using System.Collections.Generic;

namespace UnityEngine
{
	[System.Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class ControllerColliderHit
	{
		public CharacterController controller { get; internal set; }
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
		public float moveLength { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		CollisionFlags flags;

		public bool isGrounded { get { return (flags & CollisionFlags.Below) != 0; } }

		/// <summary>
		/// The controller is treated as an upright box with half width radius and half height at
		/// least radius, not as Unity's capsule, so its edges catch where a capsule would slide
		/// over.
		/// </summary>
		internal override void World(out Vector3 c, out Vector3 e)
		{
			c = transform.TransformPoint(center);
			float s = Mathf.Max(Scale(Vector3.right), Scale(Vector3.forward));
			float r = radius * s;
			e = new Vector3(r, Mathf.Max(height * 0.5f * Scale(Vector3.up), r), r);
		}

		public CollisionFlags Move(Vector3 motion)
		{
			flags = CollisionFlags.None;
			if (!Live) return flags;
			Vector3 center0, ext;
			World(out center0, out ext);
			List<Collider> live = Physics.Live();
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			Vector3 moved = Vector3.zero, rest = motion;
			Transform me = transform;
			for (int i = 0; i < 4 && rest.sqrMagnitude > 1e-14f; i++)
			{
				float len = rest.magnitude;
				Vector3 dir = rest / len;
				Collider hit; float t; Vector3 n;
				if (!Physics.Sweep(center0 + moved, ext, dir, len, Physics.Skin, live, c => c == this || c.isTrigger || c.transform.IsChildOf(me) || Physics.Ignored(this, c), out hit, out t, out n))
				{
					moved += rest;
					break;
				}
				float go = Mathf.Max(0f, t - Physics.Skin);
				moved += dir * go;
				if (n.y > 0.5f) flags |= CollisionFlags.Below;
				else if (n.y < -0.5f) flags |= CollisionFlags.Above;
				else flags |= CollisionFlags.Sides;
				hits.Add(new ControllerColliderHit { controller = this, collider = hit, normal = n, point = hit.ClosestPoint(center0 + moved - new Vector3(n.x * ext.x, n.y * ext.y, n.z * ext.z)), moveDirection = motion.normalized, moveLength = motion.magnitude });
				rest = dir * (len - go);
				rest -= Vector3.Dot(rest, n) * n;
			}
			transform.position += moved;
			foreach (ControllerColliderHit h in hits)
				if (this && gameObject) gameObject.SendMessage("OnControllerColliderHit", h);
			return flags;
		}
	}
}
