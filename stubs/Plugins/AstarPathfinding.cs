// Stand-in for the A* Pathfinding Project (Seeker, AstarPath, Pathfinding.Path) (see README): paths go straight from start to end; no obstacles are known.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		public bool error;
		public string errorLog = "";
		public List<Vector3> vectorPath = new List<Vector3>();

		public float GetTotalLength()
		{
			float length = 0;
			for (int i = 1; i < vectorPath.Count; i++)
				length += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
			return length;
		}
	}

	public class AstarData
	{
		public byte[] data;

		public void DeserializeGraphs(byte[] bytes) { data = bytes; }
	}
}

public class Seeker : MonoBehaviour
{
	public bool IsDone() { return true; }

	/// <summary>
	/// Returns a straight two-point path and calls back before returning, while the A* Pathfinding
	/// Project computes paths asynchronously.
	/// </summary>
	public Pathfinding.Path StartPath(Vector3 start, Vector3 end, Pathfinding.OnPathDelegate callback)
	{
		Pathfinding.Path p = new Pathfinding.Path();
		p.vectorPath.Add(start);
		p.vectorPath.Add(end);
		if (callback != null)
			callback(p);
		return p;
	}
}

public class AstarPath : MonoBehaviour
{
	static AstarPath current;

	public Pathfinding.AstarData astarData = new Pathfinding.AstarData();

	public static AstarPath active
	{
		get
		{
			if (current == null)
				current = new GameObject("AstarPath").AddComponent<AstarPath>();
			return current;
		}
	}

	void Awake() { current = this; }
}
