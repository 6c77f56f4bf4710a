// Stand-in for Unity's Physics, RaycastHit, Collision, ContactPoint (see README): queries and contacts on colliders' world boxes, no solver.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public ContactPoint[] contacts { get; internal set; }
	}

	public static class Physics
	{
		internal const float Skin = 0.01f;
		const int DefaultRaycastLayers = ~(1 << 2);
		static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
		static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
		static HashSet<(Collider, Collider)> contactPairs = new HashSet<(Collider, Collider)>();

		public static Vector3 gravity { get; set; } = defaultGravity;

		internal static void ResetAll()
		{
			gravity = defaultGravity;
			ignored.Clear();
			triggerPairs.Clear();
			contactPairs.Clear();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
			else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
		}

		internal static bool Ignored(Collider a, Collider b)
		{
			return ignored.Count > 0 && ignored.Contains((a, b));
		}

		internal static List<Collider> Live()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.Live) list.Add(c);
			return list;
		}

		static bool InMask(Collider c, int mask)
		{
			return (mask & (1 << c.gameObject.layer)) != 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return BoxCast(origin, Vector3.zero, direction, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return BoxCast(ray.origin, Vector3.zero, ray.direction, out hitInfo, distance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			// Sweeps a cube of half-size radius rather than a sphere, so its corners reach further
			// than Unity's true sphere sweep.
			return BoxCast(origin, new Vector3(radius, radius, radius), direction, out hitInfo, distance, layerMask);
		}

		public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			Vector3 a = point2 - point1;
			// The swept shape is the axis-aligned box around the capsule; Unity sweeps the capsule
			// itself. Example: points (0,0,0) and (0,2,0) with radius 0.5 give half-extents (0.5,
			// 1.5, 0.5).
			Vector3 ext = new Vector3(Mathf.Abs(a.x) * 0.5f + radius, Mathf.Abs(a.y) * 0.5f + radius, Mathf.Abs(a.z) * 0.5f + radius);
			return BoxCast((point1 + point2) * 0.5f, ext, direction, out hitInfo, distance, layerMask);
		}

		static bool BoxCast(Vector3 center, Vector3 ext, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float len = direction.magnitude;
			if (len < 1e-8f || distance < 0f) return false;
			Vector3 dir = direction / len;
			Collider col; float t; Vector3 n;
			if (!Sweep(center, ext, dir, distance, 0f, Live(), c => !InMask(c, layerMask), out col, out t, out n)) return false;
			hitInfo = new RaycastHit { collider = col, distance = t, normal = n, point = col.ClosestPoint(center + dir * t) };
			return true;
		}

		internal static bool Sweep(Vector3 center, Vector3 ext, Vector3 dir, float distance, float tolerance, List<Collider> colliders, System.Func<Collider, bool> skip, out Collider hit, out float hitT, out Vector3 hitN)
		{
			hit = null; hitT = float.PositiveInfinity; hitN = Vector3.zero;
			foreach (Collider c in colliders)
			{
				if (skip(c)) continue;
				float t; Vector3 n;
				if (c.Cast(center, ext, dir, tolerance, out t, out n) && t <= distance && t < hitT)
				{
					hit = c; hitT = t; hitN = n;
				}
			}
			return hit != null;
		}

		static float Axis(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float tolerance, out float t, out Vector3 n)
		{
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			t = 0f; n = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = Axis(o, i), di = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
				if (Mathf.Abs(di) < 1e-8f)
				{
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
				if (near > enter) { enter = near; axis = i; sign = di > 0f ? -1f : 1f; }
				if (far < exit) exit = far;
			}
			if (axis < 0 || enter > exit || exit < 0f || enter < -tolerance) return false;
			t = Mathf.Max(0f, enter);
			n = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
			return true;
		}

		internal static Vector3 Closest(Vector3 c, Vector3 e, Vector3 p)
		{
			return new Vector3(Mathf.Clamp(p.x, c.x - e.x, c.x + e.x), Mathf.Clamp(p.y, c.y - e.y, c.y + e.y), Mathf.Clamp(p.z, c.z - e.z, c.z + e.z));
		}

		static bool SphereTouches(Collider c, Vector3 p, float radius)
		{
			return (c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (Collider c in Live())
				if (InMask(c, layerMask) && SphereTouches(c, position, radius)) return true;
			return false;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
		{
			// Tests spheres sampled along the segment instead of the exact capsule Unity uses;
			// e.g. length 10 and radius 1 give 21 steps and 22 spheres, and the step count is
			// capped at 32.
			int steps = Mathf.Clamp((int)((end - start).magnitude / Mathf.Max(radius * 0.5f, 0.01f)) + 1, 1, 32);
			foreach (Collider c in Live())
			{
				if (!InMask(c, layerMask)) continue;
				for (int i = 0; i <= steps; i++)
					if (SphereTouches(c, Vector3.Lerp(start, end, (float)i / steps), radius)) return true;
			}
			return false;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Live())
				if (InMask(c, layerMask) && SphereTouches(c, position, radius)) found.Add(c);
			return found.ToArray();
		}

		static bool Overlap(Vector3 ac, Vector3 ae, Vector3 bc, Vector3 be, float tolerance)
		{
			return Mathf.Abs(ac.x - bc.x) <= ae.x + be.x + tolerance
				&& Mathf.Abs(ac.y - bc.y) <= ae.y + be.y + tolerance
				&& Mathf.Abs(ac.z - bc.z) <= ae.z + be.z + tolerance;
		}

		static void Send(Collider self, Rigidbody body, string message, object arg)
		{
			if (!self) return;
			GameObject go = self.gameObject;
			if (go) go.SendMessage(message, arg);
			if (body && body.gameObject != go) body.gameObject.SendMessage(message, arg);
		}

		internal static void Simulate(float dt)
		{
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
				if (rb && rb.gameObject.activeInHierarchy) rb.Step(dt);
			List<Collider> live = Live();
			int n = live.Count;
			Vector3[] cs = new Vector3[n], es = new Vector3[n];
			Rigidbody[] bodies = new Rigidbody[n];
			Transform[] ts = new Transform[n];
			for (int i = 0; i < n; i++)
			{
				live[i].World(out cs[i], out es[i]);
				bodies[i] = live[i].Body();
				ts[i] = live[i].transform;
			}
			List<(int, int, string)> events = new List<(int, int, string)>();
			HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
			HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
			for (int a = 0; a < n; a++)
				for (int b = a + 1; b < n; b++)
				{
					Collider ca = live[a], cb = live[b];
					if (!Overlap(cs[a], es[a], cs[b], es[b], 2f * Skin) || Ignored(ca, cb)) continue;
					if (bodies[a] && bodies[a] == bodies[b] || ts[a].IsChildOf(ts[b]) || ts[b].IsChildOf(ts[a])) continue;
					// This branch does not check for a Rigidbody, which Unity needs on one of the
					// pair (or a CharacterController) before it sends trigger messages.
					if (ca.isTrigger || cb.isTrigger)
					{
						if (!Overlap(cs[a], es[a], cs[b], es[b], -1e-4f)) continue;
						triggers.Add((ca, cb));
						events.Add((a, b, triggerPairs.Contains((ca, cb)) || triggerPairs.Contains((cb, ca)) ? "OnTriggerStay" : "OnTriggerEnter"));
					}
					else
					{
						bool moving = bodies[a] && !bodies[a].isKinematic || bodies[b] && !bodies[b].isKinematic;
						if (!moving) continue;
						contacts.Add((ca, cb));
						events.Add((a, b, contactPairs.Contains((ca, cb)) || contactPairs.Contains((cb, ca)) ? "OnCollisionStay" : "OnCollisionEnter"));
					}
				}
			List<(Collider, Collider)> exits = new List<(Collider, Collider)>();
			foreach ((Collider, Collider) p in triggerPairs)
				if (!triggers.Contains(p) && !triggers.Contains((p.Item2, p.Item1)) && p.Item1 && p.Item2 && p.Item1.Live && p.Item2.Live) exits.Add(p);
			triggerPairs = triggers;
			// Contact pairs are tracked, but this method sends no OnCollisionExit, which Unity
			// does send when a contact ends.
			contactPairs = contacts;
			foreach ((int, int, string) e in events)
			{
				Collider ca = live[e.Item1], cb = live[e.Item2];
				if (e.Item3.StartsWith("OnTrigger"))
				{
					Send(ca, bodies[e.Item1], e.Item3, cb);
					Send(cb, bodies[e.Item2], e.Item3, ca);
				}
				else
				{
					if (ca && cb) Send(ca, bodies[e.Item1], e.Item3, MakeCollision(ca, cb));
					if (ca && cb) Send(cb, bodies[e.Item2], e.Item3, MakeCollision(cb, ca));
				}
			}
			foreach ((Collider, Collider) p in exits)
			{
				Send(p.Item1, p.Item1.Body(), "OnTriggerExit", p.Item2);
				Send(p.Item2, p.Item2.Body(), "OnTriggerExit", p.Item1);
			}
		}

		static Collision MakeCollision(Collider self, Collider other)
		{
			Vector3 ac, ae, bc, be;
			self.World(out ac, out ae);
			other.World(out bc, out be);
			Vector3 d = ac - bc;
			float ox = ae.x + be.x - Mathf.Abs(d.x), oy = ae.y + be.y - Mathf.Abs(d.y), oz = ae.z + be.z - Mathf.Abs(d.z);
			Vector3 n;
			if (oy <= ox && oy <= oz) n = new Vector3(0f, d.y >= 0f ? 1f : -1f, 0f);
			else if (ox <= oz) n = new Vector3(d.x >= 0f ? 1f : -1f, 0f, 0f);
			else n = new Vector3(0f, 0f, d.z >= 0f ? 1f : -1f);
			Vector3 p = Closest(bc, be, ac - new Vector3(n.x * ae.x, n.y * ae.y, n.z * ae.z));
			// One contact point, with a normal along the axis where the two world boxes overlap
			// least; Unity reports the contacts of the real shapes.
			return new Collision { collider = other, contacts = new ContactPoint[] { new ContactPoint { point = p, normal = n } } };
		}
	}
}
