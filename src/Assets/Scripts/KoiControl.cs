/*
 * Drives a koi that swims at the water surface around a target point and now and then leaps out of
 * it. Start gives it a random heading and size, lowers it so the top of its mesh sits at the
 * surface, and creates a target if none is assigned. Each frame, AnimationControl may start a jump
 * and pick its speeds. MoveControl then steers and moves the fish. While the jump clip plays,
 * MoveControl follows a parabola built from those speeds and spawns ripple and splash effects as
 * the fish crosses the surface.
 */
using UnityEngine;

public class KoiControl : MonoBehaviour
{
	/// <summary>
	/// The point the fish wanders around; Start creates one when this is left empty.
	/// </summary>
	public Transform targetTransform;
	public float radius = 10;
	float vSpeed;
	float speed = 2;
	Vector3 angles = Vector3.zero;
	/// <summary>
	/// Launch angle in degrees; during a jump the fish pitches through plus and minus 0.75 of it.
	/// </summary>
	float xAngleMax;
	Vector3 targetOffset;
	/// <summary>
	/// Swimming height of the pivot, set in Start; also the base of the jump arc.
	/// </summary>
	float y0;
	float ySurface;
	float scale;
	float timeFade = 0.3f;
	
	Animation anim;
	float jumpRollSpeed;
	float jumpHeight;
	/// <summary>
	/// 0 before leaving the water, 1 while above the surface, 2 after re-entry, so each effect
	/// fires once per jump.
	/// </summary>
	int jumpStage;
	SkinnedMeshRenderer skinRenderer;
	
	void Start()
	{
		anim = GetComponentInChildren<Animation>();
		
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
		scale = Random.Range(1f, 1.5f);
		transform.localScale = new Vector3(scale, scale, scale);
		
		ySurface = 0;
		skinRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
		// Height of the mesh's top above the pivot, measured after scaling so the offset matches
		// the chosen size.
		float distBelowSurface = skinRenderer.bounds.center.y - transform.position.y + skinRenderer.bounds.extents.y;
		y0 = ySurface - distBelowSurface;
		transform.position = new Vector3(transform.position.x, y0, transform.position.z);
		
		// The integer overload with equal bounds gives 2, so every koi starts at the same speed.
		speed = Random.Range(2, 2);
		
		targetOffset = new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
		
		if (targetTransform == null) 
		{
			GameObject target = new GameObject(name + "Target");
			target.transform.position = transform.position;
			targetTransform = target.transform;
			// Parents the new target under the transform Utils returns for this object's level.
			target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		}
	}
	
