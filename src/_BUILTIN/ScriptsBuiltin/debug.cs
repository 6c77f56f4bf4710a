/*
 * Moves this CharacterController under gravity alone. Vertical speed resets on the ground and
 * builds up while airborne, and horizontal motion is always zero.
 */
using UnityEngine;

public class debug : MonoBehaviour {
	
	CharacterController controller;
	private Vector3 moveDirection = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		Debug.Log("Box Bounce " + collider.material.bounciness + " " + collider.material.bounceCombine);
		controller = GetComponent<CharacterController>();
	}
	
	// Update is called once per frame
	void Update () {
		if (controller.isGrounded) 
		{
			moveDirection = new Vector3(0, 0, 0);
		}
		else 
		{	
			moveDirection = new Vector3(0, moveDirection.y, 0);
		}
		// Gravity is added even after the grounded reset, so Move still pushes the controller down
		// slightly on each grounded frame.
		moveDirection += Physics.gravity * Time.deltaTime;
		controller.Move(moveDirection * Time.deltaTime); 
	}
}
