/*
 * Animates a water ripple that lives for delay seconds. It starts at half scale with a random yaw,
 * then each frame fades its waterRipples child, spins at a random rate and widens on x and z only.
 */
using UnityEngine;

public class RippleControl : MonoBehaviour {

	public float delay = 0;
	public float scaleSpeed = 1f;

	GameObject mesh;
	float rotationSpeed;
	float angle;
	
	// Use this for initialization
	void Start () {
		Destroy(gameObject, delay);
		rotationSpeed = Random.Range(-60f, 60f);
		angle = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(0, angle, 0);
		transform.localScale = Vector3.one * 0.5f;

		// ripple
		mesh = transform.Find("waterRipples").gameObject;
		mesh.renderer.material.color = new Vector4(1f, 1f, 1f, 1f);
	}
	
	// Update is called once per frame
	void Update () {
		Color c = mesh.renderer.material.color;
		// Alpha drops by 1 every delay seconds, reaching zero as the object is destroyed. For
		// example, delay 2 removes 0.5 per second.
		c.a -= Time.deltaTime / delay;
		mesh.renderer.material.color = c;

		angle += rotationSpeed * Time.deltaTime;
		transform.rotation = Quaternion.Euler(0, angle, 0);
		
		transform.localScale += scaleSpeed * Time.deltaTime * new Vector3(1f, 0, 1f);
	}

	void OnDestroy() {
		if (mesh != null) {
			// Destroys the child's renderer material together with the ripple.
			Destroy(mesh.renderer.material);
		}
	}
}
