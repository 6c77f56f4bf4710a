/*
 * Runs one enemy character as a state machine. After Start, each FixedUpdate (unless there is no
 * player or the game is paused) first refreshes whether the player is seen and for how long. It
 * then calls the single per-state method matching `state`; that method moves the body, swaps
 * weapons and picks the next state by calling a Set…State method. Each setter writes `state`,
 * calls InitState to reset the shared animator flags and drop the current route, then does its own
 * setup, often requesting a new route. Routes come back asynchronously from the Seeker into
 * onPathComplete, and Normal, Track and Wonder walk them point by point. Damage, water triggers
 * and collisions enter from outside and feed the same states and flags.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Pathfinding;

/// <summary>
/// Expects a Rigidbody, a CapsuleCollider, a Seeker, a Speaker and optionally a WaterContact on
/// this object, plus an Animator and bones named head, backWeapon and arm_r or handWeapon below it.
/// </summary>
public class Ia : PausableMonoBehaviour
{
	//DEBUG
	public bool lookOut;
	/// <summary>
	/// Start acts only on Normal and Sleep; any other value leaves `state` at its default, Normal,
	/// without running SetNormalState, so no route is requested.
	/// </summary>
	public State initState;
	/// <summary>
	/// Real seconds spent in the last FixedUpdate, measured with realtimeSinceStartup, so time
	/// scale does not affect it.
	/// </summary>
	public float fixedUpdateTime;
	
	//STATS
	public float lifeMax = 5.0f;
	/// <summary>
	/// Shoot decrements only while positive and the shooting checks only test for zero, so the -1
	/// set for lookOut gives unlimited shots.
	/// </summary>
	public int ammo = 10;
	
	//CHECK DISTANCES
	private float height;
	/// <summary>
	/// Set in Start to 2 and 0.6; height places the Speaker offset and the water-depth test, radius
	/// bounds which contacts count as ground.
	/// </summary>
	private float radius;
	private bool isGrounded;
	
	//DELAYS
	private float seenDelay = 2.0f;
	
	//DISTANCES
	private float meleeDistance = 2.0f;
	/// <summary>
	/// Length of the sight raycasts and the surroundings sphere; it also scales the seen delay in
	/// Normal and the despawn distance in CheckReinit. lookOut multiplies it by 1.5.
	/// </summary>
	public float visibilityDistance = 30.0f;

	//PATH
	private float normalPathMaxDistance = 5.0f;
	/// <summary>
	/// Both speeds are horizontal velocities in units per second, handed to Move.
	/// </summary>
	private float normalSpeed = 1.0f;
	private float trackSpeed = 5.0f;
	/// <summary>
	/// Shared by every Move call, so the first move after a state change compares against wherever
	/// the previous move left off.
	/// </summary>
	private Vector3 lastPos;

	//STATES VALUES
	private float stunnedVerticalSpeed = 3.0f;
	private float blockedVerticalSpeed = 2.0f;
	/// <summary>
	/// Stunned and Sleep keep turning toward the opposite of this direction, so the character faces
	/// where the blow came from.
	/// </summary>
	private Vector3 lastImpact;
	/// <summary>
	/// While walking, Wonder pins timeNotSeen to 10 - 4 = 6; once the route ends it waits until
	/// timeNotSeen passes 10, which means about 4 unseen seconds.
	/// </summary>
	private float wonderMaxDelay = 10.0f;
	private float wonderRadius = 10.0f;
	private float wonderWaitDelay = 4.0f;

	/// <summary>
	/// Per-step attack chance is deltaTime / attackPeriod; with a 0.02 s step that is 1% per step,
	/// about one attack every 2 seconds on average.
	/// </summary>
	private float attackPeriod = 2.0f;

	/// <summary>
	/// CheckReinit despawns a knocked-out character beyond visibilityDistance times this, 30 × 8 =
	/// 240 units by default.
	/// </summary>
	private float reinitDistanceCoeff = 8.0f;

	/// <summary>
	/// When set, FixedUpdate forces Normal (unless knocked out) and clears the sight timers every
	/// step.
	/// </summary>
	[HideInInspector]
	public bool keepCalm;

	//HUD
	public Texture2D attackIcon;

	//FIGHT
	public enum WeaponType
	{
		None = 0,
		Anchor = 1,
		Cimetar = 2,
		Sword = 3,
		Crossbow = 4,
		RobotLaser = 5,
		/// <summary>
		/// Used as the length of the weapon arrays and the loop bound over them, so new weapon
		/// types must go above it.
		/// </summary>
		Max	// keep last
	};
	
	public WeaponType rangePref = WeaponType.Anchor;
	public WeaponType meleePref = WeaponType.Anchor;
	/// <summary>
	/// Index into heldWeapon of what is actually in hand; GetWeapon moves it toward the wanted type
	/// one animation step at a time.
	/// </summary>
	private WeaponType selectedWeapon = WeaponType.Anchor;

	/// <summary>
	/// Copy shown in the hand, hidden by zero scale rather than deactivation; the None slot holds
	/// the fist.
	/// </summary>
	private GameObject[] heldWeapon = new GameObject[(int) WeaponType.Max];
	/// <summary>
	/// Copy shown on the body while not drawn. For Crossbow and RobotLaser the same object fills
	/// both slots, which GetWeapon treats as needing no draw animation.
	/// </summary>
	private GameObject[] hungWeapon = new GameObject[(int) WeaponType.Max];
	/// <summary>
	/// The held weapon's "origin" child, from which shots and shootability rays start; null for
	/// types that were not spawned.
	/// </summary>
	private Transform[] weaponShootOffset = new Transform[(int) WeaponType.Max];
	
	/// <summary>
	/// IsInFieldOfView compares horizontalFov against the direction's component along head.up and
	/// verticalFov against its component along head.right; larger values widen the cone.
	/// </summary>
	private float horizontalFov = 0.86f;
	private float verticalFov = 0.86f;
	
	//KO
	public bool enableDrop = true;

	//STATE
	public enum State
	{
		Normal,
		Shoot,
		Track,
		Wonder,
		Sleep,
		Fight,
		Attack,
		MegaAttack,
		Stunned,
		Float,
		Block,
	};

	/// <summary>
	/// A Pirate falls over and stays when put to sleep; a Robot is destroyed instead.
	/// </summary>
	public enum IAType
	{
		Pirate,
		Robot
	};
	public	IAType	iaType;

	/// <summary>
	/// Counts transitions from unseen to seen, not steps spent seen.
	/// </summary>
	private int nbTimesSeen;
	/// <summary>
	/// Seconds of uninterrupted sight, reset to zero on the first unseen step; Normal compares it
	/// with a distance-based delay.
	/// </summary>
	private float timeSeen;
	/// <summary>
	/// Seconds of uninterrupted absence, reset when seen; Wonder overwrites it to hold its waiting
	/// timer.
	/// </summary>
	private float timeNotSeen;
	private bool seen;
	private bool lastSeen;

	/// <summary>
	/// Between 0 and 59; Normal runs the costly surroundings scan only when frameCount % 60 equals
	/// it, spreading characters over different frames.
	/// </summary>
	private int	randomFrameOffset;

	private State state;
	private float life;
	
	/// <summary>
	/// Wonder increments this each time a wait expires; reaching trackMaxTimes (2) sends the
	/// character back to Normal.
	/// </summary>
	private int trackedTimes;
	private int trackMaxTimes = 2;
	/// <summary>
	/// Track gives up and wonders after 20 unseen seconds.
	/// </summary>
	private float trackMaxDelay = 20.0f;
	
	//KO
	private Vector3 floatingRef;
	
	//PATROL
	private int lastHitNumber = -10;
	
	/// <summary>
	/// A route point counts as reached within 0.1 units horizontally.
	/// </summary>
	private float nextWayPointDistance = 0.1f;
	
	//TRACK
	private float trackingComputePathPeriod = 0.5f;
	
	//WONDER
	private Vector3 wonderPosition;

	//VISITED
	private Dictionary<string, string> alreadySeen;
    /// <summary>
    /// Recorded after Start's 0.1 lift; CheckReinit also requires this spot to be behind the camera
    /// before despawning.
    /// </summary>
    private Vector3 positionInit;
    private Quaternion rotationInit;

	//TRAJECTORY
	public GameObject path;
	/// <summary>
	/// Patrol waypoints; GetComponentsInChildren includes the path object itself at index 0, so it
	/// is the first waypoint.
	/// </summary>
	private Transform[] transforms;
	/// <summary>
	/// Current waypoint in transforms; Normal advances it cyclically when a route to it is
	/// finished.
	/// </summary>
	private int index;
	private int size;
	private bool navOK;
	private float timeMoveOK;

	//DYNAMIC OBJECTS
	private GameObject player;
	private CharacterController controller;
	private Animator animator;
	private Seeker seeker;

	/// <summary>
	/// Set only by onPathComplete and cleared by InitState, so a state change stops movement until
	/// a new route arrives.
	/// </summary>
	private Path currentPath;
	/// <summary>
	/// Next route point to walk to; starts at 1 because point 0 is where the route began.
	/// </summary>
	private int currentPathPoint;
	/// <summary>
	/// Track uses this to ask for a fresh route no more than once every trackingComputePathPeriod
	/// seconds.
	/// </summary>
	private float currentPathFoundTime;

	private Transform head;
	/// <summary>
	/// +1 or -1 from the sign of the head/body forward dot product, so a head bone whose forward
	/// axis points backward still looks forward.
	/// </summary>
	private float headForwardCorrectionFactor = 1f;
    private LineRenderer lineRenderer;
    private WaterContact waterContact;
    
    //ITEMS
    private bool itemDropped;
    
    /// <summary>
    /// Only the first call spawns an item; later knockouts do not drop again.
    /// </summary>
    void DropItems()
    {
    	if(itemDropped)
    		return;
    		
    	Utils.GenerateItem(this.transform.position);
	    itemDropped = true;
    }
    
    /// <summary>
    /// Seeker callback. On error the route is cleared so walkers stand still; either way the walk
    /// restarts at point 1.
    /// </summary>
    void onPathComplete(Path p)
    {
    	if (p.error)
		{
			currentPath = null;
			Debug.Log("Path Finding Error : " + p.errorLog);
		}
		else
		{
			currentPath = p;
			currentPathFoundTime = Time.time;
		}

    	currentPathPoint = 1;
    }
    
    /// <summary>
    /// Starts a request only when the seeker is idle; a request made while another is pending is
    /// dropped and the pending result is what reaches onPathComplete.
    /// </summary>
    void ComputePath(Vector3 start, Vector3 end)
    {
    	if(seeker.IsDone())
   		{
   			seeker.StartPath(start, end, onPathComplete);
		}
    }
    
    public bool Seen()
    {
    	return seen;
    }
    
    public int NbTimesSeen()
    {
    	return nbTimesSeen;
    }

    /// <summary>
    /// Uses hit -1, which always applies, and an empty origin, which never triggers the heavy-hit
    /// effects.
    /// </summary>
    public void SetDamage(float d, Vector3 speed)
	{
		SetDamage(d, speed, -1, String.Empty);
	}
	
	//HIT
	public void SetDamage(float d, Vector3 speed, int hit, string origin)
	{
       	// Hits sharing the last recorded hit number are ignored, so one swing touching several
       	// times deals damage once; only the most recent number is remembered.
       	if(hit != lastHitNumber || hit == -1)
       	{
			lastHitNumber = hit;
			// Camera shake strength falls off with distance from the camera.
			Camera.main.GetComponent<MouseCameraControl>().SetBuzz(0.1f * Utils.PowerFromDistanceToCam(30.0f, transform.position), 0.5f);
			
			GameObject sEcho = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"), transform.position + Vector3.up, Quaternion.identity);
			SoundEcho se = sEcho.GetComponent<SoundEcho>();
			se.radius = 5.0f;
			
			//Particles
			Utils.Instantiate("Prefabs/Effects/Particles/hitBurst", transform.position + Vector3.up, Quaternion.identity);
			
       		// While blocking, the blow costs no life: the character is knocked back with the
       		// blocked launch and the method returns before the heavy-hit effects.
       		if(animator.GetBool("IsBlocking"))
       		{
       			//CLING
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/clingParticles"), transform.position + Vector3.up, Quaternion.identity);
				
				Utils.Instantiate(Resources.Load("Prefabs/Sounds/woodSound"), transform.position + Vector3.up, Quaternion.identity);
				
				SetStunnedState(speed, true);
				return;
			}
			else
			{
				Debug.Log("damage speed " + speed);
	       		Debug.Log("damage force " + d);
				
				// Example: lifeMax 5 and two hits of 2 leave 1 and stun each time; a third hit
				// brings life to -1 and puts the character to sleep.
				life -= d;
	       		
	       		if(life <= 0.0f)
	       		{
					SetSleepState(speed);
					
					if(enableDrop)
	       				DropItems();
				}
				else
				{
					SetStunnedState(speed);
				}
			}
			
			// Extra smoke and sound when the origin name contains "boRoot".
			if(origin.Contains("boRoot"))
			{
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/Smoke/impactSmoke"), transform.position + Vector3.up, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/megaHitSound"), transform.position + Vector3.up, Quaternion.identity);
			}
		}
	}

	public State GetState()
	{
		return state;
	}

    /// <summary>
    /// Shared reset run by every setter except SetMegaAttackState: clears the animation flags the
    /// states use, drops the route, restores zero drag after floating and puts the speech bubble
    /// back at head height.
    /// </summary>
    private void InitState()
    {
		animator.SetBool("IsWalking", false);
		animator.SetBool("IsRunning", false);
		animator.SetBool("IsStunned", false);
		animator.SetBool("IsShooting", false);
		animator.SetBool("IsFalling", false);
        animator.SetInteger("AttackNumber", 0);
        animator.SetBool("IsBlocking", false);

		currentPath = null;
		
		rigidbody.drag = 0.0f;
		
		GetComponent<Speaker>().localOffset = height * Vector3.up;
    }
	
    /// <summary>
    /// Starting idle at a random phase keeps neighbours from animating in step; the route goes to
    /// the current waypoint.
    /// </summary>
    private void SetNormalState()
    {
    	state = State.Normal;
		InitState();

		animator.Play("idle", 0, UnityEngine.Random.Range(0.0f, 1.0f));
		ComputePath(transform.position, transforms[index].position);
    }

    private void SetShootState()
    {
    	state = State.Shoot;
		InitState();
		
		lineRenderer.enabled = false;
		
		Debug.Log("Shooooooooot State");
    }

    /// <summary>
    /// Ignored while knocked out. The destination is the given point plus a random offset of up to
    /// 1 unit, and both the wonder retry count and the unseen timer restart.
    /// </summary>
    public void SetWonderState(Vector3 position)
    {
    	if(IsKO(state))
    		return;
    		
    	// Only a calm character comments aloud; one already wondering switches target silently.
    	if(state == State.Normal)
    	{
    		string textToDraw = "pirateWonder" + UnityEngine.Random.Range(0, 3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(textToDraw), new Color(1.0f, 0.5f, 0.0f));
		}
    	
    	state = State.Wonder;
		InitState();
		
        lineRenderer.enabled = false;
		
		Vector2 vec = UnityEngine.Random.insideUnitCircle;
		wonderPosition = position + new Vector3(vec.x, 0, vec.y);
		trackedTimes = 0;
		
		timeNotSeen = 0;
		
		ComputePath(transform.position, wonderPosition);
		
		Debug.Log("Set Wonder");
	}

    public void SetTrackState()
    {
    	// Returning when already tracking keeps the per-step callers from resetting timers and
    	// re-requesting a route every frame.
    	if(IsKO(state) || state == State.Track)
    		return;
    		
    	if(state == State.Normal || state == State.Wonder)
    	{
			string textToDraw = "pirateTrack" + UnityEngine.Random.Range(0, 3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(textToDraw), Color.red);
		}
    	
    	state = State.Track;
		InitState();
		// Cancels any pending draw or holster request so GetWeapon starts from the current weapon.
		animator.SetInteger("GetWeaponNb", 0);
		animator.SetInteger("GetBackWeaponNb", 0);
		
		trackedTimes = 0;
		
		timeNotSeen = 0;
		
	    lineRenderer.enabled = false;
		
        Debug.Log("Set Tracking State");
        
        ComputePath(transform.position, player.transform.position);
	}
    
    public void SetFightState()
	{
    	state = State.Fight;
		InitState();
		
        lineRenderer.enabled = false;
		
		Move(Vector3.zero, 0);
		Debug.Log("Set Fight State");
	}

    public void SetBlockState()
    {
    	state = State.Block;
		InitState();
    	animator.SetBool("IsBlocking", true);
		
		Move(Vector3.zero, 0);
		lineRenderer.enabled = false;
	}
	
    /// <summary>
    /// InitState has just zeroed AttackNumber, so this always sets it to 1, re-triggering the
    /// attack animation.
    /// </summary>
    public void SetAttackState()
	{
		state = State.Attack;
		Debug.Log("IA Attack");
		InitState();
		
		animator.SetInteger("AttackNumber", animator.GetInteger("AttackNumber") + 1);
	    lineRenderer.enabled = false;
	    
		// Gives the held weapon a new hitNumber for this swing, which SetDamage on the target uses
		// to tell swings apart.
		Weapon w = heldWeapon[(int) selectedWeapon].GetComponent<Weapon>();
		
		if(w)
		{
			w.hitNumber++;
		}
	}
	
    /// <summary>
    /// Only changes `state`; FixedUpdate has no per-state method for MegaAttack.
    /// </summary>
    public void SetMegaAttackState()
	{
		state = State.MegaAttack;
	}

	public void SetStunnedState(Vector3 impactSpeed)
	{
		SetStunnedState(impactSpeed, false);
	}
	
    /// <summary>
    /// block selects the blocking animation and a lower launch (2 instead of 3 units per second
    /// upward); horizontal velocity is taken from the impact. Stunned ends once the body is
    /// grounded.
    /// </summary>
    public void SetStunnedState(Vector3 impactSpeed, bool block)
    {
    	Debug.Log("old " + state);
		state = State.Stunned;
		InitState();
		
		animator.SetBool("IsStunned", !block);
		animator.SetBool("IsBlocking", block);
        
	    lineRenderer.enabled = false;
        lastImpact = impactSpeed;
		// Replaces the whole velocity, so any current motion is discarded.
		rigidbody.velocity = new Vector3(impactSpeed.x, block ? blockedVerticalSpeed : stunnedVerticalSpeed, impactSpeed.z);
		
		if(!block)
		{
    		string textToDraw = "pirateOuch" + UnityEngine.Random.Range(0, 3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(textToDraw), Color.red);
		}
    }
    
    /// <summary>
    /// Also used at spawn with a zero impact when initState is Sleep.
    /// </summary>
    public void SetSleepState(Vector3 impactSpeed)
    {
    	state = State.Sleep;
		InitState();
		
		if(iaType == IAType.Pirate)
		{
			animator.SetBool("IsFalling", true);
		}
		else
		{
			// Destroy takes effect at the end of the frame, so the rest of this method still runs
			// on the robot.
			Destroy(gameObject);
		}
		
		GetComponent<Speaker>().localOffset = new Vector3(0, 1.0f, -1.2f);
		
	    lineRenderer.enabled = false;
	    
        lastImpact = impactSpeed;
		rigidbody.velocity = new Vector3(impactSpeed.x, stunnedVerticalSpeed, impactSpeed.z);
		
        // Shrinks the capsule to a lying-down size: 0.6 tall, radius 0.3, centred 0.3 above the
        // pivot.
        CapsuleCollider c = collider as CapsuleCollider; 

        c.radius = 0.3f;
        c.height = 0.6f;
        c.center = Vector3.up * 0.3f;
        
		life = 0.0f;
		GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.white);
		Debug.Log("dodooooo! " + rigidbody.velocity);
	}
	
	/// <summary>
	/// OnTriggerStay calls this every physics step while submerged, so the early return keeps the
	/// setup from repeating.
	/// </summary>
	public void SetFloatState(Vector3 reference)
	{
		if(state == State.Float)
			return;
		
		state = State.Float;
		InitState();
		animator.SetBool("IsFloating", true);
		
		GetComponent<Speaker>().localOffset = new Vector3(0, 1.0f, -1.2f);
		
		life = 0.0f;
		
		// High drag damps the bobbing that Float's buoyancy force produces.
		rigidbody.drag = 5.0f;
		
        CapsuleCollider c = collider as CapsuleCollider; 
        c.radius = 0.3f;
        c.height = 0.6f;
        c.center = Vector3.up * 0.3f;
        
	    lineRenderer.enabled = false;
        
        floatingRef = reference;
	    HideAllHeldWeapons();
        Debug.Log("Set Floating");
	}
	
	/// <summary>
	/// Shows type w in hand and hides its body copy; unless w is None, the fist is hidden too.
	/// </summary>
	private void ShowHeldWeapon(WeaponType w)
	{
		if(heldWeapon[(int) w])
		{
			heldWeapon[(int) w].transform.localScale = Vector3.one;
			heldWeapon[(int) w].GetComponent<Weapon>().selected = true;
		}
		if(hungWeapon[(int) w])
		{
			hungWeapon[(int) w].transform.localScale = Vector3.zero;
		}
		// Fist is hidden only when another weapon replaces it.
		if(w != WeaponType.None && heldWeapon[(int) WeaponType.None])
		{
			heldWeapon[(int) WeaponType.None].transform.localScale = Vector3.zero;
			heldWeapon[(int) WeaponType.None].GetComponent<Weapon>().selected = false;
		}
	}
	
	/// <summary>
	/// Reverse of ShowHeldWeapon: hand copy hidden, body copy shown, fist shown.
	/// </summary>
	private void HideHeldWeapon(WeaponType w)
	{
		if(heldWeapon[(int) w])
		{
			heldWeapon[(int) w].transform.localScale = Vector3.zero;
			heldWeapon[(int) w].GetComponent<Weapon>().selected = false;
		}
		if(hungWeapon[(int) w])
		{
			hungWeapon[(int) w].transform.localScale = Vector3.one;
		}
		if(heldWeapon[(int) WeaponType.None])
		{
			heldWeapon[(int) WeaponType.None].transform.localScale = Vector3.one;
			heldWeapon[(int) WeaponType.None].GetComponent<Weapon>().selected = true;
		}
	}
	
	/// <summary>
	/// Also runs on the None slot, which hides and then re-shows the fist, so the fist ends
	/// visible.
	/// </summary>
	private void HideAllHeldWeapons()
	{
		for(int i = 0; i < (int) WeaponType.Max; i++)
			HideHeldWeapon((WeaponType) i);
	}

	/// <summary>
	/// Called every step by the states; returns true only once w is in hand, so callers do nothing
	/// until then. First the current weapon is put away, then w is drawn. Example, Anchor to
	/// Crossbow: the first call requests the holster animation; when the "GetWeapon" curve goes
	/// negative the anchor is hidden and None selected; the next call selects the shared crossbow
	/// object immediately and returns true.
	/// </summary>
	private bool GetWeapon(WeaponType w)
	{
		// A different real weapon is out: ask for the holster animation, or drop it at once if its
		// hand and body copies are the same object.
		if(selectedWeapon != w && selectedWeapon != WeaponType.None)
		{
			if(heldWeapon[(int) selectedWeapon] != hungWeapon[(int) selectedWeapon])
			{
				animator.SetInteger("GetBackWeaponNb", (int) selectedWeapon);
			}
			else
			{
				selectedWeapon = WeaponType.None;
				animator.SetInteger("GetBackWeaponNb", 0);
			}
		}
		else if(selectedWeapon != w)
		{
			// Hand is empty: ask for the draw animation, or select a shared-object weapon at once.
			if(heldWeapon[(int) w] != hungWeapon[(int) w])
			{
				animator.SetInteger("GetWeaponNb", (int) w);
			}
			else
			{
				selectedWeapon = w;
				animator.SetInteger("GetWeaponNb", 0);
			}
		}
		
		// The animator's "GetWeapon" curve marks the moment in the animation: positive for
		// grabbing, negative for putting back, when the visible objects swap.
		if(animator.GetFloat("GetWeapon") > 0.0f && animator.GetInteger("GetWeaponNb") != 0)
		{
			selectedWeapon = (WeaponType) animator.GetInteger("GetWeaponNb");
			ShowHeldWeapon(selectedWeapon);
			animator.SetInteger("GetWeaponNb", 0);
		} 
		else if(animator.GetFloat("GetWeapon") < 0.0f && animator.GetInteger("GetBackWeaponNb") != 0)
		{
			HideHeldWeapon(selectedWeapon);
			animator.SetInteger("GetBackWeaponNb", 0);
			selectedWeapon = WeaponType.None;
		}

		// Asking for None while holding a weapon returns true as soon as the holster completes.
		return (selectedWeapon == w);
	}
	
	/// <summary>
	/// Spawns only the weapons the preferences need. The anchor is made if either preference names
	/// it, the sword only for melee, crossbow and laser only for range, and the fist always.
	/// </summary>
	private void InitWeapons()
	{
		Transform backWeapon = Utils.FindTransform(transform, "backWeapon");
		Transform handWeapon = Utils.FindTransform(transform, "handWeapon");
		
		// Rigs without a handWeapon bone hold weapons on arm_r.
		if(handWeapon == null)
			handWeapon = Utils.FindTransform(transform, "arm_r");
		
		// Body copies lose their colliders; the hand copy keeps its collider.
		if(rangePref == WeaponType.Anchor || meleePref == WeaponType.Anchor)
		{
			hungWeapon[(int) WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot"));
			hungWeapon[(int) WeaponType.Anchor].transform.parent = backWeapon;
			hungWeapon[(int) WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			hungWeapon[(int) WeaponType.Anchor].transform.localPosition = Vector3.zero;
			Destroy(hungWeapon[(int) WeaponType.Anchor].collider);
			
			heldWeapon[(int) WeaponType.Anchor] = Utils.Instantiate(Resources.Load("Prefabs/Items/anchorRoot"));
			heldWeapon[(int) WeaponType.Anchor].transform.parent = handWeapon;
			heldWeapon[(int) WeaponType.Anchor].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int) WeaponType.Anchor].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			heldWeapon[(int) WeaponType.Anchor].transform.localScale = Vector3.zero;
		}

		if(meleePref == WeaponType.Sword)
		{
			hungWeapon[(int) WeaponType.Sword] = Utils.Instantiate(Resources.Load("Prefabs/Items/guardSword"));
			hungWeapon[(int) WeaponType.Sword].transform.parent = backWeapon;
			hungWeapon[(int) WeaponType.Sword].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			hungWeapon[(int) WeaponType.Sword].transform.localPosition = Vector3.zero;
			Destroy(hungWeapon[(int) WeaponType.Sword].collider);
			
			heldWeapon[(int) WeaponType.Sword] = Utils.Instantiate(Resources.Load("Prefabs/Items/guardSword"));
			heldWeapon[(int) WeaponType.Sword].transform.parent = handWeapon;
			heldWeapon[(int) WeaponType.Sword].transform.localPosition = new Vector3(0, 0, 0);
			heldWeapon[(int) WeaponType.Sword].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			heldWeapon[(int) WeaponType.Sword].transform.localScale = Vector3.zero;
		}
		
		if(rangePref == WeaponType.Crossbow)
		{
			hungWeapon[(int) WeaponType.Crossbow] = Utils.Instantiate(Resources.Load("Prefabs/Items/crossbow"));
			hungWeapon[(int) WeaponType.Crossbow].transform.parent = Utils.FindTransform(transform, "lowerArm_l");
			hungWeapon[(int) WeaponType.Crossbow].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			hungWeapon[(int) WeaponType.Crossbow].transform.localPosition = Vector3.zero;
			Destroy(hungWeapon[(int) WeaponType.Crossbow].collider);
			
			// The crossbow lives on the left forearm in both roles, so showing or hiding it needs
			// no animation.
			heldWeapon[(int) WeaponType.Crossbow] = hungWeapon[(int) WeaponType.Crossbow];
		}
		
		if(rangePref == WeaponType.RobotLaser)
		{
			hungWeapon[(int) WeaponType.RobotLaser] = Utils.Instantiate(Resources.Load("Prefabs/Items/robotLaser"));
			hungWeapon[(int) WeaponType.RobotLaser].transform.parent = Utils.FindTransform(transform, "arm_l");
			hungWeapon[(int) WeaponType.RobotLaser].transform.localRotation = Quaternion.Euler(0f, 90f, 90f);
			hungWeapon[(int) WeaponType.RobotLaser].transform.localPosition = Vector3.zero;
			
			heldWeapon[(int) WeaponType.RobotLaser] = hungWeapon[(int) WeaponType.RobotLaser];
		}
		
		// The fist sits 0.25 units along the hand bone and starts visible.
		heldWeapon[(int) WeaponType.None] = Utils.Instantiate(Resources.Load("Prefabs/Items/fistRoot"));
		heldWeapon[(int) WeaponType.None].transform.parent = handWeapon; 
		heldWeapon[(int) WeaponType.None].transform.localPosition = new Vector3(-0.25f, 0, 0);
		heldWeapon[(int) WeaponType.None].transform.localEulerAngles = Vector3.zero;
		heldWeapon[(int) WeaponType.None].transform.localScale = Vector3.one;
		
		for(int i = 0; i < (int) WeaponType.Max; i++)
		{
			if(heldWeapon[i] != null)
			{
				weaponShootOffset[i] = heldWeapon[i].transform.Find("origin");
			}
			else
			{
				weaponShootOffset[i] = null;
			}
		}  
		
		// A melee preference with no spawned weapon, such as Crossbow, falls back to fists.
		if(!heldWeapon[(int) meleePref])
			meleePref = WeaponType.None;
		
		selectedWeapon = WeaponType.None;
		ShowHeldWeapon(WeaponType.None);
	}

	/// <summary>
	/// If no path was assigned, picks the nearest object tagged Path within 5 units. When that
	/// object's parent is also tagged Path, the parent becomes the route and index becomes the
	/// child's position among the parent's descendants. Without any path, a one-point path is
	/// spawned where the character stands.
	/// </summary>
	private void InitPaths()
	{
		index = 0;
		seeker = GetComponent<Seeker>();
		
		//FIND NEAREST
		if(!path)
		{
	        Collider[] colliders = Physics.OverlapSphere(transform.position, normalPathMaxDistance);
	
	        GameObject nearestPath = null;
	        Vector3 pos = transform.position;
	        // Squared distances avoid square roots; starting at 25 keeps only candidates inside
	        // the 5-unit search radius.
	        float minDist = normalPathMaxDistance * normalPathMaxDistance;
	
			foreach(Collider c in colliders)
	        {
				if(c.tag == "Path")
				{
					Vector3 dist = c.transform.position - pos;
	                float distSqr = dist.sqrMagnitude;
	                if(distSqr < minDist)
	                {
	                    nearestPath = c.gameObject;
	                    minDist = distSqr;
	                }
				}
			}
	
	        if(nearestPath)
	        {
	            // For a waypoint whose parent is a route, the whole route is used and the walk
	            // starts at that waypoint; a lone Path object gives index 0.
	            if(nearestPath.transform.parent != null && nearestPath.transform.parent.tag == "Path")
	            {
	                path = nearestPath.transform.parent.gameObject;
	            }
	            else
	            {
	                path = nearestPath;
	            }
	
	            Transform[] tr = path.GetComponentsInChildren<Transform>();
	            int i = 0;
	            foreach(Transform t in tr)
	            {
	                if(t.gameObject == nearestPath.gameObject)
	                    index = i;
	                i ++;
	            }
	        }		
		}
		
		//END FIND NEAREST
		if(path)
		{
			transforms = path.GetComponentsInChildren<Transform>();
			size = transforms.Length;
			
			// Snaps the character onto its starting waypoint.
			transform.position = transforms[index].position;
		}
		else
		{
			// With a single waypoint, Normal just stands here facing that waypoint's forward.
			GameObject pathgo = Utils.Instantiate(Resources.Load("Prefabs/Utils/path"), transform.position, transform.rotation);
			Transform testPath = pathgo.transform;
	        transforms = new Transform[1];
	        transforms[0] = testPath;
			size = transforms.Length;
			
			index = 0;
		}
	}

    /// <summary>
    /// Order matters: weapons and paths must exist before the first state is set, and lookOut
    /// adjustments come after it.
    /// </summary>
    void Start()
    {
		// Lifts the body slightly before its spawn position is recorded.
		transform.position += Vector3.up * 0.1f;

        positionInit = transform.position;
        rotationInit = transform.rotation;

		if(!player)
		{
			player = GameObject.FindGameObjectWithTag("Player");
		}

        // Created at runtime; Normal draws the sight line with it and most setters hide it.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = Resources.Load("Materials/sightLine") as Material;
		alreadySeen = new Dictionary<string, string>();
		
		height = 2.0f;
		radius = 0.6f;
		
		rigidbody.freezeRotation = true;
		
		animator = GetComponentInChildren<Animator>();
		
		head = Utils.FindTransform(transform, "head");
		headForwardCorrectionFactor = Mathf.Sign(Vector3.Dot(head.forward, transform.forward));
		
		waterContact = GetComponent<WaterContact>();

		// Picks which frame in each 60 this character scans its surroundings.
		randomFrameOffset = UnityEngine.Random.Range(0, 60);
		life = lifeMax;
		
		InitWeapons();
		InitPaths();

		if(initState == State.Normal)
		{
			SetNormalState();
		}
		else if(initState == State.Sleep)
		{
			SetSleepState(Vector3.zero);
		}
		
		// Unlimited ammo and 1.5 times the sight range; FixedUpdate also requires a clear shot for
		// it to count as seen.
		if(lookOut)
		{
		 	ammo = -1;
			visibilityDistance *= 1.5f;
		}
    }

	/// <summary>
	/// Three tests must hold: the shifted direction's parts along head up and head right stay under
	/// the limits, and the unshifted target lies in front of the head. Example: a target 1 unit
	/// straight to the right of the head gives (1, 0, 3) normalized, (0.32, 0, 0.95); 0.32 is under
	/// 0.86, so it passes, whereas without the shift the right component would be 1 and fail.
	/// </summary>
	private bool IsInFieldOfView(Vector3 pos)
	{
		Vector3 heading = pos - head.position;
		Vector3 dir = heading + headForwardCorrectionFactor * head.forward * 3.0f; // Translate player position of 3m in front of the charater...
		dir.Normalize();
		bool ret = (Mathf.Abs(Vector3.Dot(dir, head.up)) < horizontalFov && Mathf.Abs(Vector3.Dot(dir, head.right)) < verticalFov &&
		            Vector3.Dot(heading, headForwardCorrectionFactor * head.forward) > 0.0f);
		
		return ret;
	}

	/// <summary>
	/// Aims at 90% of the player's controller height from the weapon origin; true only if the first
	/// thing hit within the weapon's range is on the player layer. weapon must be a spawned type,
	/// since its origin and Weapon are read directly.
	/// </summary>
	private bool IsPlayerShootable(int weapon)
	{
        Vector3 playerHeight = player.GetComponent<CharacterController>().height * Vector3.up * 0.9f;
		Vector3 playerPos = player.transform.position + playerHeight;

		Vector3 origin = weaponShootOffset[weapon].position;
		Vector3 direction = playerPos - origin;
		direction.Normalize();

        RaycastHit hit;
		
		float range = heldWeapon[weapon].GetComponent<Weapon>().range;

		// Debug line showing the hit surface normal for 2 seconds.
		bool rayHit = Physics.Raycast(origin, direction, out hit, range, Utils.iaShootMask);
        
        if (rayHit)
        {
            Debug.DrawLine(hit.point, hit.point + 10.0f * hit.normal, Color.magenta, 2.0f);
        }

		return rayHit && hit.collider.gameObject.layer == Utils.playerLayerNumber;
	}

	/// <summary>
	/// True when a ray of visibilityDistance from just under the top of this collider first hits
	/// the player layer and the target point is within the field of view.
	/// </summary>
	private bool IsPlayerVisible()
	{
		RaycastHit hit;
		Vector3 myPos = transform.collider.bounds.center + Vector3.up * (transform.collider.bounds.extents.y - 0.1f);
		// Target is three quarters of the way up the player's collider.
		Vector3 playerPos = player.transform.collider.bounds.center + Vector3.up * (player.transform.collider.bounds.extents.y * 0.5f);
		
		Debug.DrawLine(myPos, playerPos, Color.red);
		
		Vector3 direction = playerPos - myPos;
		
		if(Physics.Raycast(myPos, direction, out hit, visibilityDistance, Utils.iaPlayerVisibilityMask))
		{
			return (hit.collider.gameObject.layer == Utils.playerLayerNumber) && IsInFieldOfView(playerPos);
		}
		
		return false;
	}
	
	/// <summary>
	/// Full 3D distance; a calm character reacts at 1.5 units, otherwise at meleeDistance (2).
	/// </summary>
	private bool IsPlayerTooNear()
	{
		float dist = meleeDistance;
		
		if(state == State.Normal)
			dist = 1.5f;
		
		return Vector3.Distance(transform.position, player.transform.position) < dist;
	}
	
	public bool IsKO()
	{
		return IsKO(state);
	}
	
	public bool IsAlerted()
	{
		return IsAlerted(state);
	}
	
	/// <summary>
	/// Knocked out means asleep or floating; these states ignore sight and most setters.
	/// </summary>
	private bool IsKO(State state)
	{
		return state == State.Sleep || state == State.Float;
	}

	/// <summary>
	/// Normal and Wonder are calm; Sleep and Float are knocked out and not alerted.
	/// </summary>
	private bool IsAlerted(State state)
	{
		return state == State.Track || 
				state == State.Shoot ||
				state == State.Stunned ||
				state == State.Fight ||
				state == State.Block ||
				state == State.Attack ||
				state == State.MegaAttack;
	}
	
	/// <summary>
	/// Scans other characters in range for one that is knocked out or alarmed, visible and in view.
	/// A knocked-out body is reported once per full name, remembered in alreadySeen; an alerted
	/// character is reported every time. goState is overwritten for each collider checked, so it is
	/// only meaningful when true is returned.
	/// </summary>
	private bool CheckSurroundings(out GameObject go, out State goState)
	{
		go = null;
		goState = State.Normal;
		
		// Every collider found must carry an Ia component, since its state is read directly.
		Collider[] tCollidersArray = Physics.OverlapSphere(transform.position, visibilityDistance, Utils.iaCheckSurroundingsDetectMask);
		Vector3 myPos = transform.collider.bounds.center + Vector3.up * (transform.collider.bounds.extents.y - 0.1f);
		
		foreach(Collider col in tCollidersArray)
		{
			Ia iaTemp = col.GetComponent<Ia>();
            goState = iaTemp.GetState();
            
            // Calm characters, in Normal or Wonder, are skipped without a raycast.
            if(!IsKO(goState) && !IsAlerted(goState))
            	continue;
			
			Vector3 goPos = col.bounds.center;

			Vector3 direction = goPos - myPos;
			RaycastHit hit;
			
			bool rayHit = Physics.Raycast(myPos, direction, out hit, visibilityDistance, Utils.iaCheckSurroundingsVisibilityMask);
			
			if(rayHit && hit.collider == col && IsInFieldOfView(goPos))
			{
				if(IsKO(goState) && !alreadySeen.ContainsKey(Utils.GetFullName(col.gameObject)))
				{
					go = col.gameObject;
					alreadySeen.Add(Utils.GetFullName(col.gameObject), "seen");
					return true;
				}

				// A knocked-out body already recorded falls through here and the loop continues.
				if(IsAlerted(goState))
				{
					go = col.gameObject;
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Turns halfway to the flattened direction each call, so a 90° gap becomes 45°, then 22.5°;
	/// directions under 0.01 long are ignored.
	/// </summary>
	private void SmoothOrient(Vector3 direction)
	{
		direction = new Vector3(direction.x, 0, direction.z);
		
		if(direction.magnitude > 0.01f)
		{
			Quaternion wantedOrientation = Quaternion.LookRotation(direction);
			
			rigidbody.MoveRotation(Quaternion.Slerp(transform.rotation, wantedOrientation, 0.5f));
		}
	}

	private bool IsNear(Vector3 point)
	{
		return IsNear(point, nextWayPointDistance);
	}
	
	/// <summary>
	/// Horizontal distance under radius and height difference under 2 units; IsNearXZ drops the
	/// height test entirely.
	/// </summary>
	private bool IsNear(Vector3 point, float radius)
	{
		Vector3 diff = transform.position - point;
		
		//On ne veut pas prendre en compte la hauteur
		return (new Vector3(diff.x, 0, diff.z)).magnitude < radius && Mathf.Abs(diff.y) < 2.0f;
	}

	private bool IsNearXZ(Vector3 point)
	{
		return IsNearXZ(point, nextWayPointDistance);
	}
	
	private bool IsNearXZ(Vector3 point, float radius)
	{
		Vector3 diff = transform.position - point;
		
		//On ne veut pas prendre en compte la hauteur
		diff = new Vector3(diff.x, 0, diff.z);
		return diff.magnitude < radius;
	}

	/// <summary>
	/// Sets horizontal velocity to speed along dir while keeping vertical velocity, so gravity and
	/// jumps still act, and turns toward the motion. Returns whether the body moved more than 10%
	/// of the expected distance since the last Move. Example: speed 5 and a 0.02 s step give a
	/// 0.01-unit threshold; speed 0 gives 0, so any drift counts.
	/// </summary>
	private bool Move(Vector3 dir, float speed)
	{
		Vector3 localDir = new Vector3(dir.x, 0, dir.z);
		localDir = localDir.normalized * speed;
		rigidbody.velocity = new Vector3(localDir.x, rigidbody.velocity.y, localDir.z);
		
		if(localDir.magnitude > 0.0f)
		{
			Quaternion wantedOrientation = Quaternion.LookRotation(localDir);
			
			// Turns at a rate of 5 × deltaTime per call, slower than SmoothOrient's fixed half
			// step.
			transform.rotation = Quaternion.Slerp(transform.rotation, wantedOrientation, 5 * Time.deltaTime);
		}
		
		bool ret = (transform.position - lastPos).magnitude > 0.1f * speed * Time.deltaTime;
		lastPos = transform.position;
		
		return ret;
	}
	
	/// <summary>
	/// Despawns a knocked-out character only when it is more than 240 units from the player by
	/// default and both its current and spawn positions are behind the camera, so the removal is
	/// never on screen. Called only from Sleep and Float.
	/// </summary>
	private void CheckReinit()
	{
		if(Vector3.Distance(transform.position, player.transform.position) > visibilityDistance * reinitDistanceCoeff &&
			Vector3.Dot(Camera.main.transform.forward, transform.position - Camera.main.transform.position) < 0 &&
			Vector3.Dot(Camera.main.transform.forward, positionInit - Camera.main.transform.position) < 0)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Patrol step: holster to fists, walk the route to the current waypoint, draw the sight line,
	/// then decide whether to track, fight or react to what others are doing.
	/// </summary>
	private void Normal()
	{
		// The return value is ignored, so patrolling continues while the holster animation plays.
		GetWeapon(WeaponType.None);
		
		// && binds tighter than ||: stand and face the waypoint's forward when at a lone waypoint
		// or while a weapon is still out.
		if(size == 1 && IsNear(transforms[index].position) || selectedWeapon != WeaponType.None)
		   {
	        Vector3 direction = transforms[index].forward;
	        
	        SmoothOrient(direction);
	        animator.SetBool("IsWalking", false);
		}
		else
		{
			if(currentPath == null)
			{
				animator.SetBool("IsWalking", false);
			}
			else if(currentPathPoint < currentPath.vectorPath.Count)
			{
				if(Move(currentPath.vectorPath[currentPathPoint] - transform.position, normalSpeed))
				{
					animator.SetBool("IsWalking", true);
				}
				else
				{
					animator.SetBool("IsWalking", false);
				}
				
				if(IsNearXZ(currentPath.vectorPath[currentPathPoint]))
				{
					currentPathPoint++;
					
					if(currentPathPoint >= currentPath.vectorPath.Count)
					{
				        Debug.Log(name + " - Next WayPoint " + currentPathPoint);
						// Wraps around the route: with 4 waypoints, index 3 moves to 0, which is
						// the path root.
						index = (index + 1) % size;
				
	    				ComputePath(transform.position, transforms[index].position);
					}
				}
			}

	        Debug.DrawLine(transform.position + Vector3.up, transforms[index].position + Vector3.up, Color.cyan);
	        Debug.DrawLine(transforms[index].position, transforms[index].position + 2 * Vector3.up, Color.green);
	        
	        if(currentPath != null)
	        {
		        for(int i = 0 ; i < currentPath.vectorPath.Count - 1 ; i ++)
	    	    {
	    	        Debug.DrawLine(currentPath.vectorPath[i] + Vector3.up * 0.2f, currentPath.vectorPath[i + 1] + Vector3.up * 0.2f, Color.cyan);
	    		}
	        }
		}

		// Seconds of continuous sight needed before tracking, scaled by distance: 2 / 30 × 15 = 1
		// s at 15 units, 0.2 s at 3 units.
		float visibilityTime = seenDelay / visibilityDistance * Vector3.Distance(player.transform.position, transform.position);
		
		// The line fades from green to red as timeSeen approaches the threshold.
		if(seen && timeSeen < visibilityTime)
	    {
	    	Color color = Color.red; 
			color = Color.Lerp(Color.green, Color.red, timeSeen / visibilityTime);
			
			Vector3 va = transform.collider.bounds.center + new Vector3(0, transform.collider.bounds.extents.y - 0.1f, 0);
	    	Vector3 vb = player.transform.collider.bounds.center + Vector3.up * 0.5f * player.transform.collider.bounds.extents.y;
	
	    	lineRenderer.enabled = true;
	    	
	    	lineRenderer.SetVertexCount(2);
	    	lineRenderer.SetColors(color, color);
	    	lineRenderer.SetWidth(0.1f, 0.1f);
	    	lineRenderer.SetPosition(0, va);
	    	lineRenderer.SetPosition(1, vb);
		}
		else
		{
			lineRenderer.enabled = false;
		}
		
		// Priority: being spotted long enough wins over closeness, which wins over the
		// surroundings scan.
		if(timeSeen > visibilityTime)
		{
			SetTrackState();
		}
		else if(IsPlayerTooNear())
		{
			SetFightState();
		}
		else
		{
			GameObject go;
	        State goState;
			
			// The scan runs only on this character's frame. A knocked-out body sends it to
			// investigate that spot; an alerted one makes it track the player.
			if(Time.frameCount % 60 == randomFrameOffset && CheckSurroundings(out go, out goState))
			{
				if(IsKO(goState))
				{
					SetWonderState(go.transform.position);
				}
				else
				{
					SetTrackState();
				}
			}
		}
	}

	/// <summary>
	/// Chase step, run only once the melee weapon is drawn; until then no movement or state change
	/// happens here.
	/// </summary>
	private void Track()
	{
		if(!GetWeapon(meleePref))
			return;
		
		// A route under 0.1 units long counts as no route.
		if(currentPath == null || currentPath.GetTotalLength() < 0.1f)
		{
			animator.SetBool("IsRunning", false);
		}
		else if(currentPathPoint < currentPath.vectorPath.Count)
		{
			if(Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed))
			{
				animator.SetBool("IsRunning", true);
			}
			else
			{
				animator.SetBool("IsRunning", false);
			}
			
			if(IsNearXZ(currentPath.vectorPath[currentPathPoint]))
			{
				currentPathPoint++;
				
				if(currentPathPoint == currentPath.vectorPath.Count)
				{
					Move(Vector3.zero, 0);
				}
			}
		}
		else
		{
			// Once the route is used up, a new one to the player's current position is requested.
			ComputePath(transform.position, player.transform.position);
		}

		if(!animator.GetBool("IsRunning"))
		{
			SmoothOrient(player.transform.position - transform.position);
		}

		// Raises a guard while standing still within 10 units of the player.
		if(!animator.GetBool("IsRunning") && Vector3.Distance(player.transform.position, transform.position) < 10.0f)
		{
			animator.SetBool("IsBlocking", true);
		}
		else
		{
			animator.SetBool("IsBlocking", false);
		}

		// When seen: shoot if ammo remains and the shot is clear, fight if within melee range,
		// otherwise re-route at most every 0.5 s while farther than 2 units.
		if(seen)
		{
			if(ammo != 0 && IsPlayerShootable((int) rangePref))
			{
				SetShootState();
			}
			else if(IsNear(player.transform.position, meleeDistance))
			{
				SetFightState();
			}
			else if(Vector3.Distance(transform.position, player.transform.position) > 2.0f && Time.time > currentPathFoundTime + trackingComputePathPeriod)
			{
				ComputePath(transform.position, player.transform.position);
			}
		}
		
		// After 20 unseen seconds, wonders around its own position.
		if(timeNotSeen > trackMaxDelay)
		{
			SetWonderState(transform.position);
		}
	}

	/// <summary>
	/// Runs only once the ranged weapon is drawn. The character faces the player each step and
	/// falls back to Track when sight, ammo or a clear shot is lost; in that case SetTrackState
	/// runs twice and the second call returns early.
	/// </summary>
	private void Shoot()
	{
		if(!GetWeapon(rangePref))
			return;
		
		animator.SetBool("IsShooting", true);

		if(seen)
		{
			transform.LookAt(new Vector3(player.transform.position.x, transform.position.y, player.transform.position.z));
		}
		else
		{
			SetTrackState();
		}
			
		if(seen && ammo != 0 && IsPlayerShootable((int) rangePref))
		{
			Vector3 origin = weaponShootOffset[(int) selectedWeapon].position;
			float playerHeight = player.GetComponent<CharacterController>().height * 0.8f;
			bool shootSuccess = heldWeapon[(int) selectedWeapon].GetComponent<Weapon>().Shoot(origin, player.transform.position + Vector3.up * playerHeight);

			// Ammo only drops while positive and when the weapon reports a successful shot.
			if(ammo > 0 && shootSuccess)
			{
				ammo--;
			}
		}
		else
		{
			SetTrackState();
		}
	}
	
	/// <summary>
	/// Wonder step: walk to the investigation point, wait there, retry once at a random spot, then
	/// give up. Example with trackMaxTimes 2: the first wait expires and a second point is chosen
	/// within ±10 units; the next expiry makes trackedTimes 2, and the check at the end returns the
	/// character to Normal.
	/// </summary>
	private void Wonder()
	{
		// While no route has arrived, timeNotSeen keeps growing in FixedUpdate, so after 10 unseen
		// seconds the end check returns the character to Normal.
		if(currentPath == null)
        {
            animator.SetBool("IsRunning", false);
        }
        else if(currentPathPoint < currentPath.vectorPath.Count)
		{
            // Holds the timer 4 seconds below the limit while moving, so the wait only counts once
            // the character stops.
            timeNotSeen = wonderMaxDelay - wonderWaitDelay;

			if(Move(currentPath.vectorPath[currentPathPoint] - transform.position, trackSpeed))
			{
				animator.SetBool("IsRunning", true);
			}
			else
			{
				animator.SetBool("IsRunning", false);
			}
			
			if(IsNearXZ(currentPath.vectorPath[currentPathPoint]))
			{
				currentPathPoint++;
				
				if(currentPathPoint == currentPath.vectorPath.Count)
				{
					Move(Vector3.zero, 0);
				}
			}
		}
		else if(timeNotSeen <= wonderMaxDelay)
		{
			// Waiting at the point.
			animator.SetBool("IsRunning", false);
		}
		else
		{
			// The wait has expired.
			trackedTimes++;
			
			if(trackedTimes < trackMaxTimes)
			{
				float x = UnityEngine.Random.Range(-wonderRadius, wonderRadius);
				float z = UnityEngine.Random.Range(-wonderRadius, wonderRadius);
				
				ComputePath(transform.position, wonderPosition + new Vector3(x, 0, z));
			
				timeNotSeen = wonderMaxDelay - wonderWaitDelay;
			}
		}
		
		// Checks are in priority order: a clear shot, melee range, plain sight, then giving up.
		if(seen && ammo != 0 && IsPlayerShootable((int) rangePref))
		{
			SetShootState();
		}
		else if(IsPlayerTooNear())
		{
			SetFightState();
		}
		else if(seen)
		{
		    SetTrackState();
		}
		else if(timeNotSeen > wonderMaxDelay || trackedTimes >= trackMaxTimes)
		{
			// Gives up after the wait expires or the retries run out.
			SetNormalState();
		}
	}

	/// <summary>
	/// Melee stance. Leaving melee range goes back to Track; otherwise each step may attack (chance
	/// deltaTime / 2) or block (chance deltaTime / 0.3, about 6.7% at a 0.02 s step). If both fire
	/// in one step, SetBlockState runs last and its state stands.
	/// </summary>
	private void Fight()
	{
		if(!GetWeapon(meleePref))
			return;

		if(!IsNear(player.transform.position, meleeDistance))
		{
			SetTrackState();
		}
		else
		{
			SmoothOrient(player.transform.position - transform.position);

			if(selectedWeapon == meleePref && (UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / attackPeriod)))
			{
				SetAttackState();
			}
		    if(selectedWeapon == meleePref && (UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / 0.3f)))
		    {
				SetBlockState();
		    }
		}
	}
	
	private void Block()
	{
		// Unlike Fight, blocking goes on while the weapon is still being drawn; attacks and the
		// return to Fight wait for it.
		GetWeapon(meleePref);

		if(!IsNear(player.transform.position, meleeDistance))
		{
			SetTrackState();
		}
		else
		{
			SmoothOrient(player.transform.position - transform.position);

			if(selectedWeapon == meleePref && (UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / attackPeriod)))
			{
				SetAttackState();
			}
		    // Returns to Fight on average after about 2 seconds of blocking.
		    if(selectedWeapon == meleePref && (UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / 2.0f)))
		    {
				SetFightState();
		    }
		}
	}
	
	/// <summary>
	/// Holds the attack until the animator's "AttackEnd" curve turns positive or the weapon
	/// changes, then goes back to Fight.
	/// </summary>
	private void Attack()
	{
		if(!GetWeapon(meleePref))
			return;
			
		SmoothOrient(player.transform.position - transform.position);
			
		if(selectedWeapon != meleePref || animator.GetFloat("AttackEnd") > 0.0f )
		{
			SetFightState();
		}
	}

	/// <summary>
	/// isGrounded comes from OnCollisionStay and is cleared at the end of each FixedUpdate, so this
	/// sees the contacts reported since the previous step.
	/// </summary>
	private void Stunned()
	{
		SmoothOrient(-lastImpact);

		if(isGrounded)
		{
			SetFightState();
		}
	}
	
	/// <summary>
	/// Stays asleep for good; only speech and the despawn check run.
	/// </summary>
	private void Sleep()
	{
		SmoothOrient(-lastImpact);
		
		// Chance of deltaTime / 10 per step, about one sleep line every 10 seconds.
		if(UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / 10.0f))
		{
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine("pirateSleep"), Color.white);
		}
		
		CheckReinit();
	}
	
	/// <summary>
	/// Buoyancy: only pushes upward, growing with depth below a level 0.2 above the water reference
	/// and capped at 1 unit deep.
	/// </summary>
	private void Float()
	{
		float refY = floatingRef.y+0.2f;
		
		float y = transform.position.y - refY;
		y = Mathf.Clamp(y, -1, 0);
		
		// Example: 0.25 below the level gives y = -0.25 and a force of gravity × -0.25 / 0.5, half
		// of gravity's size pointing up; at 0.5 below it equals gravity's size, and from 1 below
		// it is double.
		rigidbody.AddForce((Physics.gravity * y) / 0.5f); 
	
		if(UnityEngine.Random.Range(0.0f, 1.0f) < (Time.deltaTime / 10.0f))
		{
			string textToDraw = "pirateFloat" + UnityEngine.Random.Range(0, 3);
			GetComponent<Speaker>().ReplaceSentence(MasterManager.Get().globalLocalization.GetLine(textToDraw), new Color(0.5f, 0.5f, 1.0f));
		}
		
		CheckReinit();
	}
	
	/// <summary>
	/// Freezes animation and physics; the velocity is saved to be put back on resume.
	/// </summary>
	protected override void Pause()
	{
		animator.speed = 0;
		beforePauseVelocity = rigidbody.velocity;
		rigidbody.isKinematic = true;
	}

	protected override void Unpause()
	{
		animator.speed = 1.0f;
		// Kinematic is switched off first so the restored velocity applies to a simulated body.
		rigidbody.isKinematic = false;
		rigidbody.velocity = beforePauseVelocity;
	}

	/// <summary>
	/// Order within a step: find the player, apply pause, flag the held weapon, update the sight
	/// timers, apply keepCalm, run the state, update water contact, then clear grounding.
	/// </summary>
	void FixedUpdate()
	{
		float realStart = Time.realtimeSinceStartup;

		// Retried every step, so characters spawned before the player start working once it
		// exists.
		if(player == null)
		{
			player = GameObject.FindGameObjectWithTag("Player");
		}
		
		if(player == null)
		{
			return;
		}
		
		// The current flag is handed to the base class every step, even while paused.
		CheckPause(MasterManager.Get().pause);
		
		if(MasterManager.Get().pause)
			return;
		
		// Overrides the selection flag ShowHeldWeapon sets: the held weapon counts as selected
		// only while attacking or shooting.
		heldWeapon[(int) selectedWeapon].GetComponent<Weapon>().selected = state == State.Attack || state == State.Shoot;

		// Knocked-out characters keep their last sight values.
		if(!IsKO())
		{
			seen = IsPlayerVisible();
			
			// A lookout only counts the player as seen when it also has a clear shot.
			if(lookOut)
			{
				seen = seen && IsPlayerShootable((int) rangePref);
			}
			
			// Sight timers are mutually exclusive: one accumulates while the other is held at
			// zero.
			if(seen)
			{
				if(!lastSeen)
				{
					nbTimesSeen++;
				}
				
				timeSeen += Time.deltaTime;
				timeNotSeen = 0;
			}
			else
			{
				timeSeen = 0;
				timeNotSeen += Time.deltaTime;
			}
			
			lastSeen = seen;
		}
		
		// Setting timeNotSeen to 100 also exceeds the Track and Wonder limits.
		if(keepCalm)
		{
			if(state != State.Normal && !IsKO())
				SetNormalState();
			seen = false;
			lastSeen = false;
			timeSeen = 0;
			timeNotSeen = 100;
		}

        // Only one state method runs per step; a state set during it takes effect on the next
        // step. MegaAttack has no branch.
        if(state == State.Normal)
		{
			Normal();
        }
		else if(state == State.Track)
		{
			Track();
        }
        else if(state == State.Shoot)
		{
			Shoot();
        }
        else if(state == State.Wonder)
		{
			Wonder();
        }
        else if(state == State.Fight)
		{
			Fight();
        }
        else if(state == State.Block)
		{
			Block();
        }
        else if(state == State.Attack)
		{
			Attack();
        }
        else if(state == State.Stunned)
		{
			Stunned();
        }
        else if(state == State.Sleep)
		{
			Sleep();
        }
        else if(state == State.Float)
		{
			Float();
        }
        
        // Sleeping bodies are given a submersion ratio of 0, floating ones disable the first
        // WaterContact flag.
        float ratioToBeSubmerged = 1.0f;
        if(state == State.Sleep)
        	ratioToBeSubmerged = 0.0f;
        
        if(waterContact)
			waterContact.SetParams(state != State.Float, false, rigidbody.velocity, ratioToBeSubmerged);
		//Reset grounded value
		isGrounded = false;
		
        fixedUpdateTime = Time.realtimeSinceStartup - realStart;
	}
	
	/// <summary>
	/// Floats once the character's position is more than height / 2 (1 unit) below the water
	/// object's position; SetFloatState ignores repeats.
	/// </summary>
	void OnTriggerStay(Collider other)
	{
		if(other.tag == "Water")
		{
			if(transform.position.y < other.transform.position.y - height/2)
			{
				SetFloatState(other.transform.position);
			}
		}
	}
	
	void OnCollisionStay(Collision collision)
	{
		foreach(ContactPoint contact in collision.contacts)
		{
		    // A contact counts as ground when it lies no higher than radius (0.6) above the feet,
		    // its normal points up, the body is not rising faster than 0.01 and the other object
		    // is not the player.
		    if(contact.point.y <= transform.position.y + radius)
		    {
		        if(contact.normal.y > 0.0f)
		        {
					if(rigidbody.velocity.y <= 0.01f && Utils.GetPlayer(collision.collider.gameObject) == null)
					{
						isGrounded = true;
					}
				}
			}
			Debug.DrawRay(contact.point, 2.0f * contact.normal, Color.red, 2);
		}
	}
}
