using UnityEngine;
using System.Collections.Generic;

public class LevelEditorManager : MonoBehaviour {
	public Transform levelFbx; // if not null, link for level generation
	int nb = 0; // number for naming gameObjects

	// To store every prefab to instantiate
	Dictionary<string, GameObject> prefabList = new Dictionary<string, GameObject>();

	// Use this for initialization
	void Start() {
		// In case of a link, generate the level
		if(levelFbx != null)
			generateLevel(levelFbx.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// Load every prefab in a pseudo Dictionary
	void loadDictionary() {
		prefabList.Clear();

		// Every loaded GameObject is listed, assets and scene objects alike. When names repeat,
		// the last one found wins.
		GameObject[] prefabs = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));

		foreach(GameObject g in prefabs)
			prefabList[g.name] = g;
	}

	// Gameobject for t, search for exact match, then prefab typeroot, otherwise null
	GameObject loadSimplePrefab(Transform t, Transform parent) {
		// Only the part before the first '_' or '.' names the prefab. "ppRock_03" gives "rock",
		// and "rockroot" is tried if "rock" is missing.
		string[] splitName = t.gameObject.name.Split('_', '.');
		string name = splitName[0];

		// Remove the 'pp' in front of the name and put everything to lowercase
		name = name.Substring(2).ToLower();
		// Check if the prefab type exists in the prefab folder
		if(!prefabList.ContainsKey(name))
		{
			// Try with root suffixe (typeRoot)
			name += "root";
			// If not, return null
			if(!prefabList.ContainsKey(name))
				return null;
		}

		// Create the corresponding model
		GameObject newGo = (GameObject)Instantiate(prefabList[name]);
		newGo.transform.position = t.position;
		// Put in the right orientation
		float fixRot = Mathf.Abs(newGo.transform.rotation.x) <= 0.1f ? 90 : 0;
		// The rotation test reads the instantiated prefab's own rotation, not t's. When its
		// quaternion x is within 0.1 of zero, 90 degrees are added around x on top of t's Euler
		// angles.
		newGo.transform.rotation = Quaternion.Euler(t.rotation.eulerAngles.x + fixRot, t.rotation.eulerAngles.y, t.rotation.eulerAngles.z);
		// Scale every dimension
		newGo.transform.localScale = new Vector3(t.localScale.x, t.localScale.z, t.localScale.y);
		// Group new models in a single gameobject
		newGo.transform.parent = parent;
		// Name the new gameobject for display in the editor
		newGo.name += nb;
		// Increment the number for the next gameobject
		++nb;

		return newGo;
	}

	// Generate the level for the gameObject g (link)
	void generateLevel(GameObject g) {
		// Load prefabs into a pseudo Dictionary
		loadDictionary();

		// Store the gameobject/transform that needs to be suppressed
		List<GameObject> toSuppress = new List<GameObject>();

		// Store the gameobject/transform that needs to be put under a collider gameobject
		List<Transform> toCollider = new List<Transform>();

		// Must destroy immediately to prevent duplicate
		GameObject previous = GameObject.Find(g.name + "Generated");
		// The old group is removed before the new one is created, so Find never returns a stale
		// copy on the next run.
		DestroyImmediate(previous);

		// Store generated objects
		GameObject genObj = new GameObject(g.name + "Generated");
		// Store colliders
		GameObject collider = new GameObject(g.name + "Colliders");
		// The numeric suffixes restart at 0 for each generation.
		nb = 0;

		// For each child gameobject of g
		foreach(Transform child in g.transform) {

			string name = child.gameObject.name;

			// If preprefab (pp), search for the model
			if(name[0] == 'p' && name[1] == 'p') {
				Debug.Log("Processing " + name);
				GameObject newGo = loadSimplePrefab(child, genObj.transform);

				// Generate the children under the new model
				if(newGo != null)
				{
					// Only one level below a pp object is converted. Deeper children go away with
					// it, and children with no matching prefab are skipped.
					foreach(Transform subChild in child.gameObject.transform) {
						loadSimplePrefab(subChild, newGo.transform);
					}
				}

				// Source objects are destroyed after the loop, because removing them while
				// enumerating g.transform would disturb the iteration. A pp object is removed even
				// when no prefab matched.
				toSuppress.Add(child.gameObject);
			}

			// Else look for a keyword in the name to determine the action
			else
			{
				// Add mesh collider to the gameobject
				if(name.ToLower().Contains("collider")) {
					// The collider and norender checks are independent, so one name can trigger
					// both.
					Debug.Log("Processing " + name + "Add collider");
					child.gameObject.AddComponent(typeof(MeshCollider));
					child.gameObject.tag = "Climbable";
					// Since there can't be any rigidbody in a mesh collider group,
					// we have to put them in an external empty gameObject
					toCollider.Add(child);
				}

				// Disable rendering of a specific gameobject
				if(name.ToLower().Contains("norender"))
					child.gameObject.renderer.enabled = false;
			}
		}

		// Give parent to collider objects to put them in the colliders gameobject
		foreach(Transform child in toCollider)
			child.parent = collider.transform;

		// Suppress obsolete objects
		foreach(GameObject child in toSuppress)
			DestroyImmediate(child);
	}
}