	void AnimationControl()
	{
		float chanceJump = 3;
		float chanceUpdate = 5;
		
		float rand = Random.Range(0.0f, 1.0f);

		// A per-frame chance of deltaTime/3 averages one attempt about every 3 seconds at any
		// frame rate; in debug builds, holding Fire1 forces an attempt.
		if ((Debug.isDebugBuild && Input.GetButton("Fire1")) || rand < Time.deltaTime / chanceJump)
		{
			if (!anim.IsPlaying("koi_001_jump_1_80"))
			{
				// A jump starts only inside the square of side 2*radius centred on the target
				// itself, not on the offset point.
				if (transform.position.x >= targetTransform.position.x - radius)
				{
					if (transform.position.x <= targetTransform.position.x + radius)
					{
						if (transform.position.z >= targetTransform.position.z - radius)
						{
							if (transform.position.z <= targetTransform.position.z + radius)
							{
								speed = Random.Range(3f, 4f);
								vSpeed = Random.Range(3f, 6f);
								// Launch angle in degrees; vSpeed 4 and speed 4 give 45.
								xAngleMax = Mathf.Atan2(vSpeed, speed) / Mathf.PI * 180;
								// Peak height is v²/(2g) with g = 9.81; vSpeed 4 gives about 0.82.
								jumpHeight = vSpeed * vSpeed / 19.62f;
								float jumpTime = 2 * vSpeed / 9.81f;
								anim.CrossFade("koi_001_jump_1_80", timeFade);
								// Scales the clip so it lasts exactly the flight time 2v/g, about
								// 0.82 s for vSpeed 4, so normalizedTime can serve as flight
								// progress in MoveControl.
								anim["koi_001_jump_1_80"].speed = anim["koi_001_jump_1_80"].length / jumpTime;
								jumpRollSpeed = Random.Range(-180f, 180f);
							}
						}
					}
				}
			}
		}
		
		// Reuses the same random value, so a new offset is picked with chance deltaTime/5 per
		// frame.
		if (rand < Time.deltaTime / chanceUpdate)
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), 0f, Random.Range(-radius, radius));
		}
	}
	
	void MoveControl()
	{
		float dAngle = 90;
		float rotationZ; // Angle by OZ
		
		Vector3 targetPos = targetTransform.position + targetOffset;
		targetPos.y = transform.position.y;
		Vector3 moveDirection = (targetPos - transform.position);
		moveDirection.Normalize();
		
		// Turns left when the aim point is to the left or almost straight behind, turns right when
		// it is to the right, and holds course inside a dead band of ±0.05.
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
		
		float yNew = y0;
		
		// A normalizedTime below 1 counts as airborne; once the clip ends, the else branch
		// restores normal swimming.
		if (anim.IsPlaying("koi_001_jump_1_80") && anim["koi_001_jump_1_80"].normalizedTime < 1.0f)
		{
			float normalizedTime = anim["koi_001_jump_1_80"].normalizedTime;
			
			// The parabola is y0 + 4·h·t·(1−t): it equals y0 at t = 0 and t = 1 and peaks at y0 +
			// jumpHeight at t = 0.5.
			yNew = y0 - normalizedTime * (normalizedTime - 1) * jumpHeight / 0.25f;
			// Pitch runs from −0.75 to +0.75 of the launch angle, nose up then nose down, while
			// roll grows linearly to jumpRollSpeed degrees.
			angles.x = (normalizedTime - 0.5f) * xAngleMax * 1.5f;
			angles.z = jumpRollSpeed * normalizedTime;
			
			// Crossing the surface on the way up spawns ripples once.
			if (jumpStage == 0 && yNew > ySurface)
			{
				jumpStage = 1;
				Vector3 pos = transform.position;
				pos.y = ySurface;
				GameObject ripples = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), pos, Quaternion.identity);
				ParticleSystem particleSystem = ripples.GetComponentInChildren<ParticleSystem>();
				particleSystem.startSize = 3;
				particleSystem.startLifetime = 3;
			}
			// Falling back below the surface spawns the splash sound, ripples and a randomly
			// turned splash.
			if (jumpStage == 1 && yNew < ySurface)
			{
				jumpStage = 2;
				Vector3 pos = transform.position;
				pos.y = ySurface;
				GameObject masterSound = Utils.Instantiate(Resources.Load("Prefabs/Utils/mediumWaterSplashSound"), pos, Quaternion.identity);
				GameObject ripples = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterRipples"), pos, Quaternion.identity);
				ParticleSystem particleSystem = ripples.GetComponentInChildren<ParticleSystem>();
				particleSystem.startSize = 3;
				particleSystem.startLifetime = 3;
				GameObject splash = Utils.Instantiate(Resources.Load("Prefabs/Effects/waterSplash"), pos, Quaternion.Euler(0f, Random.Range(0, 360), 0f));
			}
		}
		else
		{
			jumpStage = 0;
			// Turns at 90 degrees per second in the chosen direction; the wraps below keep the yaw
			// within ±360.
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
		
		// Forward is flattened but not renormalised, so a pitched fish moves a little slower
		// horizontally.
		Vector3 forward = transform.forward;
		forward.y = 0;
		transform.position += forward * Time.deltaTime * speed;
		// Height is set outright: y0 while swimming, the arc value while jumping.
		transform.position = new Vector3(transform.position.x, yNew, transform.position.z);;
		// Moves 20% of the way to the target rotation each frame, which smooths turns and jump
		// tilts.
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.2f);
	}
	
	void Update()
	{
		// Jump values chosen here are read by MoveControl in the same frame.
		AnimationControl();
		
		MoveControl();
	}
}
