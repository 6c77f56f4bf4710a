// Stand-in for Unity's Bounds (see README): an axis-aligned box.
using System;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		/// <summary>
		/// Read-only here; Unity's size, min and max also have setters.
		/// </summary>
		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void Encapsulate(Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			Vector3 lo = new Vector3(Math.Min(a.x, c.x), Math.Min(a.y, c.y), Math.Min(a.z, c.z));
			Vector3 hi = new Vector3(Math.Max(b.x, d.x), Math.Max(b.y, d.y), Math.Max(b.z, d.z));
			extents = (hi - lo) * 0.5f;
			center = lo + extents;
		}

		public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
	}
}
