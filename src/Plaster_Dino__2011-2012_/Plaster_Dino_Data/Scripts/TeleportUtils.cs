/*
 * Keeps the player on a square map by shifting the world when the player crosses an edge. The
 * player (or the turtle carrying them), every registered object and the main camera all move by
 * the same offset. Objects must be registered through AddToTeleportList, and destroyed ones are
 * pruned before use.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TeleportUtils
{
	public static float size = 1024f;
	public static float fadeDistance = 64f;
	public static float nearbyDistance = 100f;

	private static List<GameObject> teleportList = new List<GameObject>();

	public static void AddToTeleportList(GameObject go)
	{
		if (go && !teleportList.Contains(go)) {
			teleportList.Add(go);
		}
	}

	static void CleanTeleportList()
	{
		teleportList.RemoveAll(delegate(GameObject go) { return !go; });
	}

	static float Wrap(float v)
	{
		if (v > size) {
			// Past +size the offset is -2*size. For example, with size 1024, x = 1030 becomes 1030
			// - 2048 = -1018.
			return -2f * size;
		}
		if (v < -size) {
			return 2f * size;
		}
		return 0f;
	}

	public static bool CheckTeleport()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (!player) {
			return false;
		}
		Vector3 pos = player.transform.position;
		Vector3 offset = new Vector3(Wrap(pos.x), 0f, Wrap(pos.z));
		if (offset == Vector3.zero) {
			return false;
		}
		CleanTeleportList();
		GameObject top = player.transform.root.gameObject;
		// The root moves only if it carries a TurtleControl; otherwise only the player moves.
		if (top.GetComponent<TurtleControl>() == null) {
			top = player;
		}
		top.transform.position += offset;
		foreach (GameObject go in teleportList) {
			// Objects under the moved root are skipped because they already moved with it.
			if (go.transform.root.gameObject != top) {
				go.transform.position += offset;
			}
		}
		if (Camera.main && Camera.main.transform.root.gameObject != top) {
			Camera.main.transform.position += offset;
		}
		Debug.Log("Teleport by " + offset);
		return true;
	}

	public static float GetMapFadeFactor(Vector3 pos)
	{
		// The factor is 1 inside and falls to 0 at the edge: at 1000 from the centre, d = 24 and
		// the factor is 24/64 = 0.375.
		float d = size - Mathf.Max(Mathf.Abs(pos.x), Mathf.Abs(pos.z));
		return Mathf.Clamp01(d / fadeDistance);
	}

	public static List<GameObject> GetNearbyTurtleList()
	{
		CleanTeleportList();
		List<GameObject> turtles = new List<GameObject>();
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		foreach (GameObject go in teleportList) {
			if (go.GetComponent<TurtleControl>() == null) {
				continue;
			}
			if (player && Vector3.Distance(go.transform.position, player.transform.position) > nearbyDistance) {
				continue;
			}
			turtles.Add(go);
		}
		return turtles;
	}

	public static int GetNearbyTurtleNb()
	{
		return GetNearbyTurtleList().Count;
	}
}
