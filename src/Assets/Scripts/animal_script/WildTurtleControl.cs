/*
 * Sinks the object: two seconds after GoDown, each physics step moves it down, fades its audio
 * with depth, and destroys it below y = -2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WildTurtleControl : MonoBehaviour
{

	private GameObject mainCamera;
	private GameObject player;
	private MainCharacterControl playerScript;
	public float radius = 1.5f;
	private Animator animator;
	private GameObject trailLeft;
	private GameObject trailRight;
	private bool goDown;

	public void GoDown ()
	{
		StartCoroutine (GoDownCoroutine ());
	}

	IEnumerator GoDownCoroutine ()
	{
		yield return new WaitForSeconds (2f);
		goDown = true;
	}


	void FixedUpdate ()
	{
		if (goDown) {
			transform.position -= 0.5f * Vector3.up * Time.deltaTime;
			// Target volume is 1 at y >= 0 and 0 at y <= -1; y = -0.4 gives 0.6.
			float tmp = Mathf.Clamp (1f + transform.position.y, 0f, 1f);
			audio.volume = Mathf.Lerp (audio.volume, tmp, Time.deltaTime * 1f);
			if (transform.position.y < -2f) {
				Destroy (gameObject);
			}    
		}
	}
}
