/*
 * Drives a manta that swims at a fixed high speed around a target point and now and then plays a
 * jump clip. Start picks a heading and a target offset and attaches water trails to both wing tips
 * and the tail. AnimationControl and MoveControl run in FixedUpdate. While the jump clip plays,
 * MoveControl spawns splash droplets and a sound at two moments, and sets timeScaleGoal to 0.2
 * when the player is within 35 units. Update then passes Utils.TimeScale a value eased from
 * Time.timeScale toward that goal during in-game play, giving a slow-motion moment near the
 * player.
 */
using UnityEngine;

public class Manta : MonoBehaviour
{
	public Transform targetTransform;
	public float radius = 10;
	float vSpeed;
	float speed = 2;
	Vector3 angles = Vector3.zero;
	float xAngleMax;
	Vector3 targetOffset;
	float ySurface;
	float scale;
	/// <summary>
	/// Makes the crossfade into the jump clip almost instant.
	/// </summary>
	float timeFade = 0.01f;
	
	Animation anim;
	float jumpHeight;
	/// <summary>
	/// 0 before take-off, 1 after the take-off splash, 2 after the landing splash, 3 once swimming
	/// has been crossfaded back in.
	/// </summary>
	int jumpStage;

	GameObject trailLeft;
	GameObject trailRight;
	GameObject trailTail;

	GameObject player;

	/// <summary>
	/// The time scale that Update eases toward; it is written only during a jump.
	/// </summary>
	float timeScaleGoal = 1.0f;

