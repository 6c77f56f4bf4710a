/*
 * Runs a lava boss as a state machine stepped from FixedUpdate. It starts in CutsceneWait, which
 * does nothing until another state is set, then cycles Rise, Fight, Dive and Hide; each of these
 * counts down the shared waitingTime that its setter resets. Hits on its "damage" collider cost
 * one of three lives and force a stunned dive, and the last hit switches it to Happy and plays a
 * cutscene. Every step also scrolls a shader offset and places a separate right-arm object between
 * its bone and the position captured at the last attack.
 */
using UnityEngine;
using System;

public class LavaGuardian : MonoBehaviour
{
	public enum State
	{
		Fight,
		Dive,
		Hide,
		Rise,
		Happy,
		CutsceneWait
	}


	private State state;
	private Animator animator;
	private GameObject player;
	private int life = 3;
	private Vector4 offset;
	private Vector4 offsetMove;
	private Material material;
	private Material materialArm;
	GameObject lavaPlan;
	/// <summary>
	/// Seconds left in the current timed state; it counts down in Fight, Dive, Hide and Rise.
	/// </summary>
	private float waitingTime = 7f;
	/// <summary>
	/// Beyond this distance Fight breaks off into Dive, and Hide will not rise.
	/// </summary>
	private float distancePlayerMax = 30f;
	private float lastStoneTime;
	private Transform rightArmBone;
	public float globalIKPower = 0.5f;
	private GameObject rightArm;
	private Vector3 targetPosition;
	private float tattooPower = 1f;

	public Animator GetAnimator ()
	{
		return animator;
	}

	public State GetState ()
	{
		return state;
	}

	void Start ()
	{
		animator = GetComponentInChildren<Animator> ();
		player = GameObject.FindGameObjectWithTag ("Player");
		lavaPlan = GameObject.Find ("sleepingLava");
		SetCutsceneWaitState ();
		// Random starting phase for the scrolling shader offset.
		offset = new Vector4 (UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f));
		// Scroll rate per second works out to (0.05, 0.085, 0, -0.1).
		offsetMove = new Vector4 (10f, 17f, 0f, -20f) * 0.005f;
		// The second material of the skinned mesh; it receives _Offset and _TattooPower.
		material = GetComponentInChildren<SkinnedMeshRenderer> ().materials [1];
	
