/*
 * Moves a sea turtle on the water plane at height zero. While the player is in Turtle state, every
 * turtle steers from camera-relative input; a sphere cast stops it at obstacles or lets it smash
 * floating crates. The one the player rides, detected by a MainCharacterControl among its
 * children, randomly spawns up to five nearby turtles. The others eventually sink. Sinking is
 * latched in goDown, after which the turtle drops, fades its audio and destroys itself below -2.
 * Particles spawned at speed and new turtles are registered with TeleportUtils, and Teleport
 * shifts the turtle while rebuilding its water trails.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurtleControl : MonoBehaviour
{

	private Vector3 moveDirection = Vector3.zero;
	private GameObject mainCamera;
	private GameObject player;
	private Animator playerAnimator;
	private float smoothOrientSpeed = 0.2f;
	private MainCharacterControl playerScript;
	/// <summary>
	/// Radius of the sphere cast that detects obstacles.
	/// </summary>
	public float radius = 1.5f;
	private Animator animator;
	private GameObject trailLeft;
	private GameObject trailRight;
	/// <summary>
	/// Once true it stays true: the turtle sinks and is destroyed.
	/// </summary>
	private bool goDown;

	public Vector3 GetMoveDirection ()
	{
		return moveDirection;
	}

	void CreateTrails ()
	{
		// Each trail is parented with zero offset to the trail bone of one arm.
		trailLeft = (GameObject)(Instantiate (Resources.Load ("Prefabs/Effects/waterTrail")));
		trailLeft.transform.parent = transform.Find ("turtle/turtleArmature/root/arm1_l/arm2_l/arm3_l/armTrail_l");
		trailLeft.transform.localPosition = Vector3.zero;

		trailRight = (GameObject)(Instantiate (Resources.Load ("Prefabs/Effects/waterTrail")));
		trailRight.transform.parent = transform.Find ("turtle/turtleArmature/root/arm1_r/arm2_r/arm3_r/armTrail_r");
		trailRight.transform.localPosition = Vector3.zero;
	}

	void Awake ()
	{
		mainCamera = GameObject.FindGameObjectWithTag ("MainCamera");
		player = GameObject.FindGameObjectWithTag ("Player");
		playerScript = player.GetComponent<MainCharacterControl> ();
		playerAnimator = player.GetComponentInChildren<Animator> ();
		animator = GetComponentInChildren<Animator> ();
		CreateTrails ();
	}


	public static bool IsSpawnable (Vector3 position)
	{
		List<GameObject> nearbyList = TeleportUtils.GetNearbyTurtleList ();
		for (int i = 0; i<nearbyList.Count; i++) {
			// Only horizontal positions are compared: a spawn is refused within 5 units of a
			// nearby turtle, or if a turtleMoveMask collider lies within 2 units of the point at
			// height zero.
			if (Vector3.Distance (nearbyList [i].transform.position - nearbyList [i].transform.position.y * Vector3.up, position - position.y * Vector3.up) < 5f) {
				return false;
			}
		}
		return !Physics.CheckSphere (new Vector3 (position.x, 0f, position.z), 2f, Utils.turtleMoveMask);
	}

	bool IsNearLevel (Vector3 pos)
	{
		GameObject[] loadingzones = GameObject.FindGameObjectsWithTag ("LoadingZone");
		foreach (GameObject g in loadingzones) {
			// True if the point is inside any loading zone's activation area.
			if (LoadingZone.IsInActivationZone (pos, g)) {
				return true;
			}
		}
		return false;
	}

	Vector3 GetDirectionFromCamera (float vertical, float horizontal)
	{
		Vector3 forward = new Vector3 (mainCamera.transform.forward.x, 0f, mainCamera.transform.forward.z);
		forward.Normalize ();
		Vector3 right = new Vector3 (mainCamera.transform.right.x, 0f, mainCamera.transform.right.z);
		right.Normalize ();
		Vector3 direction = vertical * forward + horizontal * right;
		// Clamped to length 1 only when longer: a full diagonal (1,1) would have length √2, while
		// half-stick input keeps its smaller speed.
		if (direction.sqrMagnitude > 1) {
			direction.Normalize ();
		}
		return direction;
	}

	void CharacterSmoothOrient (Vector3 direction)
	{

		direction.Normalize ();
		// Turns 20% toward the input each step, and zero input keeps the heading; pitch and roll
		// are then dropped, leaving only yaw.
		if (direction.x != 0f || direction.z != 0f) {
			Quaternion characterOrient;
			characterOrient = new Quaternion ();
			characterOrient.SetLookRotation (direction);
			transform.rotation = Quaternion.Slerp (transform.rotation, characterOrient, smoothOrientSpeed);
		}

		Vector3 yawVector = transform.rotation.eulerAngles;
		Quaternion orientation = Quaternion.Euler (0f, yawVector.y, 0f); 
		transform.rotation = orientation;

	}

	void ExplodeCrate (GameObject g)
	{
		Utils.Instantiate ("Prefabs/Effects/Particles/Water/turtleWaterSplashDroplets", transform.position, Quaternion.identity);
		Utils.Instantiate ("Prefabs/Effects/Particles/Explosion/plankExplosion", transform.position - transform.position.y * Vector3.up, Quaternion.identity);
		// Camera shake at half the strength of an obstacle hit, scaled by distance to the camera.
		Camera.main.GetComponent<MouseCameraControl> ().SetBuzz (0.5f * Utils.PowerFromDistanceToCam (30f, transform.position), 0.5f);
		Destroy (g);
	}

	void FixedUpdate ()
	{

		bool isInGround = (GetComponentInChildren<MainCharacterControl> () != null); // cheking if this is a converted turtle
		// The player leaving Turtle state sinks every turtle, ridden or not.
		if (playerScript.GetState () != MainCharacterControl.State.Turtle || goDown) {
			goDown = true;
		}

		Vector3 direction = GetDirectionFromCamera (Input.GetAxis ("Vertical"), Input.GetAxis ("Horizontal"));
		// Input is ignored outside running, normal gameplay.
		if (GameManager.GetGameState () != GameManager.GameState.Running || GameManager.GetInGameState () != GameManager.InGameState.Normal) {
			direction = Vector3.zero;
		}
		if (playerScript.GetState () != MainCharacterControl.State.Turtle) {
			direction = Vector3.zero;
		}

		// Speed is 15 when cruising, or 40 with Jump or Block unless the player is aiming.
		float wantedSpeed = 15f;
		if (Input.GetButton ("Jump") || Input.GetButton ("Block")) {
			if (playerAnimator.GetInteger ("IsAimingNb") == 0) {
				wantedSpeed = 40f;
			}
		}
		// Velocity eases toward the target by 3·dt of the gap per step.
		moveDirection = Vector3.Lerp (moveDirection, wantedSpeed * direction, Time.deltaTime * 3f);

		CharacterSmoothOrient (direction);

		Vector3 positionSphereCast = new Vector3 (transform.position.x, 0f, transform.position.z);
		RaycastHit hitCollider;
		// The cast starts at height zero and runs along the velocity for this step's travel
		// distance.
		bool collision = Physics.SphereCast (positionSphereCast, radius, moveDirection, out hitCollider, moveDirection.magnitude * Time.deltaTime, Utils.turtleMoveMask);

		//stop if hit something...
		if (collision) {
			// Floating crates are smashed without stopping, and a ridden turtle drops a magnetite
			// root at the player.
			if (hitCollider.collider.tag == "MovingPlatform" && hitCollider.collider.name.Contains ("floating")) {
				ExplodeCrate (hitCollider.collider.gameObject);
				//magnetite !
				if (isInGround) {
					Utils.Instantiate (Resources.Load ("Prefabs/Items/magnetiteRoot"), player.transform.position, Quaternion.identity);
				}
			} else {
				// Any other hit stops the turtle, and a turtle nobody rides starts sinking.
				if (!isInGround) {
					goDown = true;
				}
				// Impact effects only play above speed 5.
				if (moveDirection.magnitude > 5f) {
					Utils.Instantiate ("Prefabs/Effects/Particles/Water/turtleWaterSplashDroplets", transform.position, Quaternion.identity);
					Camera.main.GetComponent<MouseCameraControl> ().SetBuzz (Utils.PowerFromDistanceToCam (30f, transform.position), 0.5f);
					GameObject soundEcho = Utils.Instantiate (Resources.Load ("Prefabs/Utils/SoundEcho"), transform.position, Quaternion.identity);
					soundEcho.GetComponent<SoundEcho> ().radius = 50f;
				}
				moveDirection = Vector3.zero;
			}
		}

		transform.position += moveDirection * Time.deltaTime;

		positionSphereCast = new Vector3 (transform.position.x, 0f, transform.position.z);
		// Above speed 20 the FOV widens to 85, and unless sinking, speed-trail and splash
		// particles each appear about once a second on average (chance dt per step).
		if (moveDirection.magnitude > 20f) {
			if (Camera.main != null) {
				Camera.main.GetComponent<MouseCameraControl> ().SetFov (85f, 0.1f);
			} else {
				Debug.LogError ("Camera.main null? dans turtle.cs");
			}
			if (Random.Range (0f, 1f) < Time.deltaTime && !goDown) {
				GameObject speedTrail = (GameObject)(Instantiate (Resources.Load ("Prefabs/Effects/speedTrailParticle")));
				speedTrail.transform.parent = transform;
				speedTrail.transform.localPosition = new Vector3 (Random.Range (-8f, 8f), Random.Range (0f, 8f), Random.Range (-2f, 0f));
			}
			if (Random.Range (0f, 1f) < Time.deltaTime && !goDown) {
				TeleportUtils.AddToTeleportList (Utils.Instantiate ("Prefabs/Effects/Particles/Water/turtleWaterSplashDroplets", transform.position, Quaternion.identity));
			}
		}
		if (moveDirection.magnitude > 10f) {
			if (Random.Range (0f, 1f) < Time.deltaTime && !goDown) {
				TeleportUtils.AddToTeleportList (Utils.Instantiate ("Prefabs/Effects/Particles/Water/waterSplashDroplets", transform.position, Quaternion.identity));
			}
		}



		//ANIM
		bool swim = (moveDirection.magnitude > 1f) && (Mathf.Abs (Input.GetAxisRaw ("Vertical")) > 0.5f || Mathf.Abs (Input.GetAxisRaw ("Horizontal")) > 0.5f);
		AnimatorStateInfo nextAnim = animator.GetNextAnimatorStateInfo (0);
		AnimatorStateInfo currAnim = animator.GetCurrentAnimatorStateInfo (0);

		// Swimming means moving faster than 1 with a raw axis past 0.5.
		if (swim) {
			// Cross-fades only when the clip is neither playing nor queued, so it isn't restarted
			// every step; swimming starts at a random point in the clip.
			if (!nextAnim.IsName ("turtle_002_swim_1_50") && !currAnim.IsName ("turtle_002_swim_1_50")) {
				animator.CrossFade ("turtle_002_swim_1_50", 0.5f, -1, Random.Range (0f, 1f));
			}    
		} else {
			if (!nextAnim.IsName ("turtle_001_idle_1_100") && !currAnim.IsName ("turtle_001_idle_1_100")) {
				animator.CrossFade ("turtle_001_idle_1_100", 0.5f);
			}        
		}

		if (goDown) {
			// Sinks 0.5 per second while the volume eases toward clamp(1+y): full at 0, half at
			// -0.5, silent from -1; destroyed below -2.
			transform.position -= 0.5f * Vector3.up * Time.deltaTime;
			float tmp = Mathf.Clamp (1f + transform.position.y, 0f, 1f);
			audio.volume = Mathf.Lerp (audio.volume, tmp, Time.deltaTime * 1f);
			if (transform.position.y < -2f) {
				Destroy (gameObject);
			}
		} else {
			// Volume follows speed/40 between 0.1 and 1 (speed 20 gives 0.5), and height eases
			// back to zero, which lifts turtles spawned 5 units down.
			float tmp = Mathf.Clamp (moveDirection.magnitude / 40f, 0.1f, 1f);
			audio.volume = Mathf.Lerp (audio.volume, tmp, Time.deltaTime * 2f);
			transform.position = Vector3.Lerp (transform.position, positionSphereCast, Time.deltaTime * 2f);
		}



		if (isInGround) {
			// Ridden turtle: about once a second, while fewer than 5 are nearby, it tries a spot
			// 5–40 units away in a random direction and 5 below, outside loading zones; the new
			// turtle starts with the rider's velocity.
			if (Random.Range (0f, 1f) < Time.deltaTime && TeleportUtils.GetNearbyTurtleNb () < 5) {
				//create new turtles when moving...
				float distance = Random.Range (5f, 40f);
				float angle = Random.Range (0f, 360f);
				Vector3 pos = transform.position + Quaternion.AngleAxis ((angle), Vector3.up) * Vector3.forward * (distance) - 5f * Vector3.up;
				if (IsSpawnable (pos) && !IsNearLevel (pos)) {
					GameObject tmp = (Utils.Instantiate ("Prefabs/Animals/turtle", pos, Quaternion.identity));
					TeleportUtils.AddToTeleportList (tmp);
					tmp.GetComponent<TurtleControl> ().moveDirection = moveDirection;
				}
			}
		} else {
			// A turtle nobody rides sinks at a chance of 0.2·dt per step (about once every five
			// seconds) or at once near a loading zone.
			if (Random.Range (0f, 1f) < Time.deltaTime * 0.2f || IsNearLevel (transform.position)) {
				goDown = true;
			}
		}

		// params for waterContact
		float agitated = direction.magnitude * 2f;
		if (!swim) {
			agitated = 0f;
		}
		// The moving flag is set above 0.1 input; agitation is twice the input magnitude while
		// swimming and 0 otherwise.
		GetComponent<WaterContact> ().SetParams (direction.magnitude > 0.1f, false, moveDirection, agitated);
	}

	public void Teleport (Vector3 v)
	{
		// Trails are destroyed and recreated after the shift rather than moved with it.
		Destroy (trailLeft);
		Destroy (trailRight);
		transform.position += v;
		CreateTrails ();
	}

	
}