	void CreateTrails()
	{
		trailLeft = Instantiate(Resources.Load("Prefabs/Effects/waterTrail")) as GameObject;
		// Each trail goes under a bone found by its path and is zeroed locally so it sits on that
		// bone's origin.
		trailLeft.transform.parent = transform.Find("manta/Armature/root/wing1_l/wing2_l/wing3_l/wing4_l/wing5_l");
		trailLeft.transform.localPosition = Vector3.zero;

		trailRight = Instantiate(Resources.Load("Prefabs/Effects/waterTrail")) as GameObject;
		trailRight.transform.parent = transform.Find("manta/Armature/root/wing1_r/wing2_r/wing3_r/wing4_r/wing5_r");
		trailRight.transform.localPosition = Vector3.zero;

		trailTail = Instantiate(Resources.Load("Prefabs/Effects/waterTrail")) as GameObject;
		trailTail.transform.parent = transform.Find("manta/Armature/root/tail0/tail1/tail2/tail3/tail4/tail5/tail6/tail7");
		trailTail.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Adds a trigger box to t and, recursively, to every descendant, shrinking by 11% of the base
	/// size per level: depth 0 is 14×10×2 and depth 1 is 12.46×8.9×1.78.
	/// </summary>
	void AutoCreateColliders(Transform t, int depth)
	{
		if (t == null)
			return;
		
		BoxCollider collider = t.gameObject.AddComponent<BoxCollider>();
		collider.isTrigger = true;
		collider.size = new Vector3(14, 10, 2) * (1 - depth * 0.11f);
		
		foreach (Transform child in t) 
		{
			if (child != null)
			{
				AutoCreateColliders(child, depth + 1);
			}
		}
	}

	void Start()
	{
		anim = GetComponentInChildren<Animation>();

		player = GameObject.FindGameObjectWithTag("Player");
		
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
		
		ySurface = 0;

		speed = 20;
		targetOffset = new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
		
		if (targetTransform == null) 
		{
			GameObject target = new GameObject(name + "Target");
			target.transform.position = transform.position;
			targetTransform = target.transform;
			target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}

		CreateTrails();
	}
	
	void AnimationControl()
	{
		float chanceJump = 2.1f;
		
		float rand = Random.Range(0.0f, 1.0f);
		// Folds the swim cycle's phase into 0..1, so 3.85 becomes 0.85.
		float normalizedTime = Mathf.Repeat(anim["manta_001_swim_1_60"].normalizedTime, 1.0f);
		// This runs from FixedUpdate, where Time.deltaTime is the fixed step, so the chance works
		// out to about one jump per 2.1 s of game time.
		if (rand < Time.deltaTime / chanceJump && !anim.IsPlaying("manta_002_jump_1_60"))
		{
			// A jump starts only near the wrap of the swim cycle, within 0.2 of its end or its
			// start.
			if (normalizedTime < 0.2f || normalizedTime > 0.8f)
			{
				Debug.Log("Manta jumps at " + anim["manta_001_swim_1_60"].normalizedTime);
				anim.CrossFade("manta_002_jump_1_60", timeFade);
			}
		}
	}
	
	void MoveControl()
	{
		float dAngle = 40;
		float rotationZ; // Angle by OZ

		Vector3 targetPos = (targetTransform.position + targetOffset);
		targetPos.y = transform.position.y;
		Vector3 moveDirection = targetPos - transform.position;
		moveDirection.Normalize();
		
		// Uses the same steering rule as the koi, but turns at 40 degrees per second.
		if (Vector3.Dot(transform.right, moveDirection) < -0.05f || Vector3.Dot(transform.forward, moveDirection) < -0.9f)
		{
			rotationZ = -1;
		}
		else if (Vector3.Dot(transform.right, moveDirection) > 0.05f)
		{
			rotationZ = 1;
		}
		else
		{
			rotationZ = 0;
		}
		
		rotationZ = Mathf.Clamp(rotationZ, -1f, 1f);

		// Read before the IsPlaying check, but only used inside the jump branch.
		float normalizedTime = anim["manta_002_jump_1_60"].normalizedTime;

		if (anim.IsPlaying("manta_002_jump_1_60") && anim["manta_002_jump_1_60"].normalizedTime < 1.0f)
		{
			angles.x = 0;
			angles.z = 0;

			if (player == null)
				player = GameObject.FindGameObjectWithTag("Player");

			// Slow motion lasts only for the first 85% of the jump, so time speeds back up before
			// landing.
			if (player != null && Vector3.Distance(player.transform.position, transform.position) < 35 && normalizedTime < 0.85f)
				timeScaleGoal = 0.2f;
			else
				timeScaleGoal = 1.0f;

			// At 10% of the clip, the take-off splash appears at the body and 7 units to each side
			// along its right axis, along with a sound.
			if (jumpStage == 0 && normalizedTime > 0.1f)
			{
				jumpStage = 1;

				Vector3 pos = transform.position;
				pos.y = ySurface;

				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos - transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos + transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), pos, Quaternion.identity);
			}
			// The same set of effects marks the landing at 60%.
			if (jumpStage == 1 && normalizedTime > 0.6f)
			{
				jumpStage = 2;

				Vector3 pos = transform.position;
				pos.y = ySurface;
				
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos - transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Effects/Particles/mantaWaterSplashDroplets"), pos + transform.right * 7, Quaternion.identity);
				Utils.Instantiate(Resources.Load("Prefabs/Utils/waterSplashSound"), pos, Quaternion.identity);
			}
			else if(jumpStage == 2 && normalizedTime > 0.9f)
			{
				jumpStage = 3;
				anim.CrossFade("manta_001_swim_1_60", 0.2f);
			}
		}
		else
		{
			jumpStage = 0;
			// Outside a jump, the time scale also drifts 5% toward 1 each step, on top of Update's
			// easing toward timeScaleGoal.
			Utils.TimeScale(Mathf.Lerp(Time.timeScale, 1, 0.05f));
			
			angles.y += rotationZ * Time.deltaTime * dAngle;

			if (angles.y > 360)
			{
				angles.y -= 360;
			}
			if (angles.y < -360)
			{
				angles.y += 360;
			}
			angles.x = 0f;
			angles.z = 0f;
		}
		
		Vector3 forward = transform.forward;
		forward.y = 0;
		// Only the horizontal position changes; height is never written here.
		transform.position += forward * Time.deltaTime * speed;
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);

		// The offset is re-rolled with chance deltaTime/10 per step, about once every 10 s.
		float chanceUpdate = 10;
		
		float rand = Random.Range(0.0f, 1.0f);
		if (rand < Time.deltaTime / chanceUpdate)
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
		}
	}

	void FixedUpdate()
	{
		AnimationControl();
		
		MoveControl();
	}

	void Update()
	{
		if (GameManager.GetGameState() == GameManager.GameState.GAMEPLAY && GameManager.GetInGameState() == GameManager.InGameState.IN_GAME)
		{
			// Eases 4% per frame toward the goal; going from 1 toward 0.2, the first frame gives
			// 0.968.
			Utils.TimeScale(Mathf.Lerp(Time.timeScale, timeScaleGoal, 0.04f));
		}
	}
}
