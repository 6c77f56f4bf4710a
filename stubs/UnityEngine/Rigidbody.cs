// Stand-in for Unity's Rigidbody (see README): a non-kinematic body moves by its velocity, forces and gravity, stops at solid colliders and is slowed by friction on the ground.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		Vector3 force;
		/// <summary>
		/// Unity takes contact friction from the colliders' physic materials, but this stub applies
		/// this one fixed value to every contact.
		/// </summary>
		const float Friction = 0.6f;

		/// <summary>
		/// Unity offers a ForceMode argument, but this stub only has the plain force form, divided
		/// by mass in Step.
		/// </summary>
		public void AddForce(Vector3 f)
		{
			force += f;
		}

		public void MoveRotation(Quaternion rot)
		{
			transform.rotation = rot;
		}

		internal void Step(float dt)
		{
			Vector3 f = force;
			force = Vector3.zero;
			if (isKinematic) return;
			velocity += (f / Mathf.Max(mass, 1e-6f) + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
			velocity *= Mathf.Clamp01(1f - drag * dt);
			if (!freezeRotation && angularVelocity.sqrMagnitude > 1e-12f)
				transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * transform.rotation;
			Vector3 rest = velocity * dt;
			if (rest.sqrMagnitude < 1e-14f) return;
			List<Collider> live = Physics.Live();
			bool has = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			List<Collider> own = new List<Collider>();
			foreach (Collider c in live)
			{
				if (c.isTrigger || c.Body() != this) continue;
				own.Add(c);
				Vector3 cc, ce;
				c.World(out cc, out ce);
				Vector3 lo = cc - ce, hi = cc + ce;
				min = has ? new Vector3(Mathf.Min(min.x, lo.x), Mathf.Min(min.y, lo.y), Mathf.Min(min.z, lo.z)) : lo;
				max = has ? new Vector3(Mathf.Max(max.x, hi.x), Mathf.Max(max.y, hi.y), Mathf.Max(max.z, hi.z)) : hi;
				has = true;
			}
			Vector3 start = transform.position;
			if (!has) { transform.position = start + rest; return; }
			Vector3 center = (min + max) * 0.5f, ext = (max - min) * 0.5f, moved = Vector3.zero;
			// Unlike Unity, the body is swept as one axis-aligned box around its colliders, with
			// at most four slides and no bounce or collision-driven spin.
			for (int i = 0; i < 4 && rest.sqrMagnitude > 1e-14f; i++)
			{
				float len = rest.magnitude;
				Vector3 dir = rest / len;
				Collider hit; float t; Vector3 n;
				if (!Physics.Sweep(center + moved, ext, dir, len, Physics.Skin, live, c => c.isTrigger || own.Contains(c) || IgnoredBy(own, c), out hit, out t, out n))
				{
					moved += rest;
					break;
				}
				float go = Mathf.Max(0f, t - Physics.Skin);
				moved += dir * go;
				rest = dir * (len - go);
				rest -= Vector3.Dot(rest, n) * n;
				float vn = Vector3.Dot(velocity, n);
				if (vn < 0f) velocity -= vn * n;
				Vector3 slide = velocity - Vector3.Dot(velocity, n) * n;
				if (vn < 0f && slide.sqrMagnitude > 0f) velocity -= slide * Mathf.Min(1f, Friction * -vn / slide.magnitude);
			}
			transform.position = start + moved;
		}

		static bool IgnoredBy(List<Collider> own, Collider c)
		{
			foreach (Collider o in own)
				if (Physics.Ignored(o, c)) return true;
			return false;
		}
	}
}
