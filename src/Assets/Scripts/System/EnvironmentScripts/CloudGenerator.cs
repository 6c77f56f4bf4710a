/*
 * Spawns nbClouds copies of the cloud prefab at start and parents them here, so each CloudControl
 * takes its height from this object. It also passes down the scale and speed factors.
 */
using UnityEngine;

public class CloudGenerator : MonoBehaviour {

	public GameObject cloud;
	public int nbClouds = 500;
	public float scaleFactor = 1f;
	public float speedFactor = 1f;

	// Use this for initialization
	void Start () {
		for(int i=0; i<nbClouds; i++) {
			GameObject c = (GameObject) GameObject.Instantiate(cloud, Vector3.zero, Quaternion.identity);
			c.transform.parent = transform;

			CloudControl cc = c.GetComponent<CloudControl>();
			cc.scaleFactor = scaleFactor;
			cc.speedFactor = speedFactor;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
