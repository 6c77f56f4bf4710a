/*
 * Handles items the player picks up by touch, from currency and ammo to keys, maps and equipment.
 * Start and Update give the item a random spin and remove it if it falls far below the world.
 * OnTriggerEnter shows the item through a takenItem display, plays sounds, frees its particles,
 * destroys it and saves a destroy key. It then applies an effect chosen by nameItem, writing the
 * results into SaveData. OnEnable removes items whose destroy key is already saved, and items
 * spawned by Chest have registerDestruction turned off, so they write no key.
 */
using UnityEngine;

public class PickableItem : MonoBehaviour {
	public string nameItem;
	public bool rotate;
    public bool registerDestruction = true;
    public float scaleTaken = 1.0f;

	void Start () {
		if(nameItem.ToLower().Contains("magnetite") && !nameItem.ToLower().Contains("capsule")) {
			// Magnetite pieces, but not capsules, also get a random roll of 0 or 180 degrees,
			// because the integer Random.Range(0, 2) returns 0 or 1.
			transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), Random.Range(0, 2) * 180);
		}
		else {
			transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
		}
	}

	void Update () {
		if(rotate) {
			// Turns 30 degrees per second about world up.
			transform.rotation = Quaternion.Euler(0, Time.deltaTime*30, 0) * transform.rotation;
		}
		if(transform.position.y < -2000) {
			Destroy(gameObject);
		}
	}

	void OnTriggerEnter(Collider other) {
		if(nameItem.Contains("Flower") && !SaveData.story.ContainsKey("flowers")) {
			return;
		}
		// Checking collider.enabled prevents a second pickup, since every collider on this object
		// is turned off below.
		if(Utils.GetPlayer(other.gameObject) && collider.enabled) {
			Debug.Log("trigger enter "+other.gameObject.name);
			GameObject takenI =  Utils.Instantiate(Resources.Load("Prefabs/Utils/takenItem"));
			MeshRenderer mr;
			if((mr = GetComponentInChildren<MeshRenderer>()) != null) {
				Debug.Log("create takenItem "+mr.gameObject);
				takenI.GetComponent<TakenItem>().SetMesh(mr.gameObject, scaleTaken, nameItem);
			}
			else {
				// Without a plain mesh, the skinned mesh's parent object is handed to the display
				// instead.
				GameObject m = GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
				Debug.Log("create skinned takenItem "+m);
				takenI.GetComponent<TakenItem>().SetSkinnedMesh(m.transform.parent.gameObject, scaleTaken, nameItem);
			}
			// This check runs before the "Found" key is added further down, so the chime sounds
			// only for the first item of this name.
			if(!SaveData.story.ContainsKey(nameItem+"Found")) {
				Utils.Instantiate("Prefabs/Sounds/chimeSound", transform.position, Quaternion.identity);
			}
			Utils.Instantiate("Prefabs/Sounds/magnetiteSound", transform.position, Quaternion.identity);
			foreach(Collider c in GetComponents<Collider>()) {
					c.enabled = false;
			}
			ParticleSystem p = GetComponentInChildren<ParticleSystem>();
			if(p!=null) {
				// Particles are detached and left to fade for 10 seconds instead of vanishing with
				// the item.
				p.enableEmission = false;
				p.transform.parent = null;
				Destroy (p.gameObject, 10);
			}
			// Unity destroys the object at the end of the frame, so the rest of this method still
			// runs and GetFullName still sees the object.
			Destroy (gameObject);
            if (registerDestruction)
            {
                if (!SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) { SaveData.items.Add(Utils.GetFullName(gameObject), "destroy"); }
                Debug.Log("Adding destroy key " + Utils.GetFullName(gameObject));
            }

			if(!SaveData.story.ContainsKey(nameItem+"Found")) {
                MasterManager.Get().GetComponent<DialogPlayer>().Play(nameItem);
                SaveData.story.Add(nameItem + "Found", "found");
			}
			
			if(nameItem == "magnetite") {
				SaveData.hero.money++;
			}
			
			// A map name such as "map_forest" adds the story key "forestMap".
			if(nameItem.Length >=4 && nameItem.Substring(0,4) == "map_") {
				char[] delimiterChars = {'_'};
				string[] words = nameItem.Split(delimiterChars);
				Debug.Log("Story Add " + words[1]+"Map");
				SaveData.story.Add(words[1]+"Map", "found");
			}
			
			if(nameItem == "blueMagnetite") {
				SaveData.hero.money+=10;
			}
			
			if(nameItem == "redMagnetite") {
				SaveData.hero.money+=20;
			}

			if(nameItem == "regenFruit") {
				SaveData.hero.items[(int)ItemName.RegenFruit].ammo++;
				// Ammo is capped after each increase: regen fruit and bombs at 20, apples at 10,
				// arrows and magnetic arrows at 100. For example, 98 arrows plus 5 becomes 100.
				SaveData.hero.items[(int)ItemName.RegenFruit].ammo = Mathf.Clamp(SaveData.hero.items[(int)ItemName.RegenFruit].ammo, 0, 20);
			}
			
			if(nameItem == "apple") {
				SaveData.hero.EnableItem(ItemName.Apple);
				SaveData.hero.items[(int)ItemName.Apple].ammo++;
				SaveData.hero.items[(int)ItemName.Apple].ammo = Mathf.Clamp(SaveData.hero.items[(int)ItemName.Apple].ammo, 0, 10);
			}

			if(nameItem == "arrows") {
				SaveData.hero.items[(int)ItemName.Arrow].ammo += 5;
				SaveData.hero.items[(int)ItemName.Arrow].ammo = Mathf.Clamp(SaveData.hero.items[(int)ItemName.Arrow].ammo, 0, 100);
			}
			
			if(nameItem == "bomb") {
				SaveData.hero.items[(int)ItemName.Bomb].ammo++;
				SaveData.hero.items[(int)ItemName.Bomb].ammo = Mathf.Clamp(SaveData.hero.items[(int)ItemName.Bomb].ammo, 0, 20);
			}
			
			if(nameItem == "magneticArrow") {
				SaveData.hero.items[(int)ItemName.MagneticArrow].ammo += 5;
				SaveData.hero.items[(int)ItemName.MagneticArrow].ammo = Mathf.Clamp(SaveData.hero.items[(int)ItemName.MagneticArrow].ammo, 0, 100);
			}

			if(nameItem == "bo") {
				SaveData.hero.EnableItem(ItemName.Bo);
				SaveData.controls.primary = ItemName.Bo;
			}

            if (nameItem == "slingshot")
            {
                SaveData.controls.secondary = ItemName.Stones;
            }

            if (nameItem == "link") {
				// Picking up the link spawns the reno and aeronef prefabs by path and adds link to
				// the inventory.
				Utils.Instantiate("Prefabs/Characters/reno", "zephyrIsland/frame_reno", "zephyrIslandGenerated");
                Utils.Instantiate("Prefabs/Vehicles/aeronef", "zephyrIsland/frame_aeronef", "zephyrIslandGenerated");
                SaveData.inventory.Add("link", 1);
			}
            if (nameItem == "griffonEgg") {
				SaveData.inventory.Add("egg", 1);
			}
			if(nameItem == "captainKey") {
                SaveData.inventory.Add("captainKey", 1);
			}
            if (nameItem == "robotKey")
            {
                SaveData.inventory.Add("robotKey", 1);
            }
            if (nameItem == "robotKey2")
            {
                SaveData.inventory.Add("robotKey2", 1);
            }
            if (nameItem == "magnetiteCapsule")
            {
                // Magnetite capsules are counted, starting at 1 for the first one.
                if (!SaveData.inventory.ContainsKey(nameItem))
                {
                    SaveData.inventory[nameItem] = 1;
                }
                else
                {
                    SaveData.inventory[nameItem]++;
                }
            }
		}
	}

	void OnEnable() {
		if(SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
			Destroy(gameObject);
		}
	}
}
