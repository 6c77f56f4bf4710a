/*
 * Moves and animates a player character built on a Unity CharacterController, using a state
 * machine over the State enum with a smaller sub-machine for climbing. FixedUpdate first carries
 * the player along with a moving platform, then calls Move, which runs one per-state method for
 * the current state. Each per-state method computes moveDirection, calls CharacterMove, and then
 * tests transitions against the contact frames that OnControllerColliderHit filled during that
 * same move. The Set…State methods switch state, call CleanState to reset animator flags, collider
 * height and parenting and to stamp timeAtStateStart, and set the starting velocity. Update turns
 * button presses into flags that FixedUpdate and the item handlers (ActionYes, ActionNo,
 * ActionDown, ActionUp) consume, while OnTriggerStay picks the contextual action that Fire1 will
 * run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MainCharacterControl : MonoBehaviour {

	/* ********** CONSTANTS **************************** */
	private float climbBackSlopeAngle = 30f;
	private float climbFrontSlopeAngle = 30f;
	/// <summary>
	/// These two limits split surfaces by normal.y. Values of 0.5 or more are walkable, values from
	/// -0.5 up to 0.5 are climbable, and values below -0.5 are roofs. For example, a normal with y
	/// 0.7 is ground, y 0.2 is a climbable wall, and y -0.8 is a ceiling.
	/// </summary>
	private float climbStartLimit = 0.5f;	// Max pos slope
	private float climbEndLimit = -0.5f;	// Max neg slope
	/// <summary>
	/// Climb force regained per second in Run (while grounded) and in Swim, once the state has
	/// lasted timeBeforeForceRefill. Climb drains 1 per second, so one second of climbing needs 0.4
	/// s of rest to recover.
	/// </summary>
	private float climbForceReloadSpeed = 2.5f;
	/// <summary>
	/// Length of one climb step in ClimbWait. It also adds to the roof probe reach in RoofAboveHead
	/// (0.5 + 1.6 = 2.1 when standing) and half of it to the ledge height in GroundAbove.
	/// </summary>
	private float climbJump = .5f;
	/// <summary>
	/// Duration in seconds of one climb interpolation in ClimbMove. Elapsed time is divided by it
	/// and clamped, so a step is done after 0.125 s.
	/// </summary>
	private float timeClimbStep = 0.125f;
	/// <summary>
	/// ClimbTransition allows a wall grab only while timeInAir is greater than this value.
	/// </summary>
	private float timeInAirBeforeClimb;
	/// <summary>
	/// Base pull-back for the climb probe rays in GetRaycastOffsetAndDistance. It is also the
	/// largest change in wall depth CheckFinalClimbPosition accepts when the wall faces the player
	/// head-on.
	/// </summary>
	private float stepValue = 0.45f;
	private float marginValue = 0.1f;
	/// <summary>
	/// Largest distance along the averaged wall normal that the three hand and foot hits may differ
	/// by before CheckFinalClimbPosition treats them as not lying on one plane.
	/// </summary>
	private float maxDepthValue = 0.33f;
	/// <summary>
	/// Gap left between the capsule surface and the wall when CheckFinalClimbPosition places the
	/// climber.
	/// </summary>
	private float distanceToWall = 0.02f;
	/// <summary>
	/// Extra drop, beyond the capsule radius, within which GroundBelow looks for walkable ground
	/// under a climber who is moving down.
	/// </summary>
	private float climbDownJumpToEarth = .5f;
	/// <summary>
	/// Jump input is ignored until a state has lasted this long, measured from timeAtStateStart.
	/// </summary>
	private float timeBeforeJump = 0.2f;
	/// <summary>
	/// Written by CleanState on every state change. Jump buffering, climb refill, the slide FOV
	/// change, the jump impulse fade and the Eject timeout all measure time from it.
	/// </summary>
	private float timeAtStateStart = 0f;
	private float timeBeforeForceRefill = 1f;
	private float runSpeed = 5f;
	private float crouchSpeed = 2f;
	private float smoothOrientSpeed = 0.2f;
	/// <summary>
	/// Starting speed given by SetSlideState, and the speed cap Slide enforces every frame.
	/// </summary>
	private float slidePower = 20f;
	private float jumpSpeed = 5f;
	/// <summary>
	/// Stunned returns to Run once Time.time passes stunnedTime plus this delay, provided life is
	/// above zero.
	/// </summary>
	private float stunnedDelay = 0.3f;
	/// <summary>
	/// Counted up in CharacterMove only while there is no ground under the player. Run and Slide
	/// turn into a fall once it passes timeInAirBeforeJump.
	/// </summary>
	private float timeInAir = 0f;
	private float timeInAirBeforeJump = 0.5f;
	private float swimSpeed = 3f;
	/// <summary>
	/// Water reference point passed to SetSwimState, SetTurtleState and SetDrownState. Only its y
	/// is used, as the surface height for buoyancy, splashes and exit checks.
	/// </summary>
	private Vector3 swimRef = Vector3.zero;
	/// <summary>
	/// Camera-relative horizontal input with length at most 1, recomputed at the start of every
	/// Move.
	/// </summary>
	private Vector3 inputDirection = Vector3.zero;
	/// <summary>
	/// Velocity in units per second. The per-state methods build it, and CharacterMove receives it
	/// multiplied by Time.deltaTime.
	/// </summary>
	private Vector3 moveDirection = Vector3.zero;
	/// <summary>
	/// Offset added to the grapple target for the end of the rope line, and used in Aim to shift
	/// the grapple probe point away from the wall.
	/// </summary>
	private Vector3 eyePosition = new Vector3(0f, 1.25f, 0f);
	/// <summary>
	/// Ground normal, smoothed by CorrectDirection at 20 percent per call so that the run direction
	/// does not jitter on uneven ground.
	/// </summary>
	private Vector3 runNormal = Vector3.up;
	/// <summary>
	/// Stored position and rotation, refreshed by Run at most once per second while the player
	/// stands on firm, non-moving walkable ground.
	/// </summary>
	private Vector3 lastGroundPosition;
	private Quaternion lastGroundRotation;
	private float timeSinceLastGround;
	/// <summary>
	/// Vertical aim point as a fraction down from the top of the view. With 0.45 the crosshair and
	/// aim ray sit at viewport y 0.55, slightly above the centre.
	/// </summary>
	private float targetHeightCoeff = 0.45f;

	/// <summary>
	/// enableMove gates input-driven movement in FixedUpdate, enableAct gates the fire buttons and
	/// trigger actions, enableJump gates every jump transition, and enableInput gates all input as
	/// well as Damage.
	/// </summary>
	[HideInInspector]
	public bool enableMove = true;
	[HideInInspector]
	public bool enableAct = true;
	[HideInInspector]
	public bool enableJump = true;
	[HideInInspector]
	public bool enableInput = true;

	/// <summary>
	/// Id of the last hit that did damage. Damage skips a repeated id, and -1 always passes. The
	/// starting value of -10 lets the first real id through.
	/// </summary>
	private int lastHitNumber = -10;

	/// <summary>
	/// Horizontal velocity carried from Slide into Jump. Jump fades it linearly to zero over the
	/// first second of the jump.
	/// </summary>
	private Vector3 moveDirectionImpulse = Vector3.zero;
	

	// Main State
	public enum State {Run=0, Climb=1, Slide=2, Jump=3, Eject=4, Slash=5, Stunned=6, Swim=7, Graple=8, Drown=9, Turtle = 10, Landing = 11};
	/// <summary>
	/// State that was active just before the last jump. Jump passes it to ClimbTransition, so a
	/// jump off a wall can only regrab while falling.
	/// </summary>
	private State lastState = State.Run;
	/// <summary>
	/// Holds two kinds of value. SetStunnedState stores the current Time.time, which Stunned
	/// compares against. SetEjectState stores a duration, which Eject adds to timeAtStateStart.
	/// </summary>
	private float stunnedTime=0f;
	private State state = State.Run;


	/* Climb Sub State */
	private enum ClimbState {Wait=0, Move=1, GetUp=2, Fall=3, Jump=4};
	/// <summary>
	/// While Wait, ClimbWait reads input. Any other value means ClimbMove is interpolating, and
	/// when it finishes the value picks the outcome: Move goes back to Wait, Fall ejects, Jump
	/// jumps, and GetUp runs and crouches.
	/// </summary>
	private ClimbState climbState = ClimbState.Wait;
	/* Climb animation */
	private Vector3 climbObjectivePoint;
	private Vector3 climbObjectiveNormal;
	private Vector3 climbStartPoint;
	private Vector3 climbStartNormal;
	private Vector3 climbLastPosition;
	private float climbStartTime;
	/// <summary>
	/// Jump or crouch presses made during a ClimbMove interpolation are stored here. The next
	/// ClimbWait picks them up and clears them, so the press is not lost.
	/// </summary>
	private bool jumpInMove=false;
	private bool crouchInMove=false;
	/// <summary>
	/// Tangents of the climb slope angles. Start computes them once from the degree constants.
	/// </summary>
	private float backSlopeCoeff;
	private float frontSlopeCoeff;
	
	/* AutoAim */
	private Transform autoAimTarget = null;
	/// <summary>
	/// Direction and end point of the lunge that Slash moves toward. SetSlashState and
	/// SetMegaAttackState set them.
	/// </summary>
	private Vector3 autoAimDirection;
	private Vector3 autoAimPosition;
	
	/* Slash Sub State */
	private bool nextSlash = false;
	/// <summary>
	/// Weapon component on the staff. Start sets its defaults, the slash methods bump its hitNumber
	/// and select it, and CleanState deselects it.
	/// </summary>
	private Weapon boContact;
	/// <summary>
	/// Reset by each slash and by holding the staff button. In Run, once it exceeds 3 s while
	/// standing still with the staff selected, the GetItem animator flag is raised.
	/// </summary>
	private float timeSinceLastSlash;

	/* Swim Sub State */
	private float timeSinceLastSwimSound;
	private WaterContact waterContact;

	/* Frame */
	private struct Frame {public Vector3 forward; public Vector3 up; public Vector3 right; public Vector3 point; public bool contact; public Vector3 normal;};

	/* Contacts */
	private List<ControllerColliderHit> contactHits = new List<ControllerColliderHit>();
	/// <summary>
	/// Contacts collected during the latest controller.Move. CharacterMove clears them and
	/// OnControllerColliderHit appends to them.
	/// </summary>
	private List<Frame> contactFrames = new List<Frame>();
	private ControllerColliderHit lastContactHit;
	private Frame lastContactFrame;
	/// <summary>
	/// Number of contacts this move whose normal was confirmed by the short back raycast in
	/// OnControllerColliderHit. ClimbTransition needs at least one.
	/// </summary>
	private int nbContacts;
	
	/// <summary>
	/// Flags returned by the latest controller.Move. Jump checks the Above flag to stop upward
	/// motion when the head hits a ceiling.
	/// </summary>
	private CollisionFlags contactFlags;
	/// <summary>
	/// Ground, wall and under frames from the latest move. CharacterMove resets only their contact
	/// flags, so the stored colliders can refer to earlier frames.
	/// </summary>
	private Frame lastGroundFrame;
	private Collider lastGroundCollider;
	private Frame lastWallFrame;
	private Collider lastWallCollider;
	private Frame lastUnderFrame;
	private Collider lastUnderCollider;

	/* Components */
	private Animator animator;
	private CharacterController controller;
	private GameObject mainCamera;
	/// <summary>
	/// Added in Start. Grappling draws the rope with it, DisplayContactFrame reuses it for debug
	/// axes, and CleanState hides it.
	/// </summary>
	private LineRenderer lineRenderer;
	/// <summary>
	/// meshTransform is the "hero" child. Climbing tilts it to the wall normal while the root
	/// transform keeps only its yaw, and CleanState levels it again.
	/// </summary>
	[HideInInspector]
	public Transform meshTransform;
	/// <summary>
	/// Makes Swim (without swim ability) and Drown start Utils.BackUp and the bubble effect only
	/// once per entry. CleanState clears it.
	/// </summary>
	private bool hasDrown = false;
	private Transform rightHandTransform;
	/// <summary>
	/// Renderers gathered once in Start. SetGlobalAlpha fades them as the camera gets close.
	/// </summary>
	private MeshRenderer[] renderers;
	private SkinnedMeshRenderer[] skinnedMeshRenderers;
	/// <summary>
	/// Alpha from the previous SetGlobalAlpha call. Shaders are swapped only when the alpha crosses
	/// 0.99, not every frame.
	/// </summary>
	private float lastAlpha;
	
	/* References */
	private ControlManager controlManager;

	private float timeSinceLanding;

	/* Particle syseme references */
	private GameObject[] heldItem = new GameObject[11];
	/// <summary>
	/// Copies of items worn on the back, shown while the held copy is hidden. Start creates one
	/// only for the staff. Both arrays are indexed by (int)ItemName, and the loops over them run
	/// from 0 to 10.
	/// </summary>
	private GameObject[] hungItem = new GameObject[11];
	private GameObject ripples;
	private GameObject runSplashes;
	/// <summary>
	/// Child particle systems of "runSmoke" and "musicNotes". They are found in Start and switched
	/// or rated by the smoke and note helpers.
	/// </summary>
	private ParticleSystem[] smokeParticleSystems;
	private ParticleSystem[] musicParticleSystems;
	
	/* Moving Platform */
	private Transform activePlatform;
	/// <summary>
	/// Player pose relative to the platform, recorded at the end of FixedUpdate. The next
	/// FixedUpdate compares it with where the platform has moved, so the player can be carried by
	/// the difference.
	/// </summary>
	private Vector3 activeLocalPlatformPoint;
	private Vector3 activeGlobalPlatformPoint;
	private Quaternion activeLocalPlatformRotation;
	private Quaternion activeGlobalPlatformRotation;

	/* 3DGUI */
	private GameObject autoAim;

	/// <summary>
	/// Set by the Speak and Look actions. Run turns the player toward speakingGoal until the game
	/// leaves the Dialog state.
	/// </summary>
	private bool speaking;
	private Vector3 speakingGoal = Vector3.zero;
	
	
	/* Getter */
	public float GetLife() {
		return SaveData.hero.life;
	}
	public float GetLifeMax() {
		return SaveData.hero.lifeMax;
	}
	public float GetClimbForce() {
		return SaveData.hero.climbForce;
	}
	public float GetClimbForceMax() {
		return SaveData.hero.climbForceMax;
	}
	public bool GetIsOnExit() {
		return isOnExit;
	}
	public State GetState() {
		return state;
	}
	public Vector3 GetLastGroundPosition() {
		return lastGroundPosition;
	}
	public Quaternion GetLastGroundRotation() {
		return lastGroundRotation;
	}

	
	/*Actions*/
	[HideInInspector]
	public Action action = Action.None;
	[HideInInspector]
	public GameObject actionObject = null;
	/// <summary>
	/// Clears the current contextual action so Fire1 does nothing until a trigger offers a new one.
	/// </summary>
	public void ReInitAction() {
		actionObject = null;
		action = Action.None;
	}

	/*Selected Item*/
	private float[] timeSinceDown = new float[11];
	private float[] lastTimeSinceDown = new float[11];
	/// <summary>
	/// Set only when a button was pressed while in Play, and cleared whenever the game leaves Play.
	/// A press that began in a menu or cutscene therefore cannot trigger an action after returning.
	/// </summary>
	private bool fire1DownDuringPlay = false;
	private bool fire2DownDuringPlay = false;
	private bool fire3DownDuringPlay = false;
	private bool jumpDownDuringPlay = false;
	/// <summary>
	/// Edge flags set in Update and cleared at the end of FixedUpdate. They keep a press visible to
	/// the next physics step even when Update runs several times, or not at all, between steps.
	/// </summary>
	private bool jumpDown = false;
	private bool blockDown = false;
	private ItemName selectedItem = ItemName.None;
	private bool isOnExit = false;
	/// <summary>
	/// Distance to the aimed hit, or the item range when nothing was hit. It is -1 when the path is
	/// blocked or the grapple target is invalid. OnGUI colours the reticle from it, and ActionUp
	/// accepts a grapple only when it is between 0 and the range.
	/// </summary>
	private float weaponDistance = 0f;
	private bool showTarget;
	private Vector3 targetPoint = Vector3.zero;
	private Vector3 targetNormal = Vector3.zero;
	/// <summary>
	/// Together with musicDelay, this limits flute echoes to one every 0.2 s.
	/// </summary>
	private float lastMusicTime = -1f;
	private float musicDelay = 0.2f;

	/* Blocking */
	private bool StateEnablesBlocking(State s) {
		// Blocking is possible only in Run, Slide, Jump, Eject and Stunned.
		return (s != State.Climb) && (s != State.Slash) && (s != State.Swim) && (s != State.Graple) && (s != State.Landing) && (s != State.Turtle) && (s != State.Drown);
	}

	/*Damages*/
	public void Damage(float damage, Vector3 impact, int hit, string origin) {
		
		// Damage is ignored outside a scene, outside the Play or LinkMenu in-game states, or while
		// input is disabled.
		if(GameManager.GetGameState() != GameManager.GameState.Scene
			|| (GameManager.GetInGameState() != GameManager.InGameState.Play && GameManager.GetInGameState() != GameManager.InGameState.LinkMenu)
			|| !enableInput) return;

		// Several calls with the same hit id count once. For example, lava contacts pass
		// Time.frameCount, so several lava contacts in one frame do damage once, and the next
		// frame can damage again.
		if(hit != lastHitNumber || hit == -1) { // On définit un nombre de hit.
			Debug.Log("Hit " + hit + " at " + Time.time);
			lastHitNumber = hit;
			MouseCameraControl mcc = mainCamera.GetComponent<MouseCameraControl>(); // for screenShakes
			mcc.SetBuzz(.1f, .5f);
			GameObject newSoundEcho = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + Vector3.up, Quaternion.identity);
			newSoundEcho.GetComponent<SoundEcho>().radius = 5f;
			Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position + Vector3.up * controller.height, Quaternion.identity);
			// A block needs a non-lava source, the Block button held, a state that allows blocking
			// and an enabled staff. It costs no life and triggers only a short stun with the block
			// pose.
			if(!origin.Contains("lava") && Input.GetButton("Block") && StateEnablesBlocking(state) && SaveData.hero.items[(int)ItemName.Bo].enabled) {
				Utils.Instantiate("Prefabs/Effects/Particles/clingParticles", transform.position + Vector3.up, Quaternion.identity);
				Utils.Instantiate("Prefabs/Sounds/woodSound", transform.position + Vector3.up * controller.height, Quaternion.identity);
				SetStunnedState(impact, true);
				return;
			}
			else
				mcc.SetBlur(3f); // Blur seulement si pas block
			if(origin.Contains("anchorRoot") || origin.Contains("fistRoot")) {
				Utils.Instantiate("Prefabs/Effects/Particles/Smoke/impactSmoke", transform.position + Vector3.up, Quaternion.identity);
				Utils.Instantiate("Prefabs/Utils/megaHitSound", transform.position + Vector3.up, Quaternion.identity);
			}
			// Life is clamped at zero. Update then sees life at or below zero and loads the title
			// menu.
			SaveData.hero.life -= damage;
			if(SaveData.hero.life <= 0) {
				SaveData.hero.life = 0;
			}
			
			SetStunnedState(impact, false, origin);
		}
	}

	/* Setter */
	public  void SetPosition(string objectName) {
		// Teleports to a scene object found by name, taking its rotation as well.
		GameObject p = GameObject.Find(objectName);
		SetPosition(p.transform.position, p.transform.rotation);
	}
	public void SetPosition(Vector3 newPos) {
		SetPosition(newPos, Quaternion.identity);
	}
	/// <summary>
	/// Clears the platform link and velocity, resets the camera, forces Run, and runs one
	/// zero-input Move. The zero-input Move refreshes the contact frames at the new spot before the
	/// next physics step.
	/// </summary>
	public void SetPosition(Vector3 newPos, Quaternion newOrient) {
		transform.position = newPos;
		transform.rotation = newOrient;
		activePlatform = null;
		moveDirection = Vector3.zero;
		mainCamera.GetComponent<MouseCameraControl>().InitPosition();
		SetRunState();
		Move(0f, 0f, 0f, 0f, false, false, false);
		waterContact.ReinitDryTime();
	}
	
	/*Initialization*/
	void Start() {
		// The bone paths used below must exist under this object. Missing children would make the
		// later Find calls return null.
		controller = GetComponent<CharacterController>();
		animator = GetComponentInChildren<Animator>();
		// Animator layer 1 is given full weight from the start.
		animator.SetLayerWeight(1, 1f);
		mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		GameObject refControlManager = GameObject.FindGameObjectWithTag("ControlManager");
		if(refControlManager != null)
			controlManager = refControlManager.GetComponent<ControlManager>();
		meshTransform = transform.Find("hero");
		// Converts the degree angles to tangents once. The climb probes scale height differences
		// by these coefficients.
		backSlopeCoeff = Mathf.Tan(climbBackSlopeAngle/180*Mathf.PI);
		frontSlopeCoeff = Mathf.Tan(climbFrontSlopeAngle/180*Mathf.PI);
		// The LineRenderer is created at runtime with the rail material and starts hidden.
		lineRenderer = gameObject.AddComponent<LineRenderer>();
		lineRenderer.material = (Material)Resources.Load("Materials/rail");
		lineRenderer.enabled = false;
		moveDirection = Vector3.zero;
		runNormal = Vector3.up;
		lastGroundPosition = transform.position;
		lastGroundRotation = transform.rotation;
		smokeParticleSystems = transform.Find("runSmoke").GetComponentsInChildren<ParticleSystem>();
		SetRunSmokeRate(0f);
		musicParticleSystems = transform.Find("musicNotes").GetComponentsInChildren<ParticleSystem>();
		DisableNotes();
		waterContact = GetComponent<WaterContact>();

		// Start point of the grapple rope drawn in Grappling.
		rightHandTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r");


		Transform leftHandTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_l/upperArm_l/lowerArm_l/hand_l/weapon_l");
		Transform rightWeaponTransform = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/shoulder_r/upperArm_r/lowerArm_r/hand_r/weapon_r");

		// Each held item is spawned from a prefab and attached to a hand or weapon bone, in the
		// heldItem slot matching its ItemName.
		heldItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/boRoot");
		Utils.SetBoneParent(heldItem[(int) ItemName.Bo].transform, rightWeaponTransform);

		heldItem[(int)ItemName.Bow] = Utils.Instantiate("Prefabs/Items/bowRoot");
		Utils.SetBoneParent(heldItem[(int) ItemName.Bow].transform, leftHandTransform);

		heldItem[(int)ItemName.Sling] = Utils.Instantiate("Prefabs/Items/slingRoot");
		Utils.SetBoneParent(heldItem[(int) ItemName.Sling].transform, leftHandTransform);
		
		heldItem[(int)ItemName.Grapple] = Utils.Instantiate("Prefabs/Items/grapple");
		Utils.SetBoneParent(heldItem[(int) ItemName.Grapple].transform, rightWeaponTransform);
		
		heldItem[(int)ItemName.Bomb] = Utils.Instantiate("Prefabs/Items/bombInHand");
		Utils.SetBoneParent(heldItem[(int) ItemName.Bomb].transform, rightWeaponTransform);

		heldItem[(int)ItemName.RegenFruit] = Utils.Instantiate("Prefabs/Items/regenFruitInHand");
		Utils.SetBoneParent(heldItem[(int) ItemName.RegenFruit].transform, rightWeaponTransform);

		heldItem[(int)ItemName.Flute] = Utils.Instantiate("Prefabs/Items/flute");
		Utils.SetBoneParent(heldItem[(int) ItemName.Flute].transform, leftHandTransform);
		heldItem[(int)ItemName.Flute].SetActive(true); // pour le cloth

		heldItem[(int)ItemName.MagneticArrow] = Utils.Instantiate("Prefabs/Items/magnetiteBow");
		Utils.SetBoneParent(heldItem[(int) ItemName.MagneticArrow].transform, leftHandTransform);

		// These are the staff's defaults. Slash overwrites the damage, impact power and collider
		// size every frame of a swing.
		boContact = heldItem[(int)ItemName.Bo].GetComponentInChildren<Weapon>();
		boContact.damage = 1f;
		boContact.impactPower = 3f;
		boContact.selected = false;
		
		Transform backBoPoint = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/backBo");
		hungItem[(int)ItemName.Bo] = Utils.Instantiate("Prefabs/Items/backBoRoot");
		Utils.SetBoneParent(hungItem[(int) ItemName.Bo].transform, backBoPoint);

		// Everything starts hidden. HideHeldItem shows the back-worn staff only if the staff is
		// already enabled in the save.
		HideAllHeldItems();
		
		autoAim = Utils.Instantiate("Prefabs/Utils/autoAim");
		// The lock-on marker starts with zero scale. Refresh3DGUI scales it up while a guard is
		// targeted.
		autoAim.transform.localScale = Vector3.zero;
		renderers = GetComponentsInChildren<MeshRenderer>();
		skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
	}
	
	/* Objet tenu */
	private void ShowHeldItem(ItemName i) {
		// Visibility is controlled through localScale instead of activation. An item counts as
		// hidden below 0.99 scale, so calling this again on a visible item does not re-run the
		// particle and cloth setup.
		if(heldItem[(int)i] && SaveData.hero.items[(int)i].enabled) {
			if(heldItem[(int)i].transform.localScale.x < 0.99f) {
				heldItem[(int)i].transform.localScale = Vector3.one;
				foreach(ParticleSystem ps in heldItem[(int)i].GetComponentsInChildren<ParticleSystem>())
					ps.enableEmission = true;
				foreach(ClothRenderer cr in heldItem[(int)i].GetComponentsInChildren<ClothRenderer>()) {
					cr.material.SetColor("_Color", new Color(1,1,1,1));
				}
				if(i == ItemName.Flute) {
					foreach(InteractiveCloth ic in heldItem[(int)i].GetComponentsInChildren<InteractiveCloth>()) {
						ic.damping = 1;
						ic.bendingStiffness = 1;
					}
				}
				Weapon weapon = heldItem[(int)i].GetComponent<Weapon>();
				if(weapon) 
					weapon.selected = true;
			}
		}
		// The back copy is hidden whenever a held item is requested, even if the item itself is
		// not enabled.
		if(hungItem[(int)i])
			hungItem[(int)i].transform.localScale = Vector3.zero;
	}
	/// <summary>
	/// Shrinks the item to zero scale, stops its particles, makes its cloth transparent and
	/// deselects its Weapon so that it cannot hit anything.
	/// </summary>
	public void HideHeldItem(ItemName i) {
		if(heldItem[(int)i]) {
			heldItem[(int)i].transform.localScale = Vector3.zero;
			foreach(ParticleSystem ps in heldItem[(int)i].GetComponentsInChildren<ParticleSystem>())
				ps.enableEmission = false;
			foreach(ClothRenderer cr in heldItem[(int)i].GetComponentsInChildren<ClothRenderer>()) {
				cr.material.SetColor("_Color", new Color(1,1,1,0));
			}
			Weapon weapon = heldItem[(int)i].GetComponent<Weapon>();
			if(weapon) 
				weapon.selected = false;
		}
		// The back copy reappears only if the item is enabled in the save, so an unowned staff
		// stays invisible in both places.
		if(hungItem[(int)i] && SaveData.hero.items[(int)i].enabled)
			hungItem[(int)i].transform.localScale = Vector3.one;
		else if(hungItem[(int)i])
			hungItem[(int)i].transform.localScale = Vector3.zero;
	}
	/// <summary>
	/// Loops over all 11 ItemName slots. Empty slots are skipped inside HideHeldItem.
	/// </summary>
	private void HideAllHeldItems() {
		for(int i = 0; i < 11; ++i)
			HideHeldItem((ItemName)i);
	}
	private void HideAllHeldItemsExcept(int item) {
		for(int i = 0; i < 11; ++i)
			if(i != item)
				HideHeldItem((ItemName)i);
	}
	/// <summary>
	/// Puts everything away, clears the selection and lowers the GetItem flag that Run raises after
	/// 3 s with the staff selected.
	/// </summary>
	public void GetBackBo() {
		Debug.Log("Get Back Bo Event!!!");
		HideAllHeldItems();
		selectedItem = ItemName.None;
		animator.SetBool("GetItem", false);
	}

	/* States */
	private void CleanState() {
		// Every state entry passes through here: animator state flags go to false, the mesh is
		// levelled to its yaw, any parent is dropped, the collider and controller are restored,
		// and timeAtStateStart is stamped.
		animator.SetBool("IsClimbing", false);
		animator.SetBool("IsClimbMoving", false);
		animator.SetBool("IsClimbMovingRight", false);
		animator.SetBool("IsClimbMovingLeft", false);
		animator.SetBool("IsJumping", false);
		animator.SetBool("IsStunned", false);
		animator.SetBool("IsRunning", false);
		animator.SetInteger("IsAimingNb", 0);
		animator.SetBool("IsGrapling", false);
		animator.SetBool("IsSwimming", false);
		animator.SetBool("IsFloating", false);
		animator.SetBool("IsBlocking", false);
		animator.SetBool("IsCrouching", false);
		animator.SetBool("IsLanding", false);
		animator.SetBool("IsSliding", false);
		animator.SetInteger("CutsceneAnim", 0);
		// Removes the climb or grapple tilt from the mesh, keeping only the heading.
		Vector3 angles = meshTransform.rotation .eulerAngles;
		Quaternion angle =  Quaternion.Euler(0f, angles.y, 0f);
		meshTransform.rotation = angle;
		// The player is only parented while riding the turtle. The parent's top object is handed
		// to TeleportUtils before the link is cut.
		if(transform.parent != null) {
			TeleportUtils.AddToTeleportList(transform.parent.gameObject.GetTopParent());
			transform.parent = null;	
		}
		lineRenderer.enabled = false;
		boContact.selected = false;
		// Climb moves and grappling disable the controller while interpolating, so every new state
		// starts with it enabled.
		controller.enabled = true;
		hasDrown = false;
		StandUp();
		SetRunSmokeRate(0f);
		foreach(MeleeWeaponTrail mt in heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>()) {
			mt.Emit = false;
		}
		// All per-state timers measure from this stamp, so it must be written after any timer
		// reads made during the transition.
		timeAtStateStart = Time.time;
	}

	public void SetRunState() {
		// Re-entering Run does nothing, which keeps timeAtStateStart and the jump delay from being
		// reset every frame.
		if(state == State.Run) return;
		State last = state;
		state = State.Run;
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		if(last == State.Jump) CreateJumpSmoke(moveDirection.y);
		timeInAir = 0f;
		// Only the vertical speed is kept, so gravity continues smoothly while horizontal motion
		// restarts from input.
		moveDirection = Vector3.zero + (Vector3.up * moveDirection.y);
		EnableRunSmoke();
		Debug.Log(Time.time + " Set Run");
		// CleanState stands the player up, so crouching is applied again when a low ceiling leaves
		// no room for the standing capsule.
		bool mustCrouch = IsCrouchMandatory(transform.position);
		if(mustCrouch)
			Crouch();
		Debug.Log("End set run" + transform.position.ToString("f6"));
	}
	/// <summary>
	/// Smoke appears only when arriving from another state, not on re-entry from Climb.
	/// </summary>
	private void SetClimbingState(Vector3 point, Vector3 normal) {
		if(state != State.Climb)
			Utils.Instantiate("Prefabs/Effects/Particles/Smoke/jumpSmoke", transform.position + controller.center, Quaternion.identity);
		CleanState();	
		state = State.Climb;
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsClimbing", true);
		climbState = ClimbState.Move;
		// Climbing starts in the Move sub-state, so the first frames interpolate from the current
		// pose to the probe's target point and normal.
		climbStartPoint = transform.position;
		climbStartNormal = -transform.forward;
		climbObjectivePoint = point;
		climbObjectiveNormal = normal;
		climbStartTime = Time.time;
		HideAllHeldItems();
		selectedItem = ItemName.None;
		timeInAir = 0f;
		moveDirection = Vector3.zero;
		Debug.Log("Set Climb");
		activePlatform = null;
	}
	/// <summary>
	/// Uses the same start and target fields as climbing. Grappling interpolates them at grapple
	/// speed and then calls SetClimbingState at the target.
	/// </summary>
	private void SetGrapleState(Vector3 point, Vector3 normal) {
		if(state == State.Graple) return;
		CleanState();
		state = State.Graple;
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsGrapling", true);
		climbState = ClimbState.Move;
		climbStartPoint = transform.position;
		climbStartNormal = -transform.forward;
		climbObjectivePoint = point;
		climbObjectiveNormal = normal;
		climbStartTime = Time.time;
		timeInAir = 0f;
		moveDirection = Vector3.zero;
		Debug.Log("Set Graple");
		activePlatform = null;
	}
	/// <summary>
	/// Unlike most setters, state is assigned before CleanState. CleanState does not read state, so
	/// the order has no effect here.
	/// </summary>
	private void SetSlideState() {
		if(state == State.Slide) return;
		state = State.Slide;
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsSliding", true);
		timeInAir = 0f;
		// Projects world down onto the wall plane to get the slide direction. For a normal of (0,
		// 0.6, 0.8), the dot product is -0.6, giving (0, -0.64, 0.48); normalised and times 20
		// this is (0, -16, 12).
		Vector3 slideVector = -Vector3.up - Vector3.Dot(-Vector3.up, lastWallFrame.normal) * lastWallFrame.normal;
		moveDirection = slideVector.normalized * slidePower;
		Debug.Log("Set Slide");
	}
	public void SetJumpState(Vector3 direction) {
		SetJumpState(direction, true);
	}
	/// <summary>
	/// With impulse false the current velocity is kept, which is how falling off a ledge becomes
	/// Jump without a hop.
	/// </summary>
	public void SetJumpState(Vector3 direction, bool impulse) {
		if(state == State.Jump) return;
		
		lastState = state;
		// Jumps out of Swim or Climb get 1.2 times jumpSpeed (6); other jumps get 5. The
		// horizontal part comes from the direction argument.
		if(impulse) {
			if(state == State.Swim) 
				moveDirection = new Vector3(direction.x, 1.2f * jumpSpeed, direction.z);
			else if(state == State.Climb)
				moveDirection = new Vector3(direction.x, 1.2f * jumpSpeed, direction.z);
			else 
				moveDirection = new Vector3(direction.x, jumpSpeed, direction.z);
		}
		// A slide's velocity is kept as an impulse, which Jump fades out over one second. Other
		// jumps start with no impulse.
		if(state == State.Slide) 
			moveDirectionImpulse = moveDirection;
		else 
			moveDirectionImpulse = Vector3.zero;
		if(state == State.Run)
			CreateJumpSmoke(moveDirection.y);
		if(state == State.Swim) {	
			Vector3 refPos = new Vector3(transform.position.x, swimRef.y, transform.position.z);
			Utils.Instantiate("Prefabs/Effects/Particles/Water/littleWaterSplashDroplets", refPos, Quaternion.identity);
		}
		// The previous state must be checked before this line. Every check above reads it.
		state = State.Jump;
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsJumping", true);
		timeInAir = 0f;
		Debug.Log("Set Jump " + moveDirection.y);
		activePlatform = null;
	}
	/// <summary>
	/// With impulse true the vertical speed is jumpSpeed; otherwise the y of direction is used as
	/// given.
	/// </summary>
	public void SetEjectState(Vector3 direction, bool impulse, float _stunTime) {
		if(state == State.Eject) return;
		moveDirection = new Vector3(direction.x, impulse ? jumpSpeed : (direction.y), direction.z);
		if(state == State.Run)
			CreateJumpSmoke(moveDirection.y);
		State precState = state;
		state = State.Eject;
		CleanState();
		
		// When ejected from a wall, the player is first moved back to the retreat point found
		// behind them, so they start clear of the wall.
		if(precState == State.Climb) {
			Vector3 safePos;
			bool check = GetBackSafePosition(transform.position, out safePos);
			if(!check)
				Debug.LogError("Eject from climb can't find safe pos! This shouldn't happen)");
			transform.position = safePos;
		}

		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsJumping", true);
		timeInAir = 0f;
		// Here stunnedTime is a duration. Eject switches to Jump after this many seconds from
		// timeAtStateStart.
		stunnedTime = _stunTime;
		Debug.Log("Set Eject");
		activePlatform = null;
	}
	/// <summary>
	/// Both short overloads end in the full version with a 1.2 s stun. The first one also requests
	/// the upward impulse.
	/// </summary>
	public void SetEjectState(Vector3 direction) {
		SetEjectState(direction, true);
	}
	public void SetEjectState(Vector3 direction, bool impulse) {
		SetEjectState(direction, impulse, 1.2f);
	}
	public void SetLandingState() {
		// Landing plays smoke and a camera shake, then Landing keeps the player still for 0.8 s
		// before Run.
		if(state == State.Landing) return;
		state = State.Landing;
		Utils.Instantiate("Prefabs/Effects/Particles/Smoke/landingSmoke", transform.position + (Vector3.up * 0.7f), Quaternion.identity);
		mainCamera.GetComponent<MouseCameraControl>().SetBuzz(.1f, .5f);
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		animator.SetBool("IsLanding", true);
		CreateJumpSmoke(10f);
		timeInAir = 0f;
		timeSinceLanding = 0f;
		Debug.Log("Set Landing");
	}
	public void SetSlashState() {
		// There is no early return, so EndSlash can re-enter Slash from Slash to chain a combo.
		state = State.Slash;
		CleanState();
		if(nextSlash == true)
			animator.SetInteger("AttackNumber", animator.GetInteger("AttackNumber") + 1);
		else 
			animator.SetInteger("AttackNumber", 1);

		// The lunge aims at the best guard in the stick direction. Without a guard it uses the
		// stick direction (if above 0.1) or the facing direction, reaching as far as the selected
		// item's range.
		autoAimTarget = FindAutoTarget( Input.GetAxis("Vertical"),  Input.GetAxis("Horizontal") );
		Vector3 directionFromCamera = GetDirectionFromCamera( Input.GetAxis("Vertical"),  Input.GetAxis("Horizontal"));
		if(autoAimTarget == null) {
			if(directionFromCamera.magnitude > 0.1f) 
				autoAimDirection = directionFromCamera;
			else
			autoAimDirection = transform.forward;
			autoAimPosition = transform.position + autoAimDirection * SaveData.hero.items[(int)selectedItem].range;
		} else {
			autoAimDirection = (autoAimTarget.position - transform.position).normalized;
			autoAimPosition = autoAimTarget.position;
		}
		
		nextSlash = false;
		// Each swing gets a new hitNumber on the staff, so it has its own hit id. The mega attack
		// does the same.
		timeSinceLastSlash = 0f;
		boContact.hitNumber = (boContact.hitNumber + 1) % (int.MaxValue); // ATTENTION si maxVal est atteint, ya un bug.
		boContact.selected = true;
		EnableRunSmoke();
		Utils.Instantiate("Prefabs/Utils/swooshSound", transform.position, Quaternion.identity);
		Debug.Log(Time.time + " Set Slash " + animator.GetInteger("AttackNumber"));
	}

		/// <summary>
		/// AttackNumber 100 marks the mega attack. Slash checks for it to enlarge the staff's
		/// collider and raise its damage and impact power.
		/// </summary>
		public void SetMegaAttackState() {
		state = State.Slash;
		CleanState();
		animator.SetInteger("AttackNumber", 100);
		Debug.Log("Mega Attack !");
		autoAimDirection = transform.forward;
		autoAimPosition = transform.position + transform.forward * SaveData.hero.items[(int)selectedItem].range;
		
		nextSlash = false;
		boContact.hitNumber = (boContact.hitNumber + 1) % (int.MaxValue); // ATTENTION si maxVal est atteint, ya un bug.
		boContact.selected = true;
		EnableRunSmoke();
		Utils.Instantiate("Prefabs/Utils/swooshSound", transform.position, Quaternion.identity);
		Utils.Instantiate("Prefabs/Utils/fireSound", transform.position, Quaternion.identity);
		// Screen Effect
		Debug.Log(Time.time + " Set MegaAttack " + animator.GetInteger("AttackNumber"));
		Camera.main.GetComponent<MouseCameraControl>().SetBuzz(.1f, .5f);
	}
	/// <summary>
	/// Called from ActionUp while the animator's AttackNext curve is positive. EndSlash consumes
	/// the flag.
	/// </summary>
	public void SetNextSlash() {
		Debug.Log(Time.time + " Next Slash");
		nextSlash = true;
	}
	public void SetStunnedState(Vector3 impactSpeed) { // Sans bruit d'epee
		SetStunnedState(impactSpeed, false, String.Empty);
	}
	public void SetStunnedState(Vector3 impactSpeed, bool block) { // Avec bruit d'epee
		SetStunnedState(impactSpeed, block, String.Empty);
	}
	/// <summary>
	/// No early return, so each new hit restarts the stun timer even if the player is already
	/// stunned.
	/// </summary>
	public void SetStunnedState(Vector3 impactSpeed, bool block, string origin) {
		State precState = state;
		state = State.Stunned;
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		// A stunned climber is first moved back off the wall. Elsewhere, a blocked hit shows the
		// blocking pose instead of the stun animation unless crouching is forced.
		if(precState == State.Climb) {
			Vector3 safePos;
			bool check = GetBackSafePosition(transform.position, out safePos);
			if(!check)
				Debug.LogError("Stunned from climb can't find safe pos! This shouldn't happen)");
			transform.position = safePos;
			animator.SetBool("IsStunned", true);
		} else {
			bool mustCrouch = IsCrouchMandatory(transform.position);
			if(mustCrouch) {
				Crouch();
			}
			else {
				animator.SetBool("IsStunned", !block);
				animator.SetBool("IsFightIdle", block);
				animator.SetBool("IsBlocking", true);
			}
		}
		timeInAir = 0f;
		stunnedTime = Time.time;
		// Upward knockback is 3 normally, 1.5 on a block and 5 from lava. For example, an impact
		// of (2, 0, 0) gives (2, 3, 0), and (3, 4.5, 0) if life has reached zero.
		float forceJump = 3f;
		if(block) forceJump = 1.5f;
		if(origin == "lavaZone" || origin == "lavaWave") forceJump = 5f;
		moveDirection = new Vector3(impactSpeed.x, forceJump, impactSpeed.z);
		if(SaveData.hero.life <= 0)
			moveDirection = moveDirection * 1.5f;
		Debug.Log("Set Stunned");
		activePlatform = null;
	}
	public void SetSwimState(Vector3 reference) {
		// While still rising from a jump, the water trigger cannot pull the player back into Swim.
		if(state == State.Jump && moveDirection.y > 0) return;
		// Without the swim ability, entering water drowns the player.
		if(SaveData.hero.swimEnabled == false) {
			SetDrownState(reference);
			return;
		}
		if(state == State.Swim)
			return;
		state = State.Swim;
		CleanState();
		animator.SetBool("IsFloating", true);
		animator.SetInteger("AttackNumber", 0);
		HideAllHeldItems();
		selectedItem = ItemName.None;
		swimRef = reference;
		Debug.Log("Set Swim");
		activePlatform = null;
	}
	/// <summary>
	/// Spawns a turtle 0.45 below the player and parents the player to its spine bone. Turtle then
	/// only handles orientation, and CleanState unparents when another state starts.
	/// </summary>
	public void SetTurtleState(Vector3 reference) {
		if(SaveData.hero.swimEnabled == false) {
			SetDrownState(reference);
			return;
		}
		if(state == State.Turtle)
			return;
		state = State.Turtle;
		CleanState();
		animator.SetInteger("AttackNumber", 0);
		HideAllHeldItems();
		selectedItem = ItemName.None;
		swimRef = reference;
		Debug.Log("Set Turtle");
		Instantiate(Resources.Load("Prefabs/Sounds/conchSound"), transform.position, Quaternion.identity);
		GameObject turtle = (GameObject) Instantiate(Resources.Load("Prefabs/Animals/turtle"), transform.position - Vector3.up * 0.45f, Quaternion.identity);
		transform.parent = turtle.transform.Find("turtle/turtleArmature/root/spine");
		activePlatform = null;
		
	}

	/// <summary>
	/// Drown moves the transform directly with the controller still enabled. Swim shares the
	/// hasDrown guard, so the drowning effects start once.
	/// </summary>
	public void SetDrownState(Vector3 reference) {
		if(state == State.Drown)
			return;
		state = State.Drown;
		CleanState();
		animator.SetBool("IsFloating", true);
		animator.SetInteger("AttackNumber", 0);
		HideAllHeldItems();
		selectedItem = ItemName.None;
		swimRef = reference;
		Debug.Log("Set Drown");
		activePlatform = null;
	}

	/* Sound and smoke */
	private void CreateJumpSmoke(float moveDirectionY) {
		Utils.Instantiate("Prefabs/Effects/Particles/Smoke/jumpSmoke", transform.position + Vector3.up * 0.25f, Quaternion.identity);
	}
	public void EnableRunSmoke() {
		foreach(ParticleSystem a in smokeParticleSystems) {
			a.enableEmission = true;
		}
	}
	public void DisableRunSmoke() {
		foreach(ParticleSystem a in smokeParticleSystems) {
			a.enableEmission = false;
		}
	}
	public void SetRunSmokeRate(float f) {
		// Emission is 20 times the factor. Run passes input strength × speed × 0.2: full input
		// gives 20 at run speed 5, or 8 at crouch speed 2.
		foreach(ParticleSystem a in smokeParticleSystems) {
			a.emissionRate = 20f * f;
		}
	}

	public void EnableNotes() {
		foreach(ParticleSystem a in musicParticleSystems) {
			a.enableEmission = true;
		}
	}

	public void DisableNotes() {
		foreach(ParticleSystem a in musicParticleSystems) {
			a.enableEmission = false;
		}
	}

	/* *********** STATE TRANSITIONS ************ */
	private bool SlideTransition(Vector3 position) {
		// Checked only when no landing is possible and the player is not rising. The wall frame
		// holds only climbable normals, so this fires for normal.y between 0.01 and 0.5: steep,
		// upward-facing slopes.
		if(RunTransition(position)) return false;
		if(moveDirection.y > 0) return false;
		if(lastWallFrame.contact && lastWallFrame.normal.y > 0.01f) {
			Debug.Log("Slide transition ! " + lastWallFrame.normal.ToString("f7"));
			Debug.DrawRay(lastWallFrame.point, lastWallFrame.normal * 4, Color.magenta, 5f);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Ends a slide on any walkable contact, unless the player is moving upward.
	/// </summary>
	private bool SlideToRunTransition(Vector3 position) {
		if(moveDirection.y > 0) return false;
		if(lastGroundFrame.contact) return true;
		return false;
	}
	/// <summary>
	/// Walkable contact lands immediately. A mere contact under the feet also lands if a wider
	/// downward probe finds walkable ground.
	/// </summary>
	private bool RunTransition(Vector3 position) {
		if(moveDirection.y > 0) return false;
		if(lastGroundFrame.contact) return true;
		if(lastUnderFrame.contact && LargeRunTransition(position)) return true;
		return false;
	}
	private bool LargeRunTransition(Vector3 position) {
		RaycastHit hit;
		// Probes straight down from one radius up, reaching three radii, first at the centre and
		// then at four points one radius out.
		float maxDistance = controller.radius * 3f;
		if(Physics.Raycast(position + transform.up * controller.radius, -transform.up, out hit, maxDistance, Utils.playerContactMoveMask)
			&& IsWalkable(hit.normal))
			return true;
		int nbIter = 4;
		for(int i = 0; i < nbIter; ++i) {
			// The angles 0, 90, 180 and 270 degrees place the probe points at right, forward, left
			// and back.
			float a = i * 2*Mathf.PI / nbIter;
			Vector3 dir = controller.radius * ((transform.forward * Mathf.Sin(a)) + transform.right * (Mathf.Cos(a)));
			Debug.DrawRay(position + transform.up * controller.radius + dir, -transform.up, Color.cyan, 3f);
			if(Physics.Raycast(position + transform.up * controller.radius + dir, -transform.up, out hit, maxDistance, Utils.playerContactMoveMask)
				&& IsWalkable(hit.normal))
				return true;
		}
		return false;
	}
	
	private bool ClimbTransition(Vector3 point, Vector3 direction, out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal) {
		return ClimbTransition(point, direction, out climbObjectivePoint, out climbObjectiveNormal, false);
	}
	/// <summary>
	/// When called from a wall jump, the player must be falling before they can regrab. Other
	/// callers skip that check.
	/// </summary>
	private bool ClimbTransition(Vector3 point, Vector3 direction, out Vector3 climbObjectivePoint, out Vector3 climbObjectiveNormal, bool fromClimb) {
		climbObjectivePoint = Vector3.zero;
		climbObjectiveNormal = Vector3.zero;
		
		bool testPrecondition = (moveDirection.y < 0);
		if(!fromClimb)
			testPrecondition = true;
		// All conditions must hold: the last contact is tagged Climbable, climb force remains, the
		// air time threshold is passed, the contact normal is climbable, and the five-ray probe
		// finds a valid hold, whose point and normal it returns.
		bool climbTransition =  ( (nbContacts > 0 
			&& lastContactHit.gameObject.tag == "Climbable")
				&& SaveData.hero.climbForce > 0
				&& testPrecondition
				&& (timeInAir > timeInAirBeforeClimb)
				&& IsClimbable(-lastContactFrame.forward)
				&& CheckFinalClimbPosition(point, direction, out climbObjectivePoint, out climbObjectiveNormal));
		return 	climbTransition;
	}

	/* ************************************ */
	private void ComputeContactFrame(Vector3 point, Vector3 normal, out Frame frame) {
		// World up cannot serve as the hint on walkable ground, because it is nearly parallel to
		// the normal there. The character's forward is used instead.
		if(!IsWalkable(normal))
			frame.up = Vector3.up;
		else 
			frame.up = transform.forward;
		// Forward points into the surface. right = up × forward, then up is rebuilt as forward ×
		// right, giving an orthonormal frame.
		frame.forward = -normal;
		frame.right = Vector3.Cross(frame.up, frame.forward);
		frame.right.Normalize();
		frame.up = Vector3.Cross(frame.forward, frame.right);
		frame.up.Normalize();
		frame.point = point;
		frame.normal = normal;
		frame.contact = true;
	}
	/// <summary>
	/// Debug display of a frame as three line segments through one polyline.
	/// </summary>
	private void DisplayContactFrame(Vector3 position, Vector3 right, Vector3 forward, Vector3 up) {
		lineRenderer.enabled = true;
        lineRenderer.SetVertexCount(5);
        lineRenderer.SetColors(Color.red, Color.green);
        lineRenderer.SetWidth(.2f,.2f);
		lineRenderer.SetPosition(0, position + right);
		lineRenderer.SetPosition(1, position);
		lineRenderer.SetPosition(2, position - forward);
		lineRenderer.SetPosition(3, position);
		lineRenderer.SetPosition(4, position + up);
	}
	private void DisplayContactFrame(Frame frame) {
		DisplayContactFrame(frame.point, frame.right, frame.forward, frame.up);
	}

	/// <summary>
	/// Camera forward and right are flattened and normalised. The result is clamped to length 1, so
	/// full diagonal input (1, 1) gives length 1, not 1.41.
	/// </summary>
	private Vector3 GetDirectionFromCamera(float vertical, float horizontal) {
		Vector3 f = new Vector3(mainCamera.transform.forward.x, 0f, mainCamera.transform.forward.z);
		f.Normalize();
		Vector3 r = new Vector3(mainCamera.transform.right.x, 0f, mainCamera.transform.right.z);
		r.Normalize();
		Vector3 direction = vertical * f + horizontal * r;
		// Shorter input keeps its length, so a half-pushed stick moves at half speed.
		if(direction.sqrMagnitude > 1f) direction.Normalize();
		return direction;
	}
	
	/* CharacterMove + tracking airTime */
	private CollisionFlags CharacterMove(Vector3 direction) {
		// Air time grows only while the controller moves the player, the previous move found no
		// ground, and nothing solid lies within 0.2 below.
		if(controller.enabled == true && !lastGroundFrame.contact && !Physics.Raycast(transform.position, -Vector3.up, 0.2f, Utils.playerContactMoveMask)) timeInAir += Time.deltaTime;
		else timeInAir = 0f;

		// Per-move contact state is cleared before controller.Move, which calls
		// OnControllerColliderHit for each contact. Transition checks after this call therefore
		// see only this move's contacts.
		nbContacts = 0;
		lastContactFrame.contact = false;
		lastWallFrame.contact = false;
		lastGroundFrame.contact = false;
		lastUnderFrame.contact = false;
		contactHits.Clear();
		contactFrames.Clear();
		
		// The contextual action is dropped here and offered again by OnTriggerStay while the
		// player remains inside a trigger.
		action = Action.None;
		actionObject = null;
		
		// While disabled, the controller does not move, and contactFlags keeps its previous value.
		if(controller.enabled)
			contactFlags = controller.Move(direction);	
		return contactFlags;
	}

	/* CharacterSmootOrient */
	private void CharacterSmoothOrient(Vector3 direction) {
		// Turns 20 percent of the way toward the direction per call. A vertical or zero direction
		// causes no turn.
		direction.Normalize();
		if(direction.x != 0f || direction.z != 0f) {
			Quaternion newRotation;
			newRotation = new Quaternion();
			newRotation.SetLookRotation(direction);
			transform.rotation = Quaternion.Slerp(transform.rotation, newRotation, smoothOrientSpeed);
		}
		// Pitch and roll are stripped every call, so the root only ever yaws.
		Vector3 angles = transform.rotation.eulerAngles;
		Quaternion angle =  Quaternion.Euler(0f, angles.y, 0f);
		transform.rotation = angle;
		
	}

	/// <summary>
	/// Returns how far back to start a probe ray, and gives the ray's length in distanceMax. With
	/// dy 0, offset = 0.45 × 0.866 + 0.1 ≈ 0.49, and length ≈ 0.98 + radius + 0.02 + 1.6 × 0.577.
	/// </summary>
	private float GetRaycastOffsetAndDistance(Vector3 refPos, Vector3 newPos, out float distanceMax) {
		float dy = newPos.y - refPos.y;
		float ratioMin = stepValue * Mathf.Cos(climbBackSlopeAngle / 180 * Mathf.PI);
		float ratioMax = stepValue * Mathf.Cos(climbFrontSlopeAngle / 180 * Mathf.PI);
		float offsetMin = ratioMin + Mathf.Abs(dy) * backSlopeCoeff + marginValue;
		float offsetMax = ratioMax + Mathf.Abs(dy) * frontSlopeCoeff + marginValue;
		distanceMax = offsetMin + offsetMax + controller.radius + distanceToWall + controller.height * backSlopeCoeff;
		// The back offset is used above the base point and the front offset below it. Because both
		// angles are 30 degrees, the two offsets are currently equal.
		if(dy > 0)
			return offsetMin;
		else
			return offsetMax;
	}

	private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal) {
		return CheckFinalClimbPosition(position, direction, out correctedPosition, out correctedNormal, true);
	}
	private bool CheckFinalClimbPosition(Vector3 position, Vector3 direction, out Vector3 correctedPosition, out Vector3 correctedNormal, bool checkMoveDistance) {
		// Five rays are cast along the direction: at left hand height, at left and right foot
		// height, at mid-body and at the feet. Each starts pulled back so that it can catch walls
		// leaning either way.
		float h = controller.height;
		float r = controller.radius;
		Vector3 right = Vector3.Cross(Vector3.up, direction);
		Vector3 up = Vector3.up;
		correctedPosition = Vector3.zero;
		correctedNormal = Vector3.zero;
		bool ray1, ray2, ray3, ray4, ray5;
		RaycastHit hit1, hit2, hit3, hit4;
		Vector3 rayPoint1 = position + (h - r) * up - r * .8f * right;
		Vector3 rayPoint2 = position + r * up - r * .8f * right;
		Vector3 rayPoint3 = position + r * up + r * .8f * right;
		Vector3 rayPoint4 = position + h / 2f * up;
		Vector3 rayPoint5 = position;
		float rayDistanceMax;
		// Each ray origin is moved back along the direction by an offset that grows with its
		// height above the base.
		rayPoint1 = rayPoint1 - direction * GetRaycastOffsetAndDistance(position, rayPoint1, out rayDistanceMax);
		float rayDistanceMax2;
		rayPoint2 = rayPoint2 - direction * GetRaycastOffsetAndDistance(position, rayPoint2, out rayDistanceMax2);
		float rayDistanceMax3;
		rayPoint3 = rayPoint3 - direction * GetRaycastOffsetAndDistance(position, rayPoint3, out rayDistanceMax3);
		float rayDistanceMax4;
		rayPoint4 = rayPoint4 - direction * GetRaycastOffsetAndDistance(position, rayPoint4, out rayDistanceMax4);
		float rayDistanceMax5;
		rayPoint5 = rayPoint5 - direction * GetRaycastOffsetAndDistance(position, rayPoint5, out rayDistanceMax5);
		// The hit variables are paired out of order: the ray2 result uses point 3 and hit3, and
		// the ray3 result uses point 2 and hit2.
		ray1 = Physics.Raycast(rayPoint1, direction, out hit1, rayDistanceMax, Utils.playerClimbMask);
		ray2 = Physics.Raycast(rayPoint3, direction, out hit3, rayDistanceMax3, Utils.playerClimbMask);
		ray3 = Physics.Raycast(rayPoint2, direction, out hit2, rayDistanceMax2, Utils.playerClimbMask);
		ray4 = Physics.Raycast(rayPoint4, direction, out hit4, rayDistanceMax4, Utils.playerClimbMask);
		ray5 = Physics.Raycast(rayPoint5, direction, rayDistanceMax5, Utils.playerClimbMask);
		
		// All five rays must hit, and the four recorded hits must be tagged Climbable.
		if(!ray1 || !ray2 || !ray3 || !ray4 || !ray5
				|| hit1.collider.tag != "Climbable" 
				|| hit2.collider.tag != "Climbable" 
				|| hit3.collider.tag != "Climbable"
				|| hit4.collider.tag != "Climbable") {
			Debug.Log("Member Ray pb " + ray1 + ray3 + ray2 + ray4 + ray5);
			return false;
		}
		
		// The average of the three limb normals, used only to measure how far off one plane the
		// hits are.
		Vector3 direction2 = -((hit2.normal + hit3.normal + hit1.normal) / 3f).normalized;
		// The plane normal comes from the cross product of two edges between the three limb hits,
		// and the local up and right axes are rebuilt from it.
		Vector3 normal = Vector3.Cross(hit3.point - hit2.point, hit1.point - hit2.point);
		normal.Normalize();
		right = Vector3.Cross(up, normal);
		up = Vector3.Cross(normal, right);
		
		// Each limb must be on a climbable slope. A roof or walkable ground under any of them
		// rejects the position.
		if(!IsClimbable(hit2.normal) || !IsClimbable(hit1.normal) || !IsClimbable(hit3.normal)) {
			Debug.Log("Pente trop negative (plafond!) ou trop horizontale (sol) " + hit2.normal.y + " " + climbEndLimit);	
			return false;
		}
		
		// Depth differences along the averaged normal above 0.33 mean the holds are not on one
		// plane.
		float depth1 = Mathf.Abs(Vector3.Dot(direction2, hit3.point - hit2.point));
		float depth2 = Mathf.Abs(Vector3.Dot(direction2, hit1.point - hit2.point));
		if(depth1 > maxDepthValue || depth2 > maxDepthValue) {
			Debug.Log("Appuis non coplanaires: " + depth1 + " " + depth2);
			return false;
		}
		correctedNormal = -normal;
		Vector3 correctedNormal2 = new Vector3(correctedNormal.x, 0, correctedNormal.z);
		correctedNormal2.Normalize();
		// The target is the midpoint of the two foot hits, lowered by one radius and pushed out
		// from the wall by radius plus the 0.02 gap along the horizontal normal.
		correctedPosition = 0.5f * (hit3.point + hit2.point) - r * Vector3.up + (r + distanceToWall) * correctedNormal2;
		// When the wall faces the player almost head-on (dot above 0.9), a climb step may not
		// change depth by more than stepValue (0.45).
		if(checkMoveDistance) {
			float verticalFactor = Vector3.Dot(normal, transform.forward);
			if(verticalFactor > 0.9f) {
				float depthDiff = Vector3.Dot(normal, correctedPosition - transform.position);
				if(System.Math.Abs(depthDiff) > stepValue) {
					Debug.Log("Depth diff pb" + System.Math.Abs(depthDiff));
					return false;
				}
			}
		}	
		// The capsule at the target must not overlap anything in the climb and water test mask.
		if(Physics.CheckCapsule(correctedPosition + Vector3.up * r, correctedPosition + Vector3.up * (h - r), r, Utils.playerClimbWaterTest)) return false;
		
		// The column of rays over the body must be clear, and there must be room to retreat
		// backward from the target.
		if(!IsSafeClimbPosition(correctedPosition, correctedNormal)) {
			Debug.Log("Contact filet?");
			return false;
		}
		
		Vector3 backSafePos;
		if(!GetBackSafePosition(correctedPosition, out backSafePos)) {
			Debug.Log("No safe Back Pos!");
			return false;
		}
		
		return true;
	}
	private bool RoofAboveHead(Vector3 position, float distY) {
		RaycastHit hit;
		// The ray length is divided by up.y, so its vertical reach stays distY even when the mesh
		// is tilted. Only a roof normal (y below -0.5) counts.
		bool check = Physics.Raycast(position, meshTransform.up, out hit, distY / meshTransform.up.y, Utils.playerClimbMask);
		Debug.DrawLine(position, position + distY * transform.up, Color.magenta, 2f);
		Debug.Log("roof : " + check + " " + IsRoof(hit.normal));
		return check && IsRoof(hit.normal);
	}
	private bool RoofAboveHead(Vector3 position) {
		return RoofAboveHead(position, climbJump + controller.height);
	}
	/// <summary>
	/// Casts three columns at -radius, 0 and +radius along the wall, each both upward along the
	/// wall and back down from the top. Any hit rejects the position.
	/// </summary>
	private bool IsSafeClimbPosition(Vector3 position, Vector3 normal) {
		// Construction de la pyramide des rayons
		Vector3 right = Vector3.Cross(normal, Vector3.up);
		right.Normalize();
		Vector3 up = Vector3.Cross(right, normal);
		up.Normalize();
		// Dividing by up.y makes each column cover one capsule height vertically on a leaning
		// wall.
		float distMax = controller.height / up.y;
		float offset = controller.radius;
		for(int i = -1; i < 2; ++i) {
			bool miniRay1 = Physics.Raycast(position + i * offset * right, up, distMax, Utils.playerClimbMask);
			bool miniRay2 = Physics.Raycast(position + i * offset * right + up * distMax, -up, distMax, Utils.playerClimbMask);
			if(miniRay1 || miniRay2) return false;
		}
		
		return true;
	}

	private bool GroundAbove(Vector3 position, out Vector3 getUpPosition) {
		getUpPosition = Vector3.zero;
		// Ledge height reached by one climb-up: height minus radius plus half a step, which is 1.6
		// − r + 0.25 when standing.
		float distY = controller.height - controller.radius + climbJump/2f;
		Vector3 raycastOffset = meshTransform.up * distY / meshTransform.up.y;
		
		// The sphere starts past the ledge edge (two radii plus the wall gap forward) and 2 units
		// above it, then sweeps down by distY + 2.
		Vector3 capsulePos = position + transform.forward * (controller.radius + distanceToWall) + raycastOffset;
		capsulePos += controller.radius * transform.forward + 2 * transform.up;
		float sphereDistMax = distY + 2;
		
		Vector3 capsuleTopPos;
		RaycastHit rayhit;
		bool check3 = Utils.RaySphereCast(capsulePos, controller.radius, -transform.up, out rayhit, out capsuleTopPos, sphereDistMax, Utils.playerClimbMask);
		if(!check3) return false;
		// The ledge target is the sphere's contact centre, lowered by one radius to the feet.
		getUpPosition = capsuleTopPos - Vector3.up * controller.radius;
		// Only 0.85 of clear height is required. ClimbMove ends a climb-up by crouching to 0.8.
		bool cheatTest = IsStandUpPosOK(getUpPosition, 0.85f);
		return cheatTest && IsWalkable(rayhit.normal);
	}

	private bool GroundBelow(Vector3 position, out Vector3 belowPosition) {
		belowPosition = Vector3.zero;
		Vector3 backSafePos;
		bool check = GetBackSafePosition(position, out backSafePos);
		if(!check) return false;
		Vector3 capsuleTopPos;
		RaycastHit rayhit;
		bool check3;
		// The player may drop up to half a unit plus a radius from the retreat point behind the
		// wall.
		float distYmax = climbDownJumpToEarth + controller.radius;
		check3 = Utils.RaySphereCast(backSafePos + controller.radius * Vector3.up,  controller.radius, -transform.up,
				out rayhit, out capsuleTopPos, distYmax, Utils.playerClimbMask);
		
		// belowPosition is filled even when the cast misses, but the return value is false in that
		// case.
		belowPosition = capsuleTopPos - controller.radius * Vector3.up;
		return check3 && IsWalkable(rayhit.normal);
	}
	/// <summary>
	/// Searches backward along -forward from the position for a free capsule spot. Climb entry,
	/// letting go, stun and eject from a wall all depend on it.
	/// </summary>
	private bool GetBackSafePosition(Vector3 position, out Vector3 safePos) {
		bool check = Utils.CapsuleBackCast(position, -transform.forward, controller.radius, 1.6f, 0.1f, 10, out safePos, Utils.playerClimbMask);
		if(!check) Debug.Log("Can't get safe back pos");
		return check;
	}

	/* Test Pentes */
	private bool IsWalkable(Vector3 normal) {
		// Walkable means tilted at most 60 degrees from horizontal, since normal.y = cos(tilt) and
		// 0.5 = cos(60°).
		return (normal.y >= climbStartLimit);
	}
	private bool IsClimbable(Vector3 normal) {
		// Tilts between 60 and 120 degrees count as climbable: steep slopes, vertical walls and
		// mild overhangs.
		return (normal.y < climbStartLimit && normal.y >= climbEndLimit);
	}
	private bool IsRoof(Vector3 normal) {
		// Surfaces facing downward by more than 0.5 are roofs. They block climbing up and are
		// never treated as ground or wall.
		return (normal.y < climbEndLimit);
	}


	/* Correct run direction */
	private Vector3 CorrectDirection(Vector3 direction) {
		// Probes 0.5 down from 0.1 above the feet. Without a hit, the normal drifts back toward
		// world up.
		RaycastHit hit;
		Vector3 normalSource = Vector3.up;
		bool underContact = Physics.Raycast(transform.position + Vector3.up * 0.1f, -Vector3.up, out hit, 0.5f, Utils.playerContactMoveMask);
		if(underContact) {
			normalSource = hit.normal;
		}
		// Blends 20 percent per call toward the new normal, then renormalises.
		runNormal = Vector3.Lerp(runNormal, normalSource, 0.2f);
		
		runNormal.Normalize();
		Vector3 correctedDir = direction;
		// A positive dot product means moving downhill. The direction is projected onto the slope
		// and scaled back to its original horizontal length. On a 30° slope with normal (0, 0.866,
		// 0.5), the direction (0, 0, 1) becomes about (0, −0.58, 1), hugging the slope at
		// unchanged ground speed.
		if(underContact && Vector3.Dot(runNormal, direction) > 0.1f &&  IsWalkable(runNormal)) {
			correctedDir =  direction - (runNormal * Vector3.Dot(direction, runNormal));
			float preLength = direction.magnitude;
			float postLength = new Vector3(correctedDir.x, 0f, correctedDir.z).magnitude;
			correctedDir = correctedDir * (preLength / postLength);
		} else if (underContact && Vector3.Dot(runNormal, direction) < -0.1f &&  IsWalkable(runNormal)) {
			// Moving uphill (dot below −0.1), the direction stays horizontal but is shortened by
			// the projection's horizontal ratio. On the same slope, (0, 0, −1) becomes (0, 0,
			// −0.75).
			Vector3 delta = (runNormal * Vector3.Dot(direction, runNormal));
			correctedDir =  direction - delta;
			float preLength = direction.magnitude;
			float postLength = new Vector3(correctedDir.x, 0f, correctedDir.z).magnitude;
			correctedDir = direction * (postLength / preLength) ;
		}
		return correctedDir;
	}

	private bool IsStandUpPosOK(Vector3 point) {
		// Tests whether a capsule of the given height and the controller's radius fits at the
		// point. True means free.
		Vector3 p1 = point + Vector3.up * (controller.radius);
		Vector3 p2 = point + Vector3.up * (controller.height - controller.radius);
		bool check = Physics.CheckCapsule(p1, p2, controller.radius, Utils.playerContactCrouchMask);
		return !check;
	}
	private bool IsStandUpPosOK(Vector3 point, float height) {
		Vector3 p1 = point + Vector3.up * (controller.radius);
		Vector3 p2 = point + Vector3.up * (height - controller.radius);
		bool check = Physics.CheckCapsule(p1, p2, controller.radius, Utils.playerContactCrouchMask);
		return !check;
	}
	private bool IsCrouchMandatory(Vector3 point) {
		// Uses a 1.65 capsule lifted 0.031, a bit taller than the standing 1.6, so a ceiling just
		// over a standing head also forces a crouch.
		bool check = !IsStandUpPosOK(point + 0.031f * Vector3.up, 1.65f);
		if(check) 
			Debug.Log("Crouch mandatory at " + point.ToString("f6") + " " + (point + 0.01f * Vector3.up).ToString("f6"));
		return check; 
	}
	
	private bool IsFightMode() {
		// Fight mode is on when any guard with an Ia component within 30 units is alerted and
		// within 5, or is in its Shoot state.
		GameObject[] gos = GameObject.FindGameObjectsWithTag("Guard");
		foreach(GameObject go in gos) {
			if(Vector3.Distance(go.transform.position, transform.position) < 30f) {
				Ia iago = go.GetComponent<Ia>();
				if(iago == null)
                    continue;
                if(iago.IsAlerted() && Vector3.Distance(transform.position, go.transform.position) < 5f) return true;
				if(iago.GetState() == Ia.State.Shoot) return true;
			}
		}
		return false;
		
	}
	/* Crouch Test */
	private bool Crouch() {
		// Returns true only on the frame the height actually changes, and Run zeroes velocity on
		// that frame. The child "heroCollider" capsule is kept the same size as the controller.
		if(Mathf.Abs(controller.height - 0.8f) > 0.005f) {
			controller.height = 0.8f;
			controller.center = Vector3.up * controller.height * .5f;
			transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
			transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;
			animator.SetBool("IsCrouching", true);
			transform.position = transform.position + Vector3.up * 0.005f; // anticipe être contact
			Debug.Log("Crouch !");
			// True reports that the posture switched this call.
			return true;
		}
		return false;
	}
	private bool StandUp() {
		// The mirror of Crouch, restoring the 1.6 standing height. CleanState calls it on every
		// state change.
		if(Mathf.Abs(controller.height - 1.6f) > 0.005f) {
			controller.height = 1.6f;
			controller.center = Vector3.up * controller.height * .5f;
			transform.Find("heroCollider").GetComponent<CapsuleCollider>().height = controller.height;
			transform.Find("heroCollider").GetComponent<CapsuleCollider>().center = controller.center;
			animator.SetBool("IsCrouching", false);
			transform.position = transform.position + Vector3.up * 0.005f; // anticipe être contact
			Debug.Log("Stand Up !");
			return true;
		}
		return false;
	}
	
	private void Run(float verticalRaw, float horizontalRaw, bool jump) {
		// On the ground, horizontal velocity is rebuilt from input each frame. In the air, only
		// the vertical speed carries over.
		if(lastGroundFrame.contact) {
			moveDirection = Vector3.zero;
			RaycastHit hit;
			// The respawn point is updated at most once per second, only on a non-moving surface
			// with walkable ground confirmed within 0.2 below.
			if(timeSinceLastGround > 1f && activePlatform && activePlatform.tag != "MovingPlatform"  && Physics.Raycast(transform.position + transform.up * 0.1f, -transform.up, out hit, 0.2f, Utils.playerContactMoveMask) && IsWalkable(hit.normal)) {
				lastGroundPosition = transform.position;
				lastGroundRotation = transform.rotation;
				timeSinceLastGround = 0f;
			}
			
			
			// Climb force regenerates only after one second in Run and only while grounded, and is
			// capped at its maximum.
			if(Time.time - timeAtStateStart > timeBeforeForceRefill) {
				SaveData.hero.climbForce += climbForceReloadSpeed * Time.deltaTime;	
				if(SaveData.hero.climbForce > SaveData.hero.climbForceMax)
					SaveData.hero.climbForce = SaveData.hero.climbForceMax;
			}
		} else {
			moveDirection = new Vector3(0f, moveDirection.y, 0f);
		}
		Debug.DrawRay(lastGroundPosition, Vector3.up * 2f, Color.yellow, 3f);
		bool fightMode = IsFightMode();
		bool keepBlock = Input.GetButton("Block");
		// A forced crouch acts as if Block were held, which also keeps fight idle off below.
		bool mustCrouch = IsCrouchMandatory(transform.position);
		if(mustCrouch) keepBlock = true;
		float speed = runSpeed;
		bool cannotStand = false;
		// Holding Block crouches only outside fight mode and when not aiming. In fight mode the
		// same button shows the fight idle pose instead.
		if((!fightMode && keepBlock && animator.GetInteger("IsAimingNb") == 0) || mustCrouch) {
			cannotStand = Crouch();
			speed = crouchSpeed;
		} else {
			cannotStand = StandUp();
		}
		animator.SetBool("IsFightIdle", fightMode && keepBlock && !mustCrouch && SaveData.hero.items[(int)ItemName.Bo].enabled);
		// After 3 s standing still outside fight mode with the staff selected, the GetItem
		// animator flag is raised.
		if(!fightMode 
			&& !animator.GetBool("IsCrouching") 
			&& (selectedItem == ItemName.Bo && timeSinceLastSlash > 3f && !animator.GetBool("IsRunning"))) {
			animator.SetBool("GetItem", true);
		}
		// Running starts on any raw input or when smoothed input exceeds 0.35.
		animator.SetBool("IsRunning", (verticalRaw != 0f || horizontalRaw != 0f) || inputDirection.magnitude > 0.35f);
		SetRunSmokeRate(inputDirection.magnitude * speed * 0.2f);
		Vector3 newDirection = CorrectDirection(inputDirection);
		
		// Horizontal velocity is speed times the slope-corrected input. Gravity then accumulates
		// on the kept vertical speed.
		moveDirection = moveDirection + speed * newDirection;
		
		// Gravité
		moveDirection = moveDirection + Physics.gravity * Time.deltaTime;
		
		// On the frame the posture switches, all motion is cancelled.
		if(cannotStand)
			moveDirection = Vector3.zero;	
		
		Vector3 orientDirection = inputDirection;
		// While aiming (except with the flute), or in fight idle without running, the player faces
		// the aim target instead of the movement direction.
		if(animator.GetInteger("IsAimingNb") != 0 && animator.GetInteger("IsAimingNb") != (int)ItemName.Flute 
			|| (animator.GetBool("IsFightIdle") && !animator.GetBool("IsRunning"))) {
			orientDirection = GetCurrentTargetPosition() - transform.position;
			orientDirection = orientDirection - orientDirection.y * Vector3.up;
		}
		
		// Outside Dialog the speaking flag is cleared. During dialog the player turns toward the
		// speaker.
		if(GameManager.GetInGameState() != GameManager.InGameState.Dialog)
			speaking = false;
		if(speaking) {
			Vector3 speakTarget = speakingGoal - transform.position;
			orientDirection = new Vector3(speakTarget.x, 0f, speakTarget.z).normalized;
		}
		
		CharacterSmoothOrient(orientDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		
		// With contact under the feet, jump takes priority. Otherwise the player slides on a steep
		// wall, unless the wider probe finds walkable ground.
		if(lastUnderFrame.contact) {
			if(enableJump && jump && Time.time - timeAtStateStart > timeBeforeJump && !mustCrouch) {
				 SetJumpState(moveDirection);
			} else if(SlideTransition(transform.position) && !LargeRunTransition(transform.position)) {
				SetSlideState();
			}
		}
		else if(LargeRunTransition(transform.position)) {
			// Standing on a ledge edge still allows jumping, but not sliding.
			if(enableJump && jump && Time.time - timeAtStateStart > timeBeforeJump && !mustCrouch) {
				 SetJumpState(moveDirection);
			}
		} else if(timeInAir > timeInAirBeforeJump && moveDirection.y < 0) {
			SetJumpState(moveDirection, false);
		}
	}
	private void Slide(float horizontal, bool jump) {
		RaycastHit hit;
		bool check;
		// Sweeps a sphere down from the top of the capsule over height − radius + 0.1 + 0.5 to
		// find the slope surface.
		float maxDistance = controller.height - controller.radius + marginValue + .5f;
		check = Physics.SphereCast(transform.position + (controller.height - controller.radius) * Vector3.up, controller.radius, -Vector3.up, out hit, maxDistance, Utils.playerContactMoveMask);
		if(check) {
			// Refines the hit with a short raycast back along its normal, which replaces the hit
			// data.
			Physics.Raycast(hit.point + 0.1f * hit.normal, -hit.normal, out hit, .2f, Utils.playerContactMoveMask);
			Debug.DrawRay(hit.point, hit.normal, Color.magenta, 10f);
		}
		Vector3 gravityDirection = Physics.gravity;
		if(lastWallFrame.contact) {
			// Against a wall, gravity is projected onto the surface so the player accelerates
			// along the slope.
			gravityDirection = gravityDirection - Vector3.Dot(Physics.gravity, hit.normal) * hit.normal;
		}
		moveDirection += gravityDirection * Time.deltaTime;
		// Steering is possible only on a non-walkable slope. The camera-right sign lets stick left
		// and right match the screen whatever the slope's own right axis is.
		if(check && !IsWalkable(hit.normal)) {
			Vector3 fp = new Vector3(mainCamera.transform.right.x, 0f, mainCamera.transform.right.z);
			// Sideways speed across the slope is removed, adjusted by 0.3 per frame of input,
			// clamped to 30 percent of current speed, decayed toward zero, and added back. At
			// speed 20 it is limited to ±6.
			float horizontalFactor = -horizontal * Mathf.Sign(Vector3.Dot(fp, lastContactFrame.right)) ;
			Vector3 movingRight = Vector3.Cross(Vector3.up, hit.normal);
			movingRight.Normalize();
			float lateralSpeed = Vector3.Dot(movingRight, moveDirection);
			moveDirection = moveDirection - lateralSpeed * movingRight;
			float limitVal = moveDirection.magnitude * 0.3f;
			lateralSpeed = lateralSpeed + horizontalFactor * 0.3f;
			lateralSpeed = Mathf.Clamp(lateralSpeed, -limitVal, limitVal);
			lateralSpeed = Mathf.Lerp(lateralSpeed, 0, 2*Time.deltaTime);
			moveDirection = moveDirection + lateralSpeed * movingRight;
		}
		// Total speed is capped at slidePower.
		if(moveDirection.magnitude > slidePower)
			moveDirection = moveDirection.normalized * slidePower;
		Debug.Log("move " + moveDirection + " " + moveDirection.magnitude);
		SetRunSmokeRate(runSpeed * 0.5f);
		// Above 75 percent of top speed, after half a second of sliding, the camera widens its
		// field of view.
		if(moveDirection.magnitude > 0.75f * slidePower && Time.time - timeAtStateStart > 0.5f) {
			Camera.main.GetComponent<MouseCameraControl>().SetFov(85f, 0.1f);
		}
		CharacterSmoothOrient(moveDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		
		// The player can jump only while the sphere still finds a surface. Reaching ground after
		// more than 0.3 s of sliding lands heavily; before that it simply returns to Run.
		if(check && enableJump && jump && Time.time - timeAtStateStart > timeBeforeJump) {
			 SetJumpState(moveDirection);	
		} else if(SlideToRunTransition(transform.position)) {
			if(Time.time - timeAtStateStart > .3f)
				SetLandingState();
			else
				SetRunState();
		} else if(timeInAir > timeInAirBeforeJump && !check) {
			// Losing the surface for longer than the fall threshold turns the slide into a fall.
			Debug.Log("Fall Jump");
			SetJumpState(moveDirection, false);
		}
	}
	private void ClimbWait(float vertical, float horizontal, bool jump, bool crouch) {
		Vector3 climbObjective = new Vector3(0f, 0f, 0f);
		float radius = controller.radius;
	
		// Presses stored during the previous interpolation are merged in and then cleared.
		jump = jump || jumpInMove;
		crouch = crouch || crouchInMove;
		jumpInMove = false;
		crouchInMove = false;
		// Without input past the 0.5 dead zone, and without a press, the climber just hangs.
		if(Math.Abs(horizontal) < 0.5f && Math.Abs(vertical) < 0.5f && !jump && !crouch) {
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
			return;
		}
		
		// Axes past the dead zone are snapped to ±1. Horizontal input wins and zeroes vertical, so
		// diagonal input moves sideways.
		if(Mathf.Abs(horizontal) > 0.5f) horizontal = Mathf.Sign(horizontal);
		
		if(Mathf.Abs(vertical) > 0.5f) vertical = Mathf.Sign(vertical);
		
		// The step vector is 0.5 along the character's right or up axis.
		if(horizontal > 0f) {
			climbObjective = climbJump * transform.right;
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingLeft", false);
			vertical = 0f;
			
		} else if(horizontal < 0f) {			
			climbObjective = -climbJump * transform.right;
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingRight", false);
			vertical = 0f;
		} else if(vertical > 0f) {
			climbObjective = climbJump * transform.up;
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
		} else if (vertical < 0f) {
			climbObjective = -climbJump * transform.up;
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
		}
		// The current pose becomes the start of whatever interpolation is chosen below.
		climbStartPoint = transform.position;
		climbStartNormal = -transform.Find("hero").forward;
		climbStartTime = Time.time;

		// Forward offsets that let the corner probes below follow walls leaning backward or
		// forward.
		float shift = (controller.height - controller.radius) * backSlopeCoeff;
		float shift2 = (controller.height - controller.radius) * frontSlopeCoeff;
		Vector3 getUpPos;
		// Order of attempts: let go (jump or fall), step down to ground below, stop under a roof,
		// step straight sideways, step by a full or half offset, wrap around an outside corner,
		// and climb onto a ledge.
		if(enableJump && (jump || crouch)) {
			Vector3 backSafePos;
			bool check = GetBackSafePosition(transform.position, out backSafePos);
			if(!check) {
				return;
			}
			
			// The contact frame is rebuilt from the start pose, and the mesh is levelled before
			// leaving the wall.
			lastContactFrame = new Frame();
			ComputeContactFrame(climbStartPoint, climbStartNormal, out lastContactFrame);
			Vector3 angles = meshTransform.rotation .eulerAngles;
			Quaternion angle =  Quaternion.Euler(0f, angles.y, 0f);
			meshTransform.rotation = angle;
			
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
			animator.SetBool("IsJumping", true);
			
			// The jump or fall interpolates to the retreat point first. ClimbMove then starts the
			// jump or eject from there.
			climbObjectiveNormal = -transform.forward;
			climbObjectivePoint = backSafePos;
			if(jump)
				climbState = ClimbState.Jump;
			else
				climbState = ClimbState.Fall;
			// The controller stays off until ClimbMove completes, so the interpolation is not
			// blocked by the wall.
			controller.enabled = false;
		}
		else if(vertical < 0f && GroundBelow(transform.position, out getUpPos)) {
			// Moving down onto nearby ground leaves the wall through the GetUp outcome, which ends
			// in Run and crouch.
			climbObjectiveNormal = -transform.forward;
			climbObjectivePoint = getUpPos;
			climbState = ClimbState.GetUp;	
			animator.SetBool("IsClimbMoving", false);
			controller.enabled = false;
		}
		else if(vertical > 0f && RoofAboveHead(transform.position)) {
			// Moving up under a roof just stops the animation and does nothing else.
			animator.SetBool("IsClimbMoving", false);
			return;
		} else if(horizontal != 0f && CheckFinalClimbPosition(transform.position, horizontal * transform.right, out climbObjectivePoint, out climbObjectiveNormal)) {
			climbState = ClimbState.Move;
			if(horizontal > 0f)
				animator.SetBool("IsClimbMovingRight", true);
			else if (horizontal < 0f)
				animator.SetBool("IsClimbMovingLeft", true);
			// Otherwise the step offset is tried at full length, then at half, always probing
			// toward the wall along forward.
			controller.enabled = false;
		} else if(CheckFinalClimbPosition(transform.position + climbObjective, transform.forward, out climbObjectivePoint, out climbObjectiveNormal)
		  ||	CheckFinalClimbPosition(transform.position + climbObjective / 2f, transform.forward, out climbObjectivePoint, out climbObjectiveNormal)) {
			// The straight path to the new hold must be free of climbable geometry.
			if(!Utils.CheckTrajectory(transform.position, transform.forward, climbObjectivePoint, Utils.playerClimbMask)) {
				Debug.Log("Climb path in contact");
				return;
			}
			climbState = ClimbState.Move;
			if(vertical > 0f || vertical < 0f) 
				animator.SetBool("IsClimbMoving", true);
			else if(horizontal > 0f)
				animator.SetBool("IsClimbMovingRight", true);
			else if (horizontal < 0f)
				animator.SetBool("IsClimbMovingLeft", true);
			controller.enabled = false;
		} else if(horizontal != 0f && CheckFinalClimbPosition(transform.position + horizontal * transform.right * (climbJump + radius) + transform.forward * (radius*2 + marginValue), -horizontal*transform.right, out climbObjectivePoint, out climbObjectiveNormal)
				||
			horizontal != 0f && CheckFinalClimbPosition(transform.position + horizontal * transform.right * (climbJump + radius) + transform.forward * (radius*2 + marginValue - shift), -horizontal * transform.right, out climbObjectivePoint, out climbObjectiveNormal)
				||
			horizontal != 0f && CheckFinalClimbPosition(transform.position + horizontal * transform.right * (climbJump + radius) + transform.forward * (radius*2 + marginValue + shift2), -horizontal * transform.right, out climbObjectivePoint, out climbObjectiveNormal)) {
			
			// The corner probe starts 0.5 plus a radius to the side and two radii plus the margin
			// forward, looking back along -right. This finds a wall face around an outside corner,
			// tried at three depths.
			if(!Utils.CheckTrajectory(transform.position, transform.forward, climbObjectivePoint, Utils.playerClimbMask)) {
				Debug.Log("Climb path in contact");
				return;
			}
			climbState = ClimbState.Move;
			if(horizontal > 0f)
				animator.SetBool("IsClimbMovingRight", true);
			else if (horizontal < 0f)
				animator.SetBool("IsClimbMovingLeft", true);
			controller.enabled = false;
		} else if(vertical > 0f && GroundAbove(transform.position, out climbObjectivePoint)) {
			// The path at mid-body height to the ledge must be clear. The climb-up then ends with
			// the player crouched on top.
			if(!Utils.CheckTrajectory(transform.position + controller.height * .5f * Vector3.up, meshTransform.forward, climbObjectivePoint + controller.height * .5f * Vector3.up, Utils.playerClimbMask)) {
				Debug.Log("Getup path in contact");
				return;
			}
			climbObjectiveNormal = -transform.forward;
			climbState = ClimbState.GetUp;
			controller.enabled = false;
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbing", false);
			// Leaving the climbing animation for the crouch pose right away matches the crouch
			// that ClimbMove applies at the end.
			animator.SetBool("IsCrouching", true);
		} else {
			// No move was possible, so the movement animations are stopped.
			Debug.Log("Noooo");
			animator.SetBool("IsClimbMoving", false);
			animator.SetBool("IsClimbMovingRight", false);
			animator.SetBool("IsClimbMovingLeft", false);
		}
		
	}
	private void ClimbMove(bool jump, bool crouch) {
		// Presses during a move are buffered for the next ClimbWait.
		if(jump) jumpInMove = true;
		if(crouch) crouchInMove = true;
		// Progress t runs from 0 to 1 over timeClimbStep. For example, 0.0625 s into a step, t is
		// 0.5.
		float deltaTime = Time.time - climbStartTime;
		deltaTime = deltaTime / timeClimbStep;
		deltaTime = Mathf.Clamp(deltaTime, 0f, 1f);
		// The root interpolates only its yaw, from flattened normals. The mesh interpolates the
		// full normals, so it tilts with the wall.
		Vector3 endNormal2 = new Vector3(climbObjectiveNormal.x, 0, climbObjectiveNormal.z);
		endNormal2.Normalize();
		Vector3 origin2 = new Vector3(climbStartNormal.x, 0, climbStartNormal.z);
		origin2.Normalize();
		Quaternion currentRot2 = Quaternion.LookRotation(-origin2, Vector3.up);
		Quaternion objectiveRot2 = Quaternion.LookRotation(-endNormal2, Vector3.up);
		transform.rotation = Quaternion.Slerp(currentRot2, objectiveRot2, deltaTime);
		
		Quaternion currentRot = Quaternion.LookRotation(-climbStartNormal, Vector3.up);
		Quaternion objectiveRot = Quaternion.LookRotation(-climbObjectiveNormal, Vector3.up);
		meshTransform.rotation = Quaternion.Slerp(currentRot, objectiveRot, deltaTime);
		
		// Position is interpolated linearly, so a step covers its distance at constant speed.
		transform.position = climbStartPoint + (climbObjectivePoint - climbStartPoint) * deltaTime;
		// At the end of the step the controller is re-enabled, and the sub-state picks the next
		// state.
		if(deltaTime >= 1) {
			 
			controller.enabled = true;
			if(climbState == ClimbState.Move) {
				climbState = ClimbState.Wait;
			} else if (climbState == ClimbState.Fall) {
				SetEjectState(-transform.forward, false, 0.2f);
			} else if(climbState == ClimbState.Jump) {
				Debug.Log("Jump");
				// A wall jump costs one unit of climb force, clamped to between zero and the
				// maximum.
				SaveData.hero.climbForce = Mathf.Clamp(SaveData.hero.climbForce - 1f, 0f, SaveData.hero.climbForceMax);
				SetJumpState(Vector3.zero);
			} else {
				SetRunState();
				Crouch();
			}			
		}
	}
	private void Climb(float vertical, float horizontal, bool jump, bool crouch) {
		// Climb force drains one unit per second, and only while the game is in Play.
		if(GameManager.GetInGameState() == GameManager.InGameState.Play)
			SaveData.hero.climbForce -= Time.deltaTime;
		// When force runs out, the current step is allowed to finish. The player is then pushed
		// off backward with a 0.5 s eject.
		if(SaveData.hero.climbForce <= 0f) {
			SaveData.hero.climbForce = 0f;
			if(climbState == ClimbState.Wait){
				animator.SetBool("IsClimbMoving", false);
				animator.SetBool("IsClimbMovingRight", false);
				animator.SetBool("IsClimbMovingLeft", false);
				meshTransform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
				SetEjectState(-transform.forward, false, 0.5f);
				return;
			}
		}
		if(climbState == ClimbState.Wait) {
			ClimbWait(vertical, horizontal, jump, crouch);
		} else {
			ClimbMove(jump, crouch);
		}
	}
	private void Grappling() {
		// Travels at 50 units per second: t = elapsed × 50 / distance, so a 10-unit pull takes 0.2
		// s.
		Vector3 toTarget = climbObjectivePoint - climbStartPoint;
		float dist = toTarget.magnitude;
		float grappleSpeed = 50f;
		float deltaTime = (Time.time - climbStartTime) * grappleSpeed / dist;
		deltaTime = Mathf.Clamp(deltaTime, 0f, 1f);
		Vector3 direction = toTarget.normalized;
		Vector3 right = Vector3.Cross(Vector3.up, direction);
		Vector3 up = Vector3.Cross(direction, right);
		// The mesh faces the direction of travel, with its up axis kept perpendicular to it.
		Quaternion rotation = Quaternion.LookRotation(direction, up);
		meshTransform.rotation = Quaternion.Slerp(meshTransform.rotation, rotation, 1f);
		transform.position = climbStartPoint + (climbObjectivePoint - climbStartPoint) * deltaTime;
		lineRenderer.enabled = true;
		// The rope runs from the right hand bone to the target plus the eye offset. The texture is
		// tiled by the rope's length so the pattern does not stretch.
		lineRenderer.SetPosition(0, rightHandTransform.position);
		lineRenderer.SetPosition(1, climbObjectivePoint + eyePosition);

		lineRenderer.SetColors(Color.magenta, Color.blue);
		lineRenderer.SetVertexCount(2);
        lineRenderer.SetWidth(.2f,.2f);	
		lineRenderer.material.mainTextureScale = new Vector2((rightHandTransform.position - climbObjectivePoint - eyePosition).magnitude, 1f);
		if(Camera.main != null) {
			Camera.main.GetComponent<MouseCameraControl>().SetFov(85f, 0.1f);
		} else Debug.LogError("Camera.main null? dans maincharacter.cs");
		
		// A speed trail spawns with probability 5 × deltaTime per frame, which averages about five
		// per second.
		if(UnityEngine.Random.Range(0f, 1f) < Time.deltaTime * 5f) {
			GameObject go = Utils.Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"));
			go.transform.position = transform.position + UnityEngine.Random.Range(-4f, 4f) * transform.up + UnityEngine.Random.Range(-4f, 4f) * transform.right + UnityEngine.Random.Range(3f, 6f) * transform.forward;
			go.GetComponent<SpeedTrailParticle>().target = transform;
		}
		
		
		// On arrival the player is attached to the wall at the grapple target.
		if(deltaTime >= 1) {
			controller.enabled = true;
			SetClimbingState(climbObjectivePoint, climbObjectiveNormal);
		}
	}
	private void Jump(float vertical, float horizontal) {
		// Horizontal speed is rebuilt each frame from camera-relative input at run speed, plus the
		// slide impulse. The impulse's Lerp parameter is the time since the jump, so the impulse
		// is gone after one second.
		Vector3 airDirection = GetDirectionFromCamera(vertical, horizontal);
		Vector3 lastDirection = new Vector3(moveDirection.x, 0, moveDirection.z);
		// The vertical part of the impulse is removed first, so only the horizontal carry fades.
		Vector3 impulseTerm = Vector3.Lerp(moveDirectionImpulse - Vector3.up * moveDirectionImpulse.y, Vector3.zero, Time.time - timeAtStateStart);
		lastDirection = impulseTerm + airDirection * runSpeed;
		float maxJumpSpeed = 30f;
		// Hitting a ceiling cancels all velocity. Otherwise only the vertical speed is kept,
		// clamped to ±30.
		if((contactFlags & CollisionFlags.Above) != 0) {
			moveDirection = Vector3.zero;
			Debug.Log("up contact ");
		} else {
			// Horizontal speed is not kept between frames, so air control replaces momentum apart
			// from the impulse.
			moveDirection = new Vector3(0f, Mathf.Clamp(moveDirection.y, -maxJumpSpeed, maxJumpSpeed), 0f);
		}
		moveDirection = moveDirection + Physics.gravity * Time.deltaTime;
		moveDirection = moveDirection + lastDirection;
		CharacterSmoothOrient(moveDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		// After a second in the air, the field of view widens and speed trails appear below the
		// player.
		if(Time.time > timeAtStateStart + 1f) {
			if(Camera.main != null) {
				Camera.main.GetComponent<MouseCameraControl>().SetFov(85f, 0.1f);
			} else Debug.LogError("Camera.main null? dans maincharacter.cs");
			
			if(UnityEngine.Random.Range(0f, 1f) < Time.deltaTime * 5f) {
				GameObject go = Utils.Instantiate(Resources.Load("Prefabs/Effects/speedTrailParticle"));
				go.transform.position = transform.position + UnityEngine.Random.Range(-8f, 0f) * transform.up + UnityEngine.Random.Range(-4f, 4f) * transform.right + UnityEngine.Random.Range(-4f, 4f) * transform.forward;
				go.GetComponent<SpeedTrailParticle>().target = transform;
			}
		}
		Debug.Log("jump " + (Time.time - timeAtStateStart) + " s - " + moveDirection.y + " - " + transform.position);
		// Priority on contact: grab a wall, then land, then slide.
		if(ClimbTransition(transform.position, transform.forward, out climbObjectivePoint, out climbObjectiveNormal, lastState == State.Climb)) {
			SetClimbingState(climbObjectivePoint, climbObjectiveNormal);
		} else if(RunTransition(transform.position)) {
			// Falls longer than 1.5 s, or faster than 10 downward, end in the heavy landing.
			if(Time.time - timeAtStateStart > 1.5f || moveDirection.y < -10f)
				SetLandingState();
			else
				SetRunState();
		} else if(SlideTransition(transform.position)) {
			SetSlideState();
		}
	}
	private void Landing() {
		// The player is held still for 0.8 s, and Block shows the crouch pose meanwhile.
		timeSinceLanding += Time.deltaTime;
		moveDirection = Vector3.zero;
		animator.SetBool("IsCrouching", Input.GetButton("Block"));
		CharacterSmoothOrient(moveDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		if(timeSinceLanding > 0.8f) {
			SetRunState();
		}
	}
	private void Eject() {
		// Ballistic motion with no input. Wall grab, landing and slide are checked before the
		// timeout turns it into a plain fall.
		moveDirection = moveDirection + Physics.gravity * Time.deltaTime;
		CharacterSmoothOrient(moveDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		if(ClimbTransition(transform.position, transform.forward, out climbObjectivePoint, out climbObjectiveNormal)) {
			SetClimbingState(climbObjectivePoint, climbObjectiveNormal);
		} else if(RunTransition(transform.position)) {
			SetRunState();
		} else if(SlideTransition(transform.position)) {
			SetSlideState();
		} else if(Time.time > timeAtStateStart + stunnedTime) {
			SetJumpState(moveDirection, false);
		}
	}
	private void Slash() {
		// A slash always shows the staff, replacing any other held item.
		if(selectedItem != ItemName.Bo) {
			HideHeldItem(selectedItem);
			selectedItem = ItemName.Bo;
			ShowHeldItem(selectedItem);
		}
		// The lunge starts from standstill when there is contact under the feet.
		if(lastUnderFrame.contact) {
			moveDirection = Vector3.zero;
		}
		Vector3 attackDirection = new Vector3(autoAimDirection.x, 0f, autoAimDirection.z);
		SetRunSmokeRate(autoAimDirection.magnitude);
		attackDirection.Normalize();
		Vector3 runDirection = CorrectDirection(attackDirection);
		// Horizontal distance left to the lunge point.
		Vector3 distXZ = transform.position - autoAimPosition;
		distXZ = distXZ - distXZ.y * Vector3.up;	
		
		

		// Lunge speed is twice the remaining distance, so the approach slows down. At 3 units away
		// it is 6 units per second, and within 0.05 it stops.
		if(distXZ.magnitude > 0.05f) {
			moveDirection = distXZ.magnitude * 2f * runDirection + moveDirection.y * Vector3.up;
		} else {
			moveDirection = new Vector3(0f, moveDirection.y, 0f);
		}
		moveDirection = moveDirection + Physics.gravity * Time.deltaTime;
		
		CharacterSmoothOrient(attackDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		// The mega attack uses a 1.3 × 2.5 × 1.3 hit box, impact power 6 and damage 5. Normal
		// swings use a 0.9 × 1.2 × 0.9 box, and damage equals the combo step.
		if(animator.GetInteger("AttackNumber") == 100) {
			heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(1.3f, 2.5f, 1.3f); 
			heldItem[(int)ItemName.Bo].GetComponent<Weapon>().impactPower = 6f;
			heldItem[(int)ItemName.Bo].GetComponent<Weapon>().damage = 5f;
			foreach(MeleeWeaponTrail mt in heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>()) {
				mt.Emit = animator.GetFloat("AttackHitR") > 0f;
			}
		} else {
			heldItem[(int)ItemName.Bo].GetComponent<BoxCollider>().size = new Vector3(.9f, 1.2f, .9f);
			heldItem[(int)ItemName.Bo].GetComponent<Weapon>().impactPower = 3f;
			// Damage grows with the combo: 1 for the first swing, 2 for the second, and so on.
			heldItem[(int)ItemName.Bo].GetComponent<Weapon>().damage = animator.GetInteger("AttackNumber");
			heldItem[(int)ItemName.Bo].GetComponent<MeleeWeaponTrail>().Emit = animator.GetFloat("AttackHitR") > 0f;
		}
		
	}
	public void EndSlash() {
		// Does nothing outside Slash. Afterward, a fall takes priority, then a buffered combo
		// swing, then Run.
		if(state == State.Slash) {
			Debug.Log(Time.time + " End Attack");
			foreach(MeleeWeaponTrail mt in heldItem[(int)ItemName.Bo].GetComponentsInChildren<MeleeWeaponTrail>()) {
				mt.Emit = false;
			}
			if(timeInAir > timeInAirBeforeJump && moveDirection.y < 0)
				SetJumpState(moveDirection, false);
			else if(nextSlash)
				SetSlashState();
			else
				SetRunState();
		}
	}
	private void Stunned() {
		// Grounded and not rising: the player holds position. Otherwise knockback follows gravity.
		if(lastUnderFrame.contact && moveDirection.y <= 0) {
			moveDirection = Vector3.zero;
		} else {
			moveDirection = moveDirection + Physics.gravity * Time.deltaTime;
		}
		CharacterMove(moveDirection * Time.deltaTime);
		// Facing away from the knockback turns the player toward the hit.
		CharacterSmoothOrient(-moveDirection);
		// Here stunnedTime holds the Time.time when the stun began. With zero life, the player
		// stays stunned in the sleeping pose.
		if(Time.time > stunnedTime + stunnedDelay && SaveData.hero.life > 0) {
		   SetRunState();
		} else if(SaveData.hero.life == 0) {
			animator.SetBool("IsSleeping", true);
		}
	}
	private void Swim(bool jump, float verticalRaw, float horizontalRaw) {
		if(lastUnderFrame.contact) {
			moveDirection = Vector3.zero;
		} else 
			moveDirection = new Vector3(0f, moveDirection.y, 0f);
		// Depth is measured from 0.45 below the reference height. Sinking more than 2 below that
		// is replaced by a slow rise.
		float depth = transform.position.y - (swimRef.y - 0.45f); // Position du composant
		if(depth < -2f) {
			moveDirection = Vector3.up * 0.5f;
		}	
		
		// Without the swim ability, input and jump are disabled, and the backup routine starts
		// once.
		if(SaveData.hero.swimEnabled == false) {
			if(hasDrown == false){ 
				hasDrown = true;
				StartCoroutine(Utils.BackUp());
				Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRef.y, transform.position.z), Quaternion.identity);
			}
			inputDirection = Vector3.zero;
			jump = false;
		}
			
		float coeffForce = 1.3333334f;		
		
		// Depth is clamped to between −1 and 0, so buoyancy is capped at full immersion.
		depth = Mathf.Clamp(depth, -1f, 0f);
		moveDirection = moveDirection + Physics.gravity * Time.deltaTime ;
		if(Time.time - timeAtStateStart > 0.2f) {
			// Buoyancy starts after 0.2 s. At depth −0.75, the factor 1.333 × −0.75 = −1 exactly
			// cancels gravity, so the body floats at about 1.2 below the reference height.
			moveDirection += Physics.gravity * Time.deltaTime * (coeffForce * depth);
			// Multiplying velocity by 0.93 each frame damps the bobbing.
			moveDirection = moveDirection * .93f;
		}
		// Swimming also refills climb force after one second in the state.
		if(Time.time - timeAtStateStart > timeBeforeForceRefill) {
			SaveData.hero.climbForce += climbForceReloadSpeed * Time.deltaTime;	
			if(SaveData.hero.climbForce > SaveData.hero.climbForceMax)
				SaveData.hero.climbForce = SaveData.hero.climbForceMax;
		}
		bool isDoingStuff = (verticalRaw != 0f || horizontalRaw != 0f) || inputDirection.magnitude > 0.35f;
		animator.SetBool("IsSwimming", isDoingStuff);
		timeSinceLastSwimSound += Time.deltaTime;
		if(isDoingStuff && timeSinceLastSwimSound > 0.8f) {
			timeSinceLastSwimSound = 0f;
		}
		
		moveDirection = moveDirection + swimSpeed * inputDirection;
		CharacterSmoothOrient(inputDirection);
		CharacterMove(moveDirection * Time.deltaTime);
		
		// The player can leave the water by jumping only when within 0.9 of the float line and not
		// sinking faster than 0.1.
		if(enableJump && jump && depth > -.9f && moveDirection.y >= -0.1f) { // sauter hors de l'eau
			 SetJumpState(moveDirection, true);
		}
		// Touching ground returns to Run only once the player's y is within 0.65 of a body height
		// (1.04 standing) below the surface.
		if(RunTransition(transform.position)) {
			// On a touché le sol !
			if(transform.position.y > swimRef.y - controller.height * .65f) { // à peu près à la hauteur
				SetRunState();
			}
		}
	}

	private void Drown(bool jump) {
		
		// Drowning starts the backup routine and bubbles once per entry.
		if(hasDrown == false){ 
			hasDrown = true;
			StartCoroutine(Utils.BackUp());
			Utils.Instantiate("Prefabs/Effects/Particles/bubbles", new Vector3(transform.position.x, swimRef.y, transform.position.z), Quaternion.identity);
		}
		// The player sinks with gravity until one body height below the surface, then stops.
		if(transform.position.y > swimRef.y - controller.height) {
			moveDirection = new Vector3(0f, moveDirection.y, 0f);
			moveDirection = moveDirection + Physics.gravity * Time.deltaTime  ;
		} else {
			moveDirection = Vector3.zero;
		}
		CharacterSmoothOrient(Vector3.zero);
		// Movement goes straight to the transform, bypassing the controller and its collisions.
		transform.position = transform.position + moveDirection * Time.deltaTime;
	}

	void Turtle(bool jump, float verticalRaw, float horizontalRaw) {
		// While riding, the turtle carries the player. Only the crouch pose and the facing toward
		// aim or input are handled here.
		animator.SetBool("IsCrouching", (Input.GetButton("Block") || Input.GetButton("Jump")));
		Vector3 orientDirection = inputDirection;
		if(animator.GetInteger("IsAimingNb") != 0 || animator.GetBool("IsFightIdle")) {
			orientDirection = GetCurrentTargetPosition() - transform.position;
			orientDirection = orientDirection - orientDirection.y * Vector3.up;
		}
		CharacterSmoothOrient(orientDirection);
	}

	private void Move(float vertical, float horizontal, float verticalRaw, float horizontalRaw, bool jumpDown, bool jump, bool crouchDown) {
		// Timers advance once per physics step, whatever the state.
		timeSinceLastSlash += Time.deltaTime;
		timeSinceLastGround += Time.deltaTime;
		// Input direction is rebuilt before dispatch, so every state handler sees this step's
		// input.
		inputDirection = GetDirectionFromCamera(vertical, horizontal);

		// At most one handler runs per step. A state change inside it takes effect from the next
		// step.
		if(state == State.Slide)
			Slide(horizontal, jump);
		else if(state == State.Run)
			Run(verticalRaw, horizontalRaw, jump);
		else if(state == State.Jump)
			Jump(vertical, horizontal);
		else if(state == State.Eject)
			Eject();
		else if(state == State.Climb)
			Climb(verticalRaw, horizontalRaw, jumpDown, crouchDown);
		else if(state == State.Graple)
			Grappling();
		else if(state == State.Slash)
			Slash();
		else if(state == State.Stunned)
			Stunned();
		else if(state == State.Swim)
			Swim(jump, verticalRaw, horizontalRaw);
		else if(state == State.Drown)
			Drown(jump);
		else if(state == State.Turtle) {
			Turtle(jump, verticalRaw, horizontalRaw);
		} else if(state == State.Landing) {
			Landing();
		}
		// After moving, the teleport check runs, and the water effects get the running and jumping
		// flags, velocity and input strength.
		TeleportUtils.CheckTeleport();
		waterContact.SetParams(state == State.Run, state == State.Jump, moveDirection, inputDirection.magnitude);
	}

	private void ContextualAction() {
		Debug.Log("Contextual Action!");
		// Resets the hold timer for the primary control, so the press that triggered the action
		// does not count as a charge.
		timeSinceDown[(int)SaveData.controls.primary] = 0f;
		// The first save records a story flag and takes a screenshot before the save menu opens.
		if(action == Action.Save) {
			Debug.Log("Run Save Menu");
			if(!SaveData.story.ContainsKey("firstSaveDone")) SaveData.story.Add("firstSaveDone", "Done");
			mainCamera.GetComponent<MouseCameraControl>().TakeScreenshot();
			MenuManager.Get().RunSaveMenu();
		}
		if(action == Action.Speak) {
			// NPC, Text and Chest triggers sit on a child of the object carrying the component, so
			// the lookup goes through the parent.
			NPC npc = actionObject.transform.parent.gameObject.GetComponent<NPC>();
			npc.Speak();
			npc.SpeakToPlayer();
			speaking = true;
			speakingGoal = npc.transform.position;
		}
		if(action == Action.Look) {
			Text text = actionObject.transform.parent.gameObject.GetComponent<Text>();
			text.Look();
			speaking = true;
			speakingGoal = text.transform.position;
		}
		if(action == Action.OpenDoor) {
			Door door = actionObject.GetComponent<Door>();
			// A door that has a switch cannot be opened by hand, and a dialog plays instead.
			if(door.HasSwitch()) { // Il faut un switch
				MasterManager.Get().GetComponent<DialogPlayer>().Play("closedDoor");
			} else {
				door.Switch();
			}
		}
		if(action == Action.OpenSwitch) {
			Switch swit = actionObject.GetComponent<Switch>();
			// A switch needs a powered energy source, and then either no key or a story entry
			// named after the key plus "Found". Chests use the same key rule.
			if(!swit.CheckEnergySource()) {
				MasterManager.Get().GetComponent<DialogPlayer>().Play("offSwitch");
			}
			else if(swit.key == "" || SaveData.story.ContainsKey(swit.key + "Found")) {
				swit.ActiveSwitch();
			}
			else {
				MasterManager.Get().GetComponent<DialogPlayer>().Play("keySwitch");
			}
		}
		if(action == Action.ActivateEnergySource) {
			EnergySource es = actionObject.GetComponent<EnergySource>();
			if(es.IsSwitchable()) es.Switch();
			else {
				MasterManager.Get().GetComponent<DialogPlayer>().Play("energySource");
			}
			Debug.Log(es.isOn);
		}
		if(action == Action.OpenChest) {
			Chest chest = actionObject.transform.parent.gameObject.GetComponent<Chest>();
			if(chest.key == "" || SaveData.story.ContainsKey(chest.key + "Found"))
				chest.Open();
		}
		if(action == Action.Swim) {
			// Dismounting jumps off with half the turtle's current velocity as the horizontal
			// direction.
			SetJumpState(gameObject.GetTopParent().GetComponent<TurtleControl>().GetMoveDirection() / 2f);
		}
		if(action == Action.Turtle) {
			// Calls the turtle with a zero reference, so swimRef.y becomes 0 while riding.
			SetTurtleState(Vector3.zero);
		}
		
		if(action == Action.LoadLevel) {
			LevelLoader ll = actionObject.GetComponent<LevelLoader>();
			StoryManager.Get().LoadLevel(ll.levelName, ll.id);
		}
	}

	private bool IsAimingEnabled() {
		// Aiming is allowed only when standing still in Run or while riding the turtle.
		return (state == State.Run && !animator.GetBool("IsRunning")) || state == State.Turtle;
	}
	private void ActionYes(ItemName i) {
		// Under a forced crouch, or with the item not enabled, holding the button does nothing.
		if(IsCrouchMandatory(transform.position)) return;
		if(!SaveData.hero.items[(int)i].enabled) return;
		
		lastTimeSinceDown[(int)i] = timeSinceDown[(int)i]; // Pour regarder si on vient d'atteindre la charge complete
		// The hold timer grows only while the player is not running. Running resets the charge.
		if(!animator.GetBool("IsRunning"))
			timeSinceDown[(int)i] += Time.deltaTime;
		else 
			timeSinceDown[(int)i] = 0f;
		
		if(i == ItemName.Bo) {
			timeSinceLastSlash = 0f;
			// Holding the staff for more than 0.2 s while standing in Run shows the charge pose
			// (AttackNumber 99). Running cancels it back to 0.
			if(timeSinceDown[(int)i] > 0.2f && state == State.Run && !animator.GetBool("IsRunning"))
				animator.SetInteger("AttackNumber", 99);
			else if(animator.GetBool("IsRunning"))
				animator.SetInteger("AttackNumber", 0);
			// Radiance particles spawn once, on the frame the hold time first passes the charge.
			// Below the charge, the staff's particles are kept off.
			if(timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge) {
				if(lastTimeSinceDown[(int)i] <= SaveData.hero.items[(int)i].charge) {
					GameObject particle = Utils.Instantiate("Prefabs/Effects/Particles/radianceParticles", heldItem[(int)ItemName.Bo].transform.position, Quaternion.identity);
					particle.transform.parent = heldItem[(int)ItemName.Bo].transform;
				}
			} else {
				foreach(ParticleSystem ps in heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>()) {
					ps.enableEmission = false;
				}
			}
		}
		// Aiming runs every held frame for items other than the flute and staff, updating weapon,
		// weapon2target and weaponDistance.
		if(i > 0) {
			if(i != ItemName.Flute && i != ItemName.Bo)
				Aim(i);

			if(i == ItemName.Flute && !animator.GetBool("IsRunning")) {
				// The flute plays while standing. Echoes are limited to one per 0.2 s, its cloth
				// slowly relaxes, and the day time advances at 0.2 per second of playing.
				if (lastMusicTime + musicDelay < Time.time) {
					Utils.Instantiate("Prefabs/Utils/musicEcho", transform.position + controller.height * Vector3.up * .8f, Quaternion.identity);
					Utils.Instantiate("Prefabs/Effects/musicTrail", transform.position + controller.height * Vector3.up * .8f, UnityEngine.Random.rotationUniform);
					lastMusicTime = Time.time;
				}
				foreach(InteractiveCloth ic in heldItem[(int)ItemName.Flute].GetComponentsInChildren<InteractiveCloth>()) {
					ic.damping = Mathf.Lerp(ic.damping, 0.1f, 0.05f);
					ic.bendingStiffness = Mathf.Lerp(ic.bendingStiffness, 0f, 0.05f);
				}
				DayManager.Get().normalizedTime += Time.deltaTime * .2f;
			}
			// After 0.1 s of holding, an aimable state and non-zero ammo, the item is drawn and
			// the others are put away. Otherwise aiming is dropped and any non-staff item is
			// hidden.
			if(IsAimingEnabled()
				&& timeSinceDown[(int)i] > 0.1f
				&& SaveData.hero.items[(int)i].ammo != 0) {
				if(i != ItemName.Bo)
					animator.SetInteger("IsAimingNb", (int)i);
				else 
					animator.SetInteger("IsAimingNb", 0);
				selectedItem = i;
				HideAllHeldItemsExcept((int)i);
				ShowHeldItem(i);
				if(i != ItemName.Bo && i != ItemName.Flute) showTarget = true;
				if(i == ItemName.Flute) EnableNotes();
			} else {
				animator.SetInteger("IsAimingNb", 0);
				if(i != ItemName.Bo) {
					HideHeldItem(i);
					selectedItem = ItemName.None;
				}
				showTarget = false;
				DisableNotes();
			}
		}
	}
	
	public void ActionNo(ItemName i) {
		// Releasing or switching resets the charge.
		timeSinceDown[(int)i] = 0f;
		if(i == ItemName.Bo) {
			foreach(ParticleSystem ps in heldItem[(int)ItemName.Bo].GetComponentsInChildren<ParticleSystem>()) {
				ps.enableEmission = false;
			}
		}
		// Only a selected item after the staff in ItemName order is put away, and its reticle and
		// aim direction are cleared.
		if(i == selectedItem && i > ItemName.Bo)  {
			animator.SetInteger("IsAimingNb", 0);
			
			HideHeldItem(i);
			selectedItem = ItemName.None;
			showTarget = false;
			weapon2target = Vector3.zero;
			DisableNotes();
		}
	}

	private void ActionDown(ItemName i) {
		// A new press restarts the charge, except under a forced crouch.
		if(IsCrouchMandatory(transform.position)) return;
		timeSinceDown[(int)i] = 0f;
	}
	
	private void ActionUp(ItemName i) { // UP seulement s'il y a des actions differentes de up/Down
		// Release handling needs an enabled item and no forced crouch.
		if(IsCrouchMandatory(transform.position)) return;
		if(!SaveData.hero.items[(int)i].enabled) return;
		if(i == ItemName.Bo) {
			Debug.Log(Time.time + "actionUp & Bo " + timeSinceDown[(int)i] );
			// In Run, a release after full charge triggers the mega attack, and a shorter one
			// triggers a slash. During a swing, a release while AttackNext is positive buffers the
			// next combo swing.
			if(state == State.Run && timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge )
				SetMegaAttackState();
			else if(state == State.Run)
				SetSlashState();
			else if(state == State.Slash && animator.GetFloat("AttackNext") > 0f)
				SetNextSlash();
			timeSinceDown[(int)i] = 0f;
		} else {
			if(!IsAimingEnabled()) return;
			// Projectile items fire only with ammo, full charge and a known aim direction. A zero
			// weapon2target means Aim has not run.
			if(i == ItemName.Arrow || i == ItemName.Stones || i == ItemName.Bomb || i == ItemName.RegenFruit || i == ItemName.MagneticArrow) {
				if(SaveData.hero.items[(int)i].ammo != 0
					&& timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge
					&& weapon2target != Vector3.zero) {
					// The projectile spawns at the muzzle point from Aim and is registered with
					// TeleportUtils.
					GameObject item = Utils.Instantiate(SaveData.hero.items[(int)i].prefab, weapon, Quaternion.identity);
					TeleportUtils.AddToTeleportList(item);
					item.transform.LookAt(weapon + weapon2target);
					Debug.Log("w2t " + weapon2target);
					// Launch velocity is the unit aim direction times the item's v0. Ammo then
					// drops by one.
					item.GetComponent<Projectile>().v0 = weapon2target * SaveData.hero.items[(int)i].v0;
					item.GetComponent<Projectile>().origin = gameObject;
					item.GetComponent<Projectile>().range = SaveData.hero.items[(int)i].range;
					SaveData.hero.items[(int)i].ammo--;
					timeSinceDown[(int)i] = 0f;
				}
			} else if(i == ItemName.Grapple && weapon2target != Vector3.zero
						&& weaponDistance < SaveData.hero.items[(int)i].range && weaponDistance > 0f
						&& timeSinceDown[(int)i] > SaveData.hero.items[(int)i].charge) {
				// The grapple needs a valid aim distance and full charge, and pulls toward the
				// hold CheckFinalClimbPosition found in Aim.
				SetGrapleState(targetPoint, targetNormal);
				timeSinceDown[(int)i] = 0f;
			}
		}
		
	}
	
	private void Update() {
		// Blur is applied each frame while life is exactly 1. At zero life, time slows toward a
		// quarter speed.
		if(SaveData.hero.life == 1f) {
			Camera.main.GetComponent<MouseCameraControl>().SetBlur(2f);
		}
		if(SaveData.hero.life == 0f) {
			Utils.TimeScale(Mathf.Lerp(Time.timeScale, 0.25f, Time.deltaTime * 4f));
		}
		// Outside Play, or with input disabled, all press flags are dropped so that returning does
		// not replay them.
		if(GameManager.GetGameState() != GameManager.GameState.Scene
			|| GameManager.GetInGameState() != GameManager.InGameState.Play
			|| !enableInput) {
			fire1DownDuringPlay = false;
			fire2DownDuringPlay = false;
			fire3DownDuringPlay = false;
			jumpDownDuringPlay = false;
		}
		// Input is ignored during cutscenes, dialogs and screen fades.
		if(GameManager.GetGameState() != GameManager.GameState.Scene)
			return;
		
		if(GameManager.GetInGameState() == GameManager.InGameState.Cutscene
			|| GameManager.GetInGameState() == GameManager.InGameState.Dialog
			|| FadeScreenManager.Get().GetFactor() < 1f)
			return;
		
		// The weapon menu and link menu buttons toggle between Play and their menu. Escape closes
		// the link menu.
		if(Input.GetButtonDown("Weapon Menu") && enableInput) {
			if(GameManager.GetInGameState() == GameManager.InGameState.Play)
				GameManager.SetWeaponMenuInGameState();
			else if(GameManager.GetInGameState() == GameManager.InGameState.WeaponMenu)
				GameManager.SetPlayInGameState();
		}
		
		if(Input.GetButtonDown("Inventory") && SaveData.story.ContainsKey("linkFound") && enableInput) {
			Debug.Log("TAB & linkFound");
			if(GameManager.GetInGameState() == GameManager.InGameState.Play)
				GameManager.SetLinkMenuInGameState();
			else if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
				GameManager.SetPlayInGameState();	
		}
		if(SaveData.story.ContainsKey("linkFound") && Input.GetKeyDown(KeyCode.Escape) ) {
			if(GameManager.GetInGameState() == GameManager.InGameState.LinkMenu)
				GameManager.SetPlayInGameState();
		}
		
		// Everything after this line runs only in Play, and not during the first 0.1 s after Play
		// resumes.
		if(GameManager.GetInGameState() != GameManager.InGameState.Play)
				return;
		
		if(GameManager.timeSincePlay < 0.1f) return;
		
		// Jump and Block presses are stored for FixedUpdate, which clears them after one physics
		// step.
		if(Input.GetButtonDown("Jump") && enableInput) {
			jumpDownDuringPlay = true;
			jumpDown = true;
		}
		if(Input.GetButtonDown("Block") && enableInput)
			blockDown = true;
		
		// With actions disabled, the fire buttons and the rest of item handling are skipped.
		if(!enableAct)
			return;
		
		if(Input.GetButtonDown("Fire1") && enableInput) {
			fire1DownDuringPlay = true;
		}
		if(Input.GetButtonDown("Fire2") && enableInput) {
			fire2DownDuringPlay = true;
		}
		if(Input.GetButtonDown("Fire3") && enableInput) {
			fire3DownDuringPlay = true;
		}
		
		// Zero life ends the run by loading the title menu.
		if(SaveData.hero.life <= 0) {
			SaveData.hero.life = 0;
			StoryManager.Get().LoadLevel("titleMenu");
		}
		// Owning the conch while swimming where a turtle can spawn offers the Turtle action.
		// Riding offers the dismount.
		if(state == State.Swim && SaveData.hero.items[(int)ItemName.Conch].enabled && TurtleControl.IsSpawnable(transform.position)) {
			action = Action.Turtle;
		}
		if(state == State.Turtle) {
			action = Action.Swim;
		}
		// Holding Fire2 charges the secondary item and releases the others. Releasing Fire1
		// meanwhile fires the secondary item. Fire3 works the same way for the tertiary item.
		if(fire2DownDuringPlay && Input.GetButton("Fire2") && SaveData.controls.secondary != ItemName.None) {
			ActionNo(ItemName.Bo);
			if(SaveData.controls.tertiary != SaveData.controls.secondary)
				ActionNo(SaveData.controls.tertiary);
			ActionYes(SaveData.controls.secondary);
			if(fire1DownDuringPlay 
				&& Input.GetButtonUp("Fire1")) {
				ActionUp(SaveData.controls.secondary);
			}
		} else if(fire3DownDuringPlay && Input.GetButton("Fire3") 
							&& SaveData.controls.tertiary != ItemName.None) {
			ActionNo(ItemName.Bo);
			if(SaveData.controls.tertiary != SaveData.controls.secondary)
				ActionNo(SaveData.controls.secondary);
			ActionYes(SaveData.controls.tertiary);
			if(fire1DownDuringPlay 
				&& Input.GetButtonUp("Fire1")) {
				ActionUp(SaveData.controls.tertiary);
			}
		} else  {
			// With neither modifier held, Fire1 drives the staff or the contextual action.
			ActionNo(SaveData.controls.secondary);
			ActionNo(SaveData.controls.tertiary);
			// A Fire1 press with an action available runs the action and clears the press flag, so
			// the release does not also swing the staff.
			if(fire1DownDuringPlay && Input.GetButtonDown("Fire1") && action != Action.None) {
				fire1DownDuringPlay = false; // careful!
				ContextualAction();
			} else if (fire1DownDuringPlay && Input.GetButtonDown("Fire1")) ActionDown(ItemName.Bo);
			// Releasing Fire1 swings or buffers, and holding it charges the staff, but only while
			// no action is offered.
			if(fire1DownDuringPlay 
				&& Input.GetButtonUp("Fire1")) {
					ActionUp(ItemName.Bo);
			}
			if(fire1DownDuringPlay && Input.GetButton("Fire1") && action == Action.None)
				ActionYes(ItemName.Bo);
			else 
                ActionNo(ItemName.Bo);
		}
	}
	private void FixedUpdate() {
		// Falls back to ControlManager.Get when the tagged object was not found in Start.
		if(!controlManager) {
			Debug.Log("Alaaarm pas de controlManager!");
			controlManager = ControlManager.Get();
		}
		// The platform's movement since the last step is the change in world position of the
		// stored local point. The player is moved by that amount through the controller.
		if(activePlatform && activePlatform.tag == "MovingPlatform") {
			Vector3 newGlobalPlatformPoint = activePlatform.TransformPoint(activeLocalPlatformPoint);
			Vector3 moveDistance = (newGlobalPlatformPoint - activeGlobalPlatformPoint);
			
		    // The yaw change is taken from the platform's rotation delta. The delta is first
		    // corrected so it keeps the player's up axis.
		    if (moveDistance != Vector3.zero && controller.enabled) {
		    	controller.Move(moveDistance);
		    }
			
			// We always want the player to rotate with the platform, so we apply it's delta rotation.
			Quaternion newGlobalPlatformRotation = activePlatform.rotation * activeLocalPlatformRotation;
			Quaternion rotationDiff = newGlobalPlatformRotation * Quaternion.Inverse(activeGlobalPlatformRotation);
			
			// However we want to maintain our local up vector relative to the
			// platform, so we need to transform the rotation away from the
			// player's local up, rotate, and then transform back.
			rotationDiff = Quaternion.FromToRotation(rotationDiff * transform.up, transform.up) * rotationDiff;
			
			transform.rotation = rotationDiff * transform.rotation;
		}
		if(GameManager.GetGameState() == GameManager.GameState.Scene
			&& GameManager.GetInGameState() == GameManager.InGameState.Cutscene)
			return;
		
		// Instant Immobilisation durant une cutscene
		if(GameManager.GetGameState() != GameManager.GameState.Scene
			|| !enableInput) {
			// Outside a scene, with input disabled, outside Play, without a ControlManager, or
			// with movement disabled, Move still runs with zero input, so gravity and state timers
			// keep working.
			Move(0f, 0f, 0f, 0f, false, false, false);
		}
		else if(GameManager.GetInGameState() != GameManager.InGameState.Play
					|| controlManager == null) {
			Move(0f, 0f, 0f, 0f, false, false, false);
		}
		else if(enableMove) {
				// Climbing gets the jump press edge, so holding jump does not repeat wall jumps.
				// Run, Slide and Swim get the held button. The Block press is passed as the crouch
				// input used to let go of a wall.
				Move(controlManager.GetVertical(), controlManager.GetHorizontal(), controlManager.GetVerticalRaw(), controlManager.GetHorizontalRaw(), jumpDown && jumpDownDuringPlay, Input.GetButton("Jump"), blockDown);
		} else {
			Move(0f, 0f, 0f, 0f, false, false, false);
		}
		
		// Edge flags are cleared after use, so each press acts in exactly one physics step.
		jumpDown = false;
		blockDown = false;
		
		// Records the pose relative to the platform after moving, for the next step's carry.
		if(activePlatform != null && activePlatform.tag == "MovingPlatform") {
			activeGlobalPlatformPoint = transform.position;
			activeLocalPlatformPoint = activePlatform.InverseTransformPoint(transform.position);
			activeGlobalPlatformRotation = transform.rotation;
			activeLocalPlatformRotation = Quaternion.Inverse(activePlatform.rotation) * transform.rotation;
		}
		// The camera is updated after the player has moved, so it follows this step's position.
		autoAimTarget = FindAutoTarget(Input.GetAxis("Vertical"), Input.GetAxis("Horizontal"));
		
		mainCamera.GetComponent<MouseCameraControl>().UpdateCamera();
		Refresh3DGUI();
	}


	/* Triggers */

	void OnControllerColliderHit(ControllerColliderHit hit) {
		// Every contact is recorded, but only contacts confirmed by the back raycast update the
		// frames and counts.
		contactHits.Add(hit);
		lastContactHit = hit;
		Frame contactFrame = new Frame();
		Vector3 wallNormal = hit.normal;
		RaycastHit backTestHit;
		// Casts 0.2 back from 0.1 off the surface to get the true face normal, instead of the
		// capsule contact normal that controller hits report.
		bool backCheck = Physics.Raycast(hit.point + 0.1f * hit.normal, -hit.normal, out backTestHit, 0.2f, Utils.playerCollisionFrameMask);
		if(backCheck) {
			wallNormal = backTestHit.normal;
		} else {
			// Without the confirming hit, the contact is ignored for ground, wall and under
			// classification.
			return;
		}
		
		Debug.DrawRay(backTestHit.point, backTestHit.normal, Color.white, 3, false);
		Debug.DrawRay(backTestHit.point, backTestHit.normal / 2f, Color.red, 3, false);
		ComputeContactFrame(backTestHit.point, wallNormal, out contactFrame);
		contactFrames.Add(contactFrame);
		lastContactFrame = contactFrame;
		nbContacts++;
		// Walkable contacts become the ground frame, and their collider becomes activePlatform.
		// Climbable contacts become the wall frame. Roof contacts set neither.
		if(IsWalkable(backTestHit.normal)) {
			lastGroundFrame = contactFrame;
			lastGroundCollider = backTestHit.collider;
			activePlatform = lastGroundCollider.transform;
		}
		else if(IsClimbable(backTestHit.normal)) {
			// The wall frame feeds SlideTransition and Slide.
			lastWallFrame = contactFrame;
			lastWallCollider = backTestHit.collider;
		}
		// Contacts no higher than one radius above the feet count as under the player.
		if(backTestHit.point.y <= transform.position.y + controller.radius) {
			lastUnderFrame = contactFrame;
			lastUnderCollider = backTestHit.collider;
			// Lava under the feet deals 1 damage per frame, using the frame count as the hit id.
			if(backTestHit.collider.name.Contains("lavaZone"))
				Damage(1f, transform.forward, Time.frameCount, "lavaZone");
		}
	}
	
	void OnCollisionEnter(Collision c) {
		if(Utils.GetGuard(c.gameObject))
			Debug.Log("Contact guard");
		Debug.Log("Player Contact with " +Utils.GetFullName(c.gameObject));
	}
	
	void OnTriggerExit(Collider other) {
		// Auto switches toggle both while the player is inside them and again on leaving.
		if(other.tag == "Switch") {
			Switch swit = other.gameObject.GetComponent<Switch>();
			if(swit.type == Switch.SwitchType.Auto)
				swit.ActiveSwitch();
		}
	}
	void OnTriggerStay( Collider other ) { 
		// Contextual actions are offered only in Run with actions enabled, and in the priority
		// order below. Water entry is checked in any state.
		if(state != State.Run 
			|| GameManager.GetGameState() != GameManager.GameState.Scene
			|| !enableAct) {
			action = Action.None;
		}
		else if(other.tag == "SavePoint") {
			action = Action.Save;
			actionObject = other.gameObject;
		}
		else if(other.tag == "NPC" && other.transform.parent.GetComponent<NPC>().IsSpeakable()) {
			action = Action.Speak;
			actionObject = other.gameObject;
		}
		else if(other.tag == "Door" 
			&& action != Action.OpenSwitch && !other.gameObject.GetComponent<Door>().IsOpened()) {
			// A door is skipped if a switch was already offered, and once it is open.
			action = Action.OpenDoor;
			actionObject = other.gameObject;
		}
		else if(other.tag == "Switch") {
			Switch swit = other.gameObject.GetComponent<Switch>();
			// Auto switches fire on contact instead of offering an action.
			if(swit.type == Switch.SwitchType.Auto) {
				swit.ActiveSwitch();
			} else if(swit.IsSwitchable()) {
				action = Action.OpenSwitch;
				actionObject = other.gameObject;
			}
		} else if(other.tag == "EnergySource") {
			EnergySource es = other.gameObject.GetComponent<EnergySource>();
			action = Action.ActivateEnergySource;
			actionObject = other.gameObject;
		}
		else if(other.tag == "Chest" && !other.transform.parent.GetComponent<Chest>().IsOpened()) {
			action = Action.OpenChest;
			actionObject = other.gameObject;
		}
		else if(other.tag == "Text") {
			action = Action.Look;
			actionObject = other.gameObject;
		}
		else if(other.tag == "LevelLoader") {
			LevelLoader ll = other.GetComponent<LevelLoader>();
			// Direct loaders change level on entry. Others wait for Fire1.
			if(ll.directLoad) {
				StoryManager.Get().LoadLevel(ll.levelName, ll.id);
			} else {
				action = Action.LoadLevel;
				actionObject = other.gameObject;
			}
		}
		if(other.tag == "Water") {
			// Swimming starts when the feet are more than 1.28 below the water object's origin, 80
			// percent of the standing height.
			if(	transform.position.y < other.transform.position.y - 1.6f * .8f
				&& state != State.Swim
				&& state != State.Turtle ) {
				SetSwimState(other.transform.position);
			}
		}

	}
	
	/* Etape de rendu */
	/* 3DGUI */
	private float globalAlphaFactor = 1f;
	
	private void SetGlobalAlpha(float a) {
		// Opaque shaders are restored once, on crossing above 0.99. Transparent shaders are set
		// once on dropping below, and from then on only the alpha is updated.
		if(a > 0.99f && lastAlpha <= 0.99f) {
			foreach(MeshRenderer mr in renderers) {
				foreach(Material m in mr.materials) {
					m.shader = Shader.Find("Diffuse");
					Color c = m.color;
					m.color = new Color(c.r, c.g, c.b, 1f);
				}
			}
			foreach(SkinnedMeshRenderer smr in skinnedMeshRenderers) {
				smr.material.shader = Shader.Find("Toon/Lighted");
				Color c = smr.material.color;
				smr.material.color = new Color(c.r, c.g, c.b, 1f);
			}
		} else if (a <= 0.99f) {
			
			foreach(MeshRenderer mr in renderers) {
				foreach(Material m in mr.materials) {
					// Materials without a _Color property are left at their current alpha.
					if(lastAlpha > 0.99f)
						m.shader = Shader.Find("Transparent/Diffuse");
					if(m.HasProperty("_Color")) {
						Color c = m.color;
						m.color = new Color(c.r, c.g, c.b, a);
					}
				}
			}
			foreach(SkinnedMeshRenderer smr in skinnedMeshRenderers) {
				if(lastAlpha > 0.99f)
					smr.material.shader = Shader.Find("Custom/Characters/TransparentLightedToon");
				if(smr.material.HasProperty("_Color")) {
					Color c = smr.material.color;
					smr.material.color = new Color(c.r, c.g, c.b, a);
				}
			}
		}
		
		lastAlpha = a;
	}

	public Vector3 GetCurrentTargetPosition() {
		
		Vector3 targetPosition;
		// With lock-on (Block held and a guard targeted), the aim point is 1 unit above the guard.
		// Otherwise it is 100 units along the camera view through the aim point at viewport (0.5,
		// 0.55).
		if(autoAimTarget != null && Input.GetButton("Block")) {
			targetPosition = autoAimTarget.position + Vector3.up;
		} else {
            targetPosition = mainCamera.camera.ViewportToWorldPoint(new Vector3(0.5f, 1f - targetHeightCoeff, 100f));
		}
		
		return targetPosition;
	}
	
	private Transform FindAutoTarget(float vertical, float horizontal) {
		// No auto-target is searched while the flute or grapple is selected.
		bool fluteSelected = selectedItem == ItemName.Flute;
		bool grappleSelected = selectedItem == ItemName.Grapple;
		
		if(fluteSelected || grappleSelected) {
			return null;
		}
		
		// Candidates are all colliders within the selected item's range.
		Collider[] cols =	Physics.OverlapSphere(transform.position, SaveData.hero.items[(int)selectedItem].range);
		Collider autoTarget = null;
		Vector3 deltaPos;
		Vector3 deltaPosMemory = Vector3.zero;
		Vector3 controlDirection = GetDirectionFromCamera(vertical, horizontal);
		

		// Without input, the facing direction is used to rank guards.
		if(controlDirection.magnitude > 0f) {
			controlDirection.Normalize();
		}else
			controlDirection = transform.forward;
		
		// Among guards not knocked out, the one whose direction best matches the control direction
		// wins, whatever its distance. A guard dead ahead (dot 1) beats a closer one at 90 degrees
		// (dot 0).
		foreach(Collider col in cols) {
			if(col.gameObject.tag == "Guard" && !col.GetComponent<Ia>().IsKO()) {
				deltaPos = col.transform.position - transform.position;
				if(autoTarget == null) {
					autoTarget = col;
					deltaPosMemory = autoTarget.transform.position - transform.position;
				} else {
					if( Vector3.Dot(deltaPos.normalized, controlDirection) > Vector3.Dot(deltaPosMemory.normalized, controlDirection) ) {
						autoTarget = col;
						deltaPosMemory = autoTarget.transform.position - transform.position;
					}
				}
			}
		}
		if(autoTarget != null) {
			return autoTarget.transform;
		}
		return null;
	}
	
	private void Aim(ItemName item) {
		Vector3 targetPosition = Vector3.zero;
		Item[] items = SaveData.hero.items;
		// The muzzle is the item's "ammoPoint" child if it has one, otherwise the item itself.
		Transform spawn = heldItem[(int)item].transform.Find("ammoPoint");
		if(spawn == null)
			weapon = heldItem[(int)item].transform.position;
		else
			weapon = spawn.position;

		GameObject targetGOCentered = null;
		RaycastHit hitCentered;
		bool hitTargetCentered = false;
		// With lock-on, the shot aims straight at the guard.
		if(Input.GetButton("Block") 
			&& autoAimTarget != null) {
			hitTargetCentered = true;
			targetPosition = autoAimTarget.position + Vector3.up;
			targetGOCentered = autoAimTarget.gameObject;
			weapon2target = targetPosition - weapon;
			weapon2target.Normalize();
		} else {
			// Otherwise a camera ray passes through the screen aim point, 55 percent up from the
			// bottom.
			Ray r = Camera.main.ScreenPointToRay(new Vector3(Screen.width/2, Screen.height * (1f - targetHeightCoeff), 0f));
			hitTargetCentered = Physics.Raycast(r, out hitCentered, 3000f, Utils.playerAimMask);
			// Hits behind the muzzle, measured along the camera forward axis, are discarded.
			if(hitTargetCentered && Vector3.Dot(hitCentered.point - weapon, Camera.main.transform.forward) < 0) {
				hitTargetCentered = false;
			}
			if(hitTargetCentered) {
				weapon2target = hitCentered.point - weapon;
				weapon2target.Normalize();
				
				targetPosition = hitCentered.point;
				targetGOCentered = hitCentered.collider.gameObject;
			} else {
				// Without a hit, the shot aims at a point 1000 along the ray, and the distance
				// reads as full range.
				weapon2target = r.origin + r.direction * 1000 - weapon;
				weapon2target.Normalize();
				
				weaponDistance = items[(int)item].range;
			}
		}
		
		// A second ray from the muzzle checks what the shot would actually reach within range.
		if(hitTargetCentered) {
			RaycastHit hit;
			// The hit distance becomes the reticle distance. Nothing within range means full
			// range.
			if(Physics.Raycast(weapon, weapon2target, out hit, items[(int)item].range, Utils.playerAimMask)) {
				Vector3 hitPoint = hit.point;	
				weaponDistance = hit.distance;
				bool pathBlocked = false;
				// If the muzzle ray meets a different tagged object than the screen ray, and lands
				// more than 0.05 from the target point, the path is marked blocked with −1.
				if(hit.collider.gameObject.GetUpperTaggedObject() != targetGOCentered.GetUpperTaggedObject()) {
					if((targetPosition - hitPoint).magnitude > 0.05f){
						weaponDistance = -1f; // signalement du raycast problematique
						pathBlocked = true;
					}
				}		
				
				if(!pathBlocked && item == ItemName.Grapple) {
					
					// The probe point is pulled back from the hit by the eye offset, with its
					// component along the hit normal removed, and a hold is searched facing into
					// the surface.
					Vector3 fromWhere = eyePosition - (Vector3.Dot(eyePosition, hit.normal) * hit.normal);
					Vector3 runningRay = hit.point - fromWhere;
					
					// The grapple needs a Climbable collider and a valid climb position there.
					bool mustCheck = CheckFinalClimbPosition(runningRay, -hit.normal, out targetPoint, out targetNormal, false);
					bool climbableHit = hit.collider.tag == "Climbable";
					if(!mustCheck || !climbableHit) {
						weaponDistance = -1f;
					} else {
						RaycastHit wireCastOutput;
						Vector3 toTarget = targetPoint - transform.position;
						float factorHeight = 0.5f;
						// A sweep covers the middle half of the body (factorHeight 0.5) from the
						// player toward the hold.
						Vector3 capsulePoint1 = transform.position + (controller.height * (0.5f - factorHeight / 2f) + controller.radius) * Vector3.up;
						Vector3 capsulePoint2 = transform.position + (controller.height * (0.5f + factorHeight / 2f) - controller.radius) * Vector3.up;
						// The allowed miss is sqrt((height × 0.25)² + 2r²). Standing, that is
						// sqrt(0.16 + 2r²).
						float maxDistance = Mathf.Sqrt(controller.height * factorHeight * 0.5f * controller.height * factorHeight * 0.5f + 2*controller.radius*controller.radius);
						bool contactCast = Physics.CapsuleCast(capsulePoint1, capsulePoint2, controller.radius, toTarget,
							out wireCastOutput, toTarget.magnitude, Utils.playerGrapleCastMask);
						Debug.Log(Time.time + " contact " + contactCast);
						if(contactCast) {
							Debug.DrawLine(wireCastOutput.point, wireCastOutput.point + wireCastOutput.normal, Color.red);
							Debug.DrawLine(targetPoint, targetPoint + targetNormal, Color.yellow);
							// If the sweep stops farther than that from the hold's mid-body point,
							// something blocks the flight, and the grapple reads as invalid.
							float distanceToTrajectory = ( wireCastOutput.point - (targetPoint +  controller.height / 2f * Vector3.up)).magnitude ;
							Debug.Log(Time.time + " contact at " + wireCastOutput.point + " target " + (targetPoint + controller.height / 2f * Vector3.up)  + " dist" + distanceToTrajectory + " max " + maxDistance );
							if(distanceToTrajectory > maxDistance) weaponDistance = -1f;
						}
					}
				}
			} else {
				weaponDistance = items[(int)item].range;
			}
		}
	}

	private void Refresh3DGUI() {
		if(autoAimTarget != null) {
			// The marker floats 2.5 above the target. Scaling it by a tenth of the camera distance
			// keeps its screen size roughly constant.
			autoAim.transform.position = autoAimTarget.position + Vector3.up * 2.5f;
			autoAim.transform.localScale = Vector3.one * Vector3.Distance(mainCamera.transform.position, autoAim.transform.position) * 0.1f;
		} else {
			autoAim.transform.localScale = Vector3.zero;
		}
		// Charge progress is taken from whichever modifier is held, Fire2 first.
		ItemName secOrTert = ItemName.None;
		if(Input.GetButton("Fire2")) {
			secOrTert = SaveData.controls.secondary;
		}
		else if(Input.GetButton("Fire3")) {
			secOrTert = SaveData.controls.tertiary;
		}
		// Progress is clamped between 0 and 1.
		float timePourcentage = timeSinceDown[(int)secOrTert] / SaveData.hero.items[(int)secOrTert].charge;
		timePourcentage = Mathf.Clamp(timePourcentage, 0f, 1f);
		float proximityFactor = mainCamera.GetComponent<MouseCameraControl>().proximityFactor;
		// While an aim reticle is more than half charged, the player fades to at most 0.5 alpha so
		// the view is not blocked.
		if(showTarget && timePourcentage > 0.5f && proximityFactor > 0.5f)
			proximityFactor = 0.5f;
		// Alpha approaches the target at a rate of 20 × deltaTime per frame, smoothing camera
		// proximity changes.
		globalAlphaFactor = Mathf.Lerp(globalAlphaFactor, proximityFactor, Time.deltaTime * 20f);
		SetGlobalAlpha(globalAlphaFactor);
	}
	/* Rendu 2D sur GUI */
	public Texture[] targetTextures = new Texture[11];
	/// <summary>
	/// Muzzle position from Aim, used by ActionUp as the projectile spawn point.
	/// </summary>
	private Vector3 weapon = Vector3.zero;
	/// <summary>
	/// Unit aim direction from Aim. Zero means no valid aim, and ActionUp refuses to fire
	/// projectiles or grapple in that case.
	/// </summary>
	private Vector3 weapon2target = Vector3.zero;
	private void OnGUI() {
		int width = Screen.width;
		int height = Screen.height;
		// The reticle is drawn only in Play within a scene, and only when the aim point is in
		// front of the camera.
		if(GameManager.GetGameState() != GameManager.GameState.Scene
			|| GameManager.GetInGameState() != GameManager.InGameState.Play)
			return;
		if(showTarget) {
			// réglage z-index entre le hud et la scene
			
			Vector3 targetPosition = GetCurrentTargetPosition();
			Vector3 center = mainCamera.camera.WorldToScreenPoint(targetPosition);
			if(center.z < 0f) return;
			
			float xPos = center.x;
			// GUI coordinates start at the top, so the screen y is flipped.
			float yPos = height - center.y;
			
			GUI.depth = 10;
			
			float factor = Mathf.Clamp(timeSinceDown[(int)selectedItem] / SaveData.hero.items[(int)selectedItem].charge, 0f, 1f);
			
			// The reticle shrinks from three times to one times a window of 10 percent of screen
			// width as charge fills. At half charge it is twice the window, 20 percent of the
			// width.
			float zoomFactor = 1 + (1 - factor) * 2;
			
			float windowValue = 0.1f * width;

			Color color = new Color(1f, 0f, 0f);
			
			// Red means blocked or unknown, white a hit within range, orange out of range. The
			// reticle stays at 25 percent opacity until fully charged.
			if(weaponDistance > 0 && weaponDistance < SaveData.hero.items[(int)selectedItem].range) color = new Color(1f, 1f, 1f);
			if(weaponDistance >= SaveData.hero.items[(int)selectedItem].range) color = new Color(1f, 0.5f, 0f);
			color = new Color(color.r, color.g, color.b, (factor == 1) ? 1f : 0.25f);
			Color oldColor = GUI.color;
			GUI.color = color;
			Matrix4x4 oldMatrix = GUI.matrix;
			// The reticle spins 20 degrees per second of holding around its centre. The previous
			// GUI matrix is restored after drawing.
			GUIUtility.RotateAroundPivot(timeSinceDown[(int)selectedItem] * 20f, new Vector2(xPos, yPos));
            GUI.DrawTexture(new Rect(xPos - 0.5f * zoomFactor * windowValue, yPos - 0.5f * zoomFactor * windowValue, zoomFactor * windowValue, zoomFactor * windowValue), targetTextures[(int)selectedItem]);
			GUI.matrix = oldMatrix;
			GUI.color = oldColor;
		}
	}

}
