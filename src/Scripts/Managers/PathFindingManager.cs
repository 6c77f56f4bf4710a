/*
 * Preloads the navigation graph files listed in a Resources text file, then deserializes one into
 * the active A* pathfinder when a level asks for it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFindingManager : MonoBehaviour {

	/// <summary>
	/// Keyed by each line of the graph list, so a key must match the level name later passed in
	/// plus "Graph".
	/// </summary>
	Dictionary<string,TextAsset> graphs = new Dictionary<string, TextAsset>();

	public static PathFindingManager Get() {
		GameObject go = GameObject.FindGameObjectWithTag("PathFindingManager");
		if (go == null) {
			go = (GameObject)Instantiate(Resources.Load ("Prefabs/Utils/Managers/pathFindingManager"));
		}
		return go.GetComponent<PathFindingManager>();
	}

	void Awake() {
		TextAsset graphList = (TextAsset)Resources.Load ("NavGraphs/graphList");
		List<string> ls = new List<string>(graphList.text.Split(new char[] {'\n'}));

		for(int i = 0; i < ls.Count; i++) {
			// Blank lines, such as the one a trailing newline leaves, are skipped.
			if(ls[i] == string.Empty) {
				continue;
			}
			
			Debug.Log("Checking graph list "+ls[i]);
			TextAsset graph = (TextAsset)Resources.Load ("NavGraphs/"+ls[i]);
			if(graph != null) {
				// Dictionary.Add throws on a repeated name, so each name may appear only once in
				// the list.
				graphs.Add(ls[i], graph);
			}
			else {
				Debug.LogError("Impossible to load graph "+ls[i]);
			}
		}
	}

	public void LoadLevelGraph(string name) {
		Debug.Log("Loading NavGraph " + name + "Graph");

		float t = Time.realtimeSinceStartup;
		// For a level named forest the key looked up is forestGraph; a missing key only logs and
		// loads nothing.
		if(graphs.ContainsKey(name+"Graph")) {
			AstarPath.active.astarData.DeserializeGraphs(graphs[name+"Graph"].bytes);
		}
		else {
			Debug.Log("No GRAPH!!!");
		}
		Debug.Log("Graphs loaded in "+(Time.realtimeSinceStartup-t).ToString("f3") + " s ");
	}

	private void
	LoadLevelAdditive(string levelToLoad)
	{
		StartCoroutine (LoadLevelCoroutine (levelToLoad));
	}

	private IEnumerator
	LoadLevelCoroutine(string levelToLoad)
	{
		Debug.Log ("LoadLevelCoroutine " + levelToLoad);
		AsyncOperation op = Application.LoadLevelAdditiveAsync (levelToLoad);
		yield return op;
	}

	/// <summary>
	/// Turns the Ia component on or off for the named object's direct children tagged Guard; deeper
	/// descendants are not visited.
	/// </summary>
	private void SetActiveAgentOnLevel(string level, bool active) {
		GameObject lvl = GameObject.Find(level);
		int n = lvl.transform.childCount;
		for(int i = 0; i < n; ++i) {
			Transform t = lvl.transform.GetChild (i);
			if(t.tag == "Guard") {
				t.GetComponent<Ia>().enabled = active;
			}
		}
	}

	void Update () {

	}
}
