/*
 * Opens a chest once, spawns its loot and saves the chest as opened in SaveData.items under the
 * object's full name. Open starts the OpenChest coroutine. It freezes player input and sets the
 * game's pause flag, plays the chest animation, waits waitTime, then spawns a prefab at the
 * player's position, chosen by the loot string. Input comes back one frame after the chest is
 * marked opened. OnEnable reads the same save key, so a chest opened earlier shows its animation
 * and ignores later Open calls.
 */
using UnityEngine;
using System.Collections;

public class Chest : MonoBehaviour {
    GameObject player;
	bool isOpened;
	bool isOpening;
	public string loot = string.Empty;
	public string key=string.Empty;

	public string anim = string.Empty;
	public float animSpeed = 1f;
    public float waitTime = 1f;

   
	/// <summary>
	/// A chest that is still animating also counts as opened, so callers treat it as used from the
	/// moment the coroutine starts.
	/// </summary>
	public bool IsOpened() {
		return isOpened || isOpening;
	}

	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");
	}
	
	// Update is called once per frame
	void Update () {
		// The player is looked up again each frame while missing, because OpenChest uses it
		// without a null check.
		if(player == null) {
			player = GameObject.FindGameObjectWithTag("Player");
		}
	}

	public void Open() {
		if(loot == null || loot == string.Empty || isOpened) { return; }
		StartCoroutine( OpenChest());
	}

	IEnumerator OpenChest() {
		player.GetComponent<MainCharacterControl>().enableInput = false;
		MasterManager.Get().pause = true;
		isOpening = true;

		Animation a = GetComponentInChildren<Animation>();
		// With no clip name set, the Animation component's default clip is used and stored in
		// anim.
		if(anim == string.Empty) {
			anim = a.clip.name;
		}
		a.Play(anim);
		a[anim].speed = animSpeed;
		yield return new WaitForSeconds(waitTime);
	
		char[] delimiterChars = {'_', '.'};
		// Only the first token picks the prefab; for example "magnetite_3" splits into "magnetite"
		// and "3" and spawns magnetiteRoot. A first token that matches none of the names below
		// leaves go null, and nothing is spawned.
		string[] words = loot.Split(delimiterChars);
		Debug.Log("Open "+string.Join(" ", words));
		
		GameObject go = null;
		if(words[0] == "magnetite") {
			go = Utils.Instantiate(Resources.Load("Prefabs/Items/magnetiteRoot"), player.transform.position, Quaternion.identity);
		}
		if(words[0] == "blueMagnetite") {
			go = Utils.Instantiate(Resources.Load("Prefabs/Items/blueMagnetite"), player.transform.position, Quaternion.identity);
		}
		if(words[0] == "redMagnetite") {
			go = Utils.Instantiate(Resources.Load("Prefabs/Items/redMagnetite"), player.transform.position, Quaternion.identity);
		}
		
		if(words[0] == "captainKey") {
			go = Utils.Instantiate(Resources.Load("Prefabs/Items/captainKey"), player.transform.position, Quaternion.identity);
		}
		if(words[0] == "boItem") {
			go = Utils.Instantiate(Resources.Load("Prefabs/Items/boItem"), player.transform.position, Quaternion.identity);
		}

		// The spawned item skips writing its own destroy key to SaveData.items, so the chest's
		// "opened" entry is the only one saved, and the item's mesh is hidden while it sits on the
		// player.
		if(go) {
			go.GetComponent<PickableItem>().registerDestruction = false;
			go.GetComponentInChildren<MeshRenderer>().enabled=false;
		}
		SaveData.items.Add(Utils.GetFullName(gameObject), "opened");
		Debug.Log("ITEEEEEEEEEEEEEEEMMMM  Add "+Utils.GetFullName(gameObject));
		isOpened = true;
		isOpening = false;

		yield return null;
		player.GetComponent<MainCharacterControl>().enableInput = true;
		MasterManager.Get().pause = false;


	}

	void OnEnable() {
		if(SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
			Debug.Log("ITEEEEEEEEEEEEEEEMMMM  HAAAAAAAAAAS "+Utils.GetFullName(gameObject));
			// The animation plays only if this component has not already marked itself opened, so
			// re-enabling the chest does not replay it.
			if(!isOpened)
				GetComponentInChildren<Animation>().Play();
			isOpened=true;
		}
	}

}
