/*
 * Bobs the object along a sine wave of the given amplitude, around y 0 or around its starting
 * height when zeroAltitude is false. A random phase and an optional random yaw keep instances out
 * of step with each other.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour {
	float offset;
	float origin;

	public float amplitude = 0.5f;
	public bool randomOrientation = true;
	public bool zeroAltitude = true;

	void Start () {
		offset = Random.Range(-Mathf.PI, Mathf.PI);
		if(randomOrientation) {
			transform.rotation = Quaternion.Euler(Vector3.up * Random.Range(-180f, 180f));
		}
		if(!zeroAltitude) 
			origin = transform.position.y;

	}
	
	void FixedUpdate () {
		transform.position = new Vector3(transform.position.x, origin + amplitude *Mathf.Sin (Time.time + offset), transform.position.z) ;
	}
}
