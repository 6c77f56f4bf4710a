/*
 * Drives a boat each physics step: it turns toward the camera's horizontal facing and eases its
 * speed toward a goal set by vertical input and the Jump boost. It moves along its own flattened
 * forward and sets the emission of its child particle systems from input and speed.
 */
using UnityEngine;

public class BoatControl : MonoBehaviour {

	private GameObject mainCamera;
	private Component[] particleComponents;
	private float currentSpeed;
	private float speedGoal;
	private Vector3 speedDirection = Vector3.zero;

	// Use this for initialization
	void Start () {
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		particleComponents = GetComponentsInChildren<ParticleSystem>();

	}
	
	void FixedUpdate () {
		// The goal speed is 15 while any vertical input is held, or 30 with Jump; pulling back
		// also counts as input, so it never reverses the boat.
		float boost = 15f;
		if(Input.GetButton("Jump")) {
			boost = 30f;
		}
		float inputVertikal = Input.GetAxisRaw("Vertical");


		if(inputVertikal == 0) {
			speedGoal = 0f;
		}else{
			speedGoal = boost;
		}
		Vector3 forward;
		forward = new Vector3(mainCamera.transform.forward.x, 0, mainCamera.transform.forward.z);
		this.transform.rotation = Quaternion.Slerp(this.transform.rotation,  Quaternion.LookRotation(forward), 0.1f);

			Vector3 direction = new Vector3(this.transform.forward.x, 0, this.transform.forward.z);
			direction.Normalize();

		//max speed near max speed
		if(currentSpeed < speedGoal) {
			// Speeding up closes 10% of the gap per step and slowing down only 2%: going from 0
			// toward 15, the first step gives 1.5.
			currentSpeed = currentSpeed+(speedGoal - currentSpeed)*0.1f;
		}else{
			currentSpeed = currentSpeed+(speedGoal - currentSpeed)*0.02f;
		}

		speedDirection = direction*Time.deltaTime*currentSpeed;
		transform.position += speedDirection;


		//Particles
		foreach(ParticleSystem p in particleComponents) {
			// The wake emits between 2 and 12 depending on input; every other system emits 60 plus
			// 20 per unit of speed, e.g. 660 at speed 30.
			if(p.gameObject.name == "wakeParticles") {
				p.emissionRate = Mathf.Abs(inputVertikal)*10f+2f;
			}else{
				p.emissionRate = Mathf.Abs(currentSpeed)*20f+60f;
			}
		}

	
	}
}
