/*
 * Keeps a cloud on a circle around a target, by default the main camera. Each frame it advances a
 * random yaw, places the cloud radius units behind that heading at its parent's height, faces it
 * toward the target and rolls it by a random angle.
 */
using UnityEngine;

public class CloudControl : MonoBehaviour {

	public Transform target;
	
	private float ry;
	private float rz;
	private float speedInit = 0.2f;
	private float scaleInit = 1f;
	public float scaleFactor = 1f;
	public float speedFactor = 1f;
	private float radius = 4300f;

	// Use this for initialization
	void Start () {
		speedInit = Random.Range(0.02f, 1f);
		radius = 2000f;
		ry = Random.Range(0f, 360f);
		rz = Random.Range(0f, 360f);
		scaleInit = Random.Range(300f, 600f);
		if (target == null && Camera.main) {
			target = Camera.main.transform;
		}

		string path = "Materials/clouds" + UnityEngine.Random.Range(2, 5);
		GetComponentInChildren<MeshRenderer>().sharedMaterial = (Material) Resources.Load(path);
	}
	
	// Update is called once per frame
	void Update () {
		if (!target) {
			Start();
		}
		if (!target) {
			return;
		}

		transform.localScale = new Vector3(scaleInit * scaleFactor, scaleInit * scaleFactor, scaleInit * scaleFactor);
		
		ry += speedInit * speedFactor * Time.deltaTime;
		transform.rotation = Quaternion.Euler(0f, ry, 0f);
		// Only yaw is set before this, so stepping back along forward keeps the cloud 2000 units
		// out horizontally. For example, ry 90 puts it 2000 units along negative x from the
		// target.
		transform.position = new Vector3(target.position.x, transform.parent.position.y, target.position.z) + radius * - transform.forward;
		
		transform.LookAt(target);
		transform.rotation *= Quaternion.Euler(0f, 0f, rz);
	}
}