		rightArmBone = transform.Find ("lavaGuardian/Armature/arm2_r");
		// The arm is a separate object parented to the guardian rather than to the bone, so
		// FixedUpdate can pull it away from the bone toward targetPosition.
		rightArm = Utils.Instantiate ("Prefabs/Bosses/lavaGuardianRightArm2", rightArmBone.transform.position, rightArmBone.transform.rotation);
		rightArm.transform.parent = transform;
		materialArm = rightArm.GetComponentInChildren<MeshRenderer> ().material;
	}

	void SetCutsceneWaitState ()
	{
		state = State.CutsceneWait;
		// Keeps the animator in its diving pose while waiting.
		animator.SetBool ("IsDiving", true);

	}

	void SetFightState ()
	{
		state = State.Fight;
		waitingTime = 10f;
	}

	void SetDiveState ()
	{
		SetDiveState (false);
	}

	/// <summary>
	/// A dive lasts 1.5 s; stunned adds the IsStunned trigger, which Damage uses.
	/// </summary>
	void SetDiveState (bool stunned)
	{
		state = State.Dive;
		waitingTime = 1.5f;
		if (stunned) {
			animator.SetTrigger ("IsStunned");
		}
		animator.SetBool ("IsDiving", true);
	}

	public void SetRiseState ()
	{
		state = State.Rise;
		waitingTime = 1.5f;
		animator.SetBool ("IsDiving", false);
	}

	public void SetHideState ()
	{
		state = State.Hide;
		waitingTime = 7f;
	}

	void SetHappyState ()
	{
		
		state = State.Happy;
		animator.CrossFade ("lavaGuardian_008_fallAndThanks", 0.2f);
	}

	void Fight ()
	{
		// A chance of dt/5 per step averages about one attack every five seconds, and only while
		// the animator's IKPower is zero; the player's position is frozen here as the arm's
		// target.
		if (UnityEngine.Random.Range (0f, 1f) < Time.deltaTime / 5f && animator.GetFloat ("IKPower") == 0f) {
			animator.SetTrigger ("Attack1");
			targetPosition = player.transform.position;
		}

		// The distance includes height; the direction is then flattened, so the guardian only
		// turns about the vertical axis, 2% of the way per step.
		Vector3 playerPos = player.transform.position - transform.position;
		float dist = playerPos.magnitude;
		playerPos -= playerPos.y * Vector3.up;
		Quaternion newLook = Quaternion.LookRotation (playerPos, Vector3.up);
		transform.rotation = Quaternion.Lerp (transform.rotation, newLook, 0.02f);

		waitingTime -= Time.deltaTime;
		// Both exits lead to Dive: the player moving out of range or the 10 s running out.
		if (dist > distancePlayerMax) {
			SetDiveState ();
		}
		if (waitingTime < 0f) {

			SetDiveState ();
		}
	}

	void Dive ()
	{

		waitingTime -= Time.deltaTime;
		if (waitingTime < 0f) {

			SetHideState ();
		}
	}

	void Hide ()
	{
		Vector3 playerPos = player.transform.position - transform.position;
		float dist = playerPos.magnitude;

		// Beyond 60 units it returns before the countdown, so the rise timer pauses while the
		// player is far away.
		if (dist > 60f) {
			return;
		}
		// One stone every 0.7 s, starting 1 unit below the lava plane and within 10 units of the
		// guardian horizontally.
		if (Time.time > lastStoneTime + 0.7f) {
			lastStoneTime = Time.time;

			GameObject stone;

			Vector3 randomPosition = new Vector3 (transform.position.x, lavaPlan.transform.position.y - 1f, transform.position.z);
			Vector2 randCircle = UnityEngine.Random.insideUnitCircle;
			randomPosition += new Vector3 (randCircle.x, 0f, randCircle.y) * 10f;
			if (UnityEngine.Random.Range (0f, 1f) > 0.5f) {
				stone = Utils.Instantiate ("Prefabs/Items/lavaStone", randomPosition, Quaternion.identity);
			} else {
				stone = Utils.Instantiate ("Prefabs/Items/lavaStone2", randomPosition, Quaternion.identity);	
			}

			stone.transform.localScale = UnityEngine.Random.Range (0.5f, 1f) * Vector3.one;
			// Random launch: horizontal ±15 per axis and upward 15–20; the horizontal part is then
			// turned 90% of the way toward the player at roughly the same speed, so throws aim
			// loosely at the player.
			Vector3 rdVelocity = new Vector3 (UnityEngine.Random.Range (-15f, 15f), UnityEngine.Random.Range (15f, 20f), UnityEngine.Random.Range (-15f, 15f));

			Vector3 horizontalVelocity = rdVelocity - rdVelocity.y * Vector3.up;

			Vector3 dirToPlayer = player.transform.position - stone.transform.position;
			dirToPlayer -= dirToPlayer.y * Vector3.up; 
			horizontalVelocity = Vector3.Lerp (horizontalVelocity, dirToPlayer.normalized * horizontalVelocity.magnitude, 0.9f);

			rdVelocity = horizontalVelocity + rdVelocity.y * Vector3.up;

			stone.rigidbody.velocity = rdVelocity;
			stone.rigidbody.angularVelocity = UnityEngine.Random.insideUnitSphere * UnityEngine.Random.Range (-10f, 10f);

			// The rock is given the lava surface height as its reference.
			stone.GetComponent<Rock> ().yRef = lavaPlan.transform.position.y;
		}

		waitingTime -= Time.deltaTime;
		// It rises only once the 7 s are up and the player is within 30 units.
		if (waitingTime < 0f && dist < distancePlayerMax) {
			SetRiseState ();
		}
	}

	void Rise ()
	{
		waitingTime -= Time.deltaTime;
		if (waitingTime < 0f) {
			SetFightState ();
		}
	}

	void Happy ()
	{
		// Each step the tattoo strength loses 1.2·dt of what remains, fading toward zero on both
		// body and arm.
		tattooPower = Mathf.Lerp (tattooPower, 0f, 6f / 5f * Time.deltaTime);
		material.SetFloat ("_TattooPower", tattooPower);
		materialArm.SetFloat ("_TattooPower", tattooPower);
	}

	void FixedUpdate ()
	{
		// Keeps looking up the player and skips the step until one exists.
		if (player == null) {
			player = GameObject.FindGameObjectWithTag ("Player");
			return;
		}

		// CutsceneWait has no branch here, so nothing runs for it.
		if (state == State.Fight) {
			Fight ();
		} else if (state == State.Dive) {
			Dive ();
		} else if (state == State.Hide) {
			Hide ();
		} else if (state == State.Rise) {
			Rise ();
		} else if (state == State.Happy) {
			Happy ();
		}

		offset += offsetMove * Time.deltaTime;
		material.SetVector ("_Offset", offset);

		// The arm sits at the bone when IKPower is 0 and moves toward targetPosition by
		// globalIKPower·IKPower; e.g. 0.5·1 puts it halfway.
		rightArm.transform.position = Vector3.Lerp (rightArmBone.transform.position, targetPosition, globalIKPower * animator.GetFloat ("IKPower"));
		rightArm.transform.rotation = Quaternion.LookRotation (rightArmBone.right, rightArmBone.forward); 
	}

	public void Damage (RaycastHit info)
	{
		Debug.Log ("Lava Guardian Damage ! ");


		// Only the collider named damage counts, and not once Happy, so after the third hit
		// further hits are ignored.
		if (info.collider.name == "damage" && state != State.Happy) {
			life--;
			// Eight dark trails burst from the hit point.
			for (int i = 0, nb = 8; i<nb; i++) {
				GameObject ob = Utils.Instantiate ("Prefabs/Effects/darkTrail", info.point, UnityEngine.Random.rotationUniform);
				ob.GetComponent<DarkTrail> ().scale = 2f;	
			}

			// With life starting at 3, the third hit ends the fight.
			if (life == 0) {
				SetHappyState ();
				CutSceneManager.Get ().Play ("scene051_lavaGuardianFall", true);
			} else {
				SetDiveState (true);
			}
		}
	}

	void OnTriggerEnter (Collider c)
	{

		// Contact damage applies only to the hero's collider: 1 damage with a push of 5 away from
		// the guardian.
		if (c.name != "heroCollider") {
			return;
		}
		Vector3 dirToPlayer = (c.transform.position - transform.position).normalized;
		Utils.GetPlayer (c.gameObject).GetComponent<MainCharacterControl> ().Damage (1f, dirToPlayer * 5f, Time.renderedFrameCount, "lavaGuardian");
	}
}
