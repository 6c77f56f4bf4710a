/*
 * Handles flowers and paintings the player walks into; each kind is ignored until its story flag
 * ("flowers" or "paintings") exists. On pickup it hands its mesh to a takenItem display, plays a
 * sound, disables its colliders and saves a destroy key under its full name. It also updates the
 * flower count or painting record, pays money and posts a notification. OnEnable removes items
 * whose key is already saved.
 */
using UnityEngine;

public class CollectibleItem : MonoBehaviour {
	public string nameItem;
	public enum CollectibleType {
		Flower,
		Painting,
	}
	public CollectibleType type;
	public int money;
    public bool registerDestruction = true;
    public float scaleTaken = 1.0f;

	void OnTriggerEnter(Collider other) {
		if(type == CollectibleType.Flower &&!SaveData.story.ContainsKey("flowers")) {
			return;
		}
		if(type == CollectibleType.Painting && !SaveData.story.ContainsKey("paintings")) {
			return;
		}

		// Checking collider.enabled stops a second trigger from collecting the item again during
		// the up to 10 seconds before the object is destroyed.
		if(Utils.GetPlayer(other.gameObject) && collider.enabled) {
			Debug.Log("trigger enter "+other.gameObject.name);
			GameObject takenI =  Utils.Instantiate(Resources.Load("Prefabs/Utils/takenItem"));
			{
				GameObject mesh = GetComponentInChildren<MeshRenderer>().gameObject;
				Debug.Log("create takenItem "+mesh);
				takenI.GetComponent<TakenItem>().SetMesh(mesh, scaleTaken, string.Empty);
			}
			Utils.Instantiate("Prefabs/Sounds/magnetiteSound", transform.position, Quaternion.identity);
			foreach(Collider c in GetComponents<Collider>()) {
				c.enabled = false;
			}

			Destroy (gameObject, 10);
            if (registerDestruction)
            {
                if (!SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) { SaveData.items.Add(Utils.GetFullName(gameObject), "destroy"); }
                Debug.Log("Adding destroy key " + Utils.GetFullName(gameObject));
            }

			if(type == CollectibleType.Flower) {
				// Dialog plays only for the first flower of a given name; later ones just raise
				// its count.
				if(!SaveData.flowers.ContainsKey(nameItem)) {
					MasterManager.Get().GetComponent<DialogPlayer>().Play(nameItem, true);
					SaveData.flowers.Add(nameItem, 1);
				}
				else {
					SaveData.flowers[nameItem]++;
				}
			}
			else if (type == CollectibleType.Painting) {
				if(!SaveData.paintings.ContainsKey(nameItem)) {
					MasterManager.Get().GetComponent<DialogPlayer>().Play(nameItem, true);
					SaveData.paintings.Add(nameItem, "collected");
				}
			}
			
			SaveData.hero.money += money;
			
			// The sign text comes out as " +5" for 5, " 0" for 0 and " -3" for -3, because a
			// negative number already prints its own minus.
			NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("money") + (money>0?" +":" ")  +money.ToString());

		}
	}

	void OnEnable() {
		if(SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
			Destroy(gameObject);
		}
	}
}
