/*
 * Runs an expanding lava ring. It grows evenly, stays at most maxHeight above its starting height,
 * sinks and destroys itself once past maxScale, and scrolls its material's _Offset. A ring of
 * trigger capsules hurts the hero on contact.
 */
using UnityEngine;

public class LavaWave : MonoBehaviour {
	public float scaleSpeed = 3;
	public float maxHeight = 1;
	public float maxScale=20;
	public float speedDown;

	GameObject capsule;
	float yRef;

	Material material;
	Vector4 offset = Vector4.zero;
	Vector4 offsetMove;
	public bool damage = true;

	void Start () {
		material = GetComponentInChildren<MeshRenderer>().material;
		offset = new Vector4(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
		offsetMove = new Vector4(10, 17, 0, -20) * -0.005f;
		yRef = transform.position.y;
		// Twelve capsules are placed every 30 degrees, 0.95 units along the rotated forward axis,
		// and parented so they scale with the wave. The capsule field keeps only the last one,
		// which Update uses to measure height.
		int n = 12;
		for (int i = 0 ; i<n ;i ++ ) {
			capsule = new GameObject();
			CapsuleCollider coll = capsule.AddComponent<CapsuleCollider>();
			coll.direction = 0;
			coll.radius = 0.18f;
			coll.height = 0.8f;
			coll.isTrigger = true;
			Quaternion q =  Quaternion.Euler(0, 360f * i / n, 0);
			capsule.transform.position = transform.position + q * transform.forward * 0.95f
				- Vector3.up * 0.06f;
			capsule.transform.rotation = q;
			capsule.transform.parent = transform;
		}
	}
	
	// Update is called once per frame
	void Update () {
		transform.localScale += Vector3.one * scaleSpeed * Time.deltaTime;
		// Pushes the whole wave down by however far the capsule top rises above yRef + maxHeight,
		// which caps its height while it grows.
		if(capsule.collider.bounds.max.y > yRef + maxHeight) {
			transform.position -= Vector3.up * (capsule.collider.bounds.max.y - yRef - maxHeight);
		}
		if(transform.localScale.x > maxScale) {
			transform.position -= Vector3.up * Mathf.Abs(speedDown) * Time.deltaTime;
			// The wave is destroyed once the measured capsule has sunk fully below the starting
			// height.
			if(capsule.collider.bounds.max.y < yRef) {
				Destroy(gameObject);
			}
		}
		
		offset += offsetMove * Time.deltaTime;
		material.SetVector("_Offset", offset);
	}

	void OnDestroy() {
		// Reading .material in Start made a per-object copy of the material, and that copy is
		// freed here.
		Destroy(material);
	}

	void OnTriggerEnter(Collider c) {
		if(c.name != "heroCollider" || !damage)
			return;
		Vector3 dist = (c.transform.position - transform.position).normalized;
		// Knockback points from the wave's centre to the hero and is scaled to a length of 5.
		Utils.GetPlayer(c.gameObject).GetComponent<MainCharacterControl>().Damage(1, dist*5f, Time.frameCount/60, "lavaWave");
	}
}
