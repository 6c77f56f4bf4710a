using UnityEngine;

/* The sitting eagle rests at its place and looks around
* It stares at the player when he comes close
* and attacks him when he is too close
*/


public class SittingEagleControl : MonoBehaviour {
	public GameObject impact; // the hit particle effect when the player is too close
	private GameObject player; // the player the eagle will aim at
	private float lastAttackTime; // the last time of attack: to make one attack every attackPeriod
	private Animation anim; // the animation of the eagle
	// Use this for initialization
	public float radius = 6; // the maximum distance at which the eagle will detect a player
	public float attackPeriod = 2; // the attack period of the eagle
	private bool playerWasNear = false; // just stores the last state of the player
	private float lastAnimStart; // the last animation the eagle played
	private float animLength; // the time of the animation
	private Quaternion originalRotation; // the original rotation of the eagle, after 
	// an initial random rotation.
	void Start () {
		// finds the player
		player = GameObject.FindGameObjectWithTag("Player");
		// resets the last attack time
		lastAttackTime = Time.time-attackPeriod;
		transform.rotation = Quaternion.Euler(0,Random.Range(0,360),0);
		originalRotation = transform.rotation; // this is kind of the resting position
		// once the orientation as been set, the original rotation can be set
		// has nothing to do with frame by frame rotation and the eagle
		// will slerp back to its original rotation from time to time,
		// but this rotation hasn't been computed as it was initilalized when starting
		anim = GetComponentInChildren<Animation>();
		anim["eagle_002_unfoldWings_1_60"].speed = 2;
		lastAnimStart = Time.time;
		animLength = anim.clip.length;

		
	}

	void IsPlayerVisibleFrom(Vector3 pos){
	}
	void IdleAnimationControl(){
		// random animation 
		float rand = Random.Range(0f,1f);
		// makes the eagle look around more or less randomly
		float lookPeriod = 5;
		// sleeping ? noooo don't :D 
		if(Time.time > lastAnimStart+animLength){
			// every cycle varies a little bit for FX reasons, and then has to remain slow
			anim["eagle_001_restIdle_1_75"].speed+=Random.Range(-0.1f,0.1f);
			anim["eagle_001_restIdle_1_75"].speed = Mathf.Clamp(anim["eagle_001_restIdle_1_75"].speed,0.1f,1);
			anim.CrossFade("eagle_001_restIdle_1_75");
			animLength = Random.Range(1f,5f); 
			lastAnimStart = Time.time;
		}
		if(rand < Time.deltaTime/lookPeriod){
			anim.Blend("eagle_004_lookAround_1_95");
		}
		// slerps back to the original rotation
		transform.rotation = Quaternion.Slerp(transform.rotation, originalRotation, 0.05f);
	}
	void StareAnimationControl(){
		// plays the stare animation (and nothing else)
		// the last statement is in the FixedUpdate method
		if(Time.time > lastAnimStart + animLength){
			anim.CrossFade("eagle_006_stare_1_10");
			animLength = anim["eagle_006_stare_1_10"].length;
			lastAnimStart = Time.time;
		}
	}
	// Should be checked every frame because the player can't be far away
	void FixedUpdate(){
		// if player is null, try to find him
		if(!player)
			player = GameObject.FindGameObjectWithTag("Player");
		// out if it's still null: thus has a problem
		if(!player) return;
		// gets the distance to the player by creating vector according to y axis and to x and z axis
		// this is done for the detection of the radius: projecting sphere to a circle
		Vector3 targetPos = player.transform.position-transform.position;// - distance to the player's toe :D
		Vector3 targetPosXZ = new Vector3(targetPos.x,0,targetPos.z); // the same without the y component
		Vector3 distance = targetPos;
		Vector3 distanceXZ = targetPosXZ;
		// get the distance
		float length = distance.magnitude;
		// get the normalized distance (we need a vector, not a distance)
		distanceXZ.Normalize();
		
		// detection variable: set to true if the player can be detected
		// is basically a "reset" of some variables when detection is false
		if(length > radius || player.transform.position.y < transform.position.y-1){
			playerWasNear = false;
			IdleAnimationControl();
			return;
		}
		// here the detection has been succeeded: can be moved to a new method
		StareAnimationControl();
		// bases the eagle move on the x and z rotation: that makes it eagle move smoothly
		// gets the rotation from the eagle to the player's position
		Quaternion desiredRotation = Quaternion.LookRotation(distanceXZ);
		// slerps the eagle rotation to the player
		transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, 0.15f);
		if(!playerWasNear && !anim.IsPlaying("eagle_002_unfoldWings_1_60")){
			anim.CrossFade("eagle_002_unfoldWings_1_60");
			// keeps track of this animation: usefull for futur uses
			lastAnimStart = Time.time;
			// 0.2s correction to make them look better synced
			animLength = anim["eagle_002_unfoldWings_1_60"].length/anim["eagle_002_unfoldWings_1_60"].speed - 0.2f;
			// the script is automatically attached to the object. It changes the sound to make it look less synthetic
			GetComponent<SoundVariation>().ReInitVolumeAndPitch();
			audio.Play();
		}
		
		playerWasNear = true;
		
		if(length < 2){
			// it's time to attack when the player is too close
			//Create an impact and attack animate EAGLE ATTACK!
			if(Time.time >= lastAttackTime+attackPeriod){
				// creates the impact effect
				Utils.Instantiate(impact,transform.position+distanceXZ*1.5f,Quaternion.identity); // puts the pos a little forward (to prevent player from being inside)
				// plays the attack animation
				anim.CrossFade("eagle_007_attack_1_20",0.1f);
				// remember the time, for the next attack
				lastAnimStart = Time.time;
				animLength = 0.2f;
				// plays the attack sound FX
				transform.Find("attackSound").audio.Play();
				lastAttackTime = Time.time;
				// asks the player to give some impulsion away from the eagle
				player.GetComponent<MainCharacterControl>().SetEjectState(distanceXZ*4,true);
			}
			
		}
		
	}
	
}
