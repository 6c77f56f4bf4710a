/*
 * A hit of at least minPower spawns the explosion, drops an item, destroys the object and records
 * its full name in SaveData.items, while a weaker hit spawns only the impact effect. Any recorded
 * object destroys itself again when enabled.
 */
using UnityEngine;

public class Breakable : MonoBehaviour {
	public float minPower;
	public GameObject explosion, impact;
	public void Damage(float power) {
		if (power >= minPower) {
			if(explosion != null)
				Utils.Instantiate(explosion, transform.position, transform.rotation);
			Utils.GenerateItem(transform.position);
			Destroy(gameObject);
			SaveData.items[Utils.GetFullName(gameObject)] = "destroy";
			Debug.Log("Adding destroy key "+Utils.GetFullName(gameObject));
		}
		else {
			if(impact != null)
				Utils.Instantiate(impact, transform.position, transform.rotation);
		}
	}
	void Start () {
	
	}

	void OnEnable() {
		if(SaveData.items.ContainsKey(Utils.GetFullName(gameObject))) {
			Destroy(gameObject);
		}
	}
}
