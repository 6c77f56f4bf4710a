using UnityEngine;

public class Impact : MonoBehaviour {

	public float lifeTime = 2f;
	public float scaleSpeed = 3f;
	
	// Use this for initialization
	void Start () {
		Destroy(gameObject, lifeTime);
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		float d = scaleSpeed * Time.deltaTime;
		transform.localScale += new Vector3(d, d, d);
	}
}
