/*
 * Flies a butterfly around a target point. Each physics step first manages its looping flight
 * animation and sometimes picks a new random offset around the target, then steers and moves it.
 * Steering never aims the body straight at the target. Instead it nudges the pitch, roll and yaw
 * stored in angles, slerps the transform toward them, and always moves along its own forward axis.
 * A tagged Player nearby pushes it away, but never downward. If no target is assigned, Start
 * creates an empty anchor at the spawn point, so it hovers where it began.
 */
using UnityEngine;

public class ButterflyControl : MonoBehaviour
{
	public Transform targetTransform;
	Animation anim;
	float lastAnimStart;
	float animLength;
	public float radius = 1;
	public float radiusY = 0.5f;
	float speed;
	Vector3 targetOffset;
	GameObject player;

	Vector3 angles = Vector3.zero;
	
	void Start()
	{
		anim = GetComponentInChildren<Animation>();
		animLength = anim.clip.length;
		lastAnimStart = Time.time;
		player = GameObject.FindGameObjectWithTag("Player");
		anim["butterfly_001_fly_1_40"].speed = Random.Range(4f, 6f);
		speed = Random.Range(0.5f, 1);
		anim.CrossFade("butterfly_001_fly_1_40");
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);

		float scale = Random.Range(1.2f, 1.8f);
		transform.localScale = Vector3.one * scale;
		
		// The offset lies in a box of ±radius horizontally and ±radiusY vertically around the
		// target.
		targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));
		
		if (targetTransform == null) 
		{
			GameObject target = new GameObject(name + "Target");
			target.transform.position = transform.position;
			target.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
			
			targetTransform = target.transform;
		}
	}
	
	void AnimationControl()
	{
		float rand = Random.Range(0.0f, 1.0f);
		float chanceUpdate = 0.5f;
		float fade = 0.8f;
		
		if (Time.time - lastAnimStart > animLength)
		{
			anim.CrossFade("butterfly_001_fly_1_40", fade);
			speed = Random.Range(0.6f, 1.2f);
			anim["butterfly_001_fly_1_40"].speed = Random.Range(6f, 10f);
			animLength = anim["butterfly_001_fly_1_40"].length;
			lastAnimStart = Time.time;
		}
		
		// With chanceUpdate 0.5 the chance per step is deltaTime/0.5, e.g. 0.04 at a 0.02 s step,
		// so a new offset is drawn about every half second on average.
		if (rand < Time.deltaTime / chanceUpdate)
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));
		}
	}
	
	void MoveControl()
	{
		float dAngle = 60;
		float rotationX; // Angle by OX
		float rotationZ; // Angle by OZ
		
		Vector3 targetPos = targetTransform.position + targetOffset;
		// Target height is floored at 1, so the butterfly is never steered below that world
		// height.
		if ((targetPos.y - 1) < 0) 
		{
			targetPos.y = 1;
		}
		Vector3 moveDirection = (targetPos - transform.position);
		moveDirection.Normalize();
		
		if (targetPos.y < transform.position.y - 0.05f)
		{
			rotationX = 1;
		}
		else if (targetPos.y > transform.position.y + 0.05f)
		{
			rotationX = -1;
		}
		else
		{
			rotationX = 0;
		}
		
		// Steering follows the side the target is on. The second test catches a target almost
		// straight behind, where the right-dot is near zero, and forces a left turn instead of
		// flying on.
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
		
		
		rotationX = Mathf.Clamp(rotationX, -1f, 1f);
		rotationZ = Mathf.Clamp(rotationZ, -1f, 1f);
		
		if (rotationX != 0)
		{
			angles.x += rotationX * dAngle * Time.deltaTime;
		}
		else
		{
			// With no pitch demand the angle decays toward level, so 20 degrees becomes 18.4 after
			// one step.
			angles.x *= 0.92f;
		}
		
		if (rotationZ != 0)
		{
			angles.z -= rotationZ * dAngle * Time.deltaTime;
		}
		else
		{
			angles.z *= 0.92f;
		}

		angles.x = Mathf.Clamp(angles.x, -20f, 20f);
		angles.z = Mathf.Clamp(angles.z, -30f, 30f);
		// Yaw turns at dAngle degrees per second in the steering direction while roll banks the
		// opposite way; at a 0.02 s step that is 1.2 degrees.
		angles.y += rotationZ * Time.deltaTime * dAngle;
		if (angles.y > 360)
		{
			angles.y -= 360;
		}
		if (angles.y < -360)
		{
			angles.y += 360;
		}
		float playerRadius = 2;
		Vector3 correction = Vector3.zero;
		if (player) 
		{
			Vector3 correctionPlayer = transform.position - (player.transform.position + Vector3.up);
			float mag = correctionPlayer.magnitude;
			if (mag < playerRadius) 
			{
				// The push grows as the butterfly nears the point one unit above the player: at
				// distance 1.5 it is 0.5 × offset × deltaTime × 2, applied only inside the 2-unit
				// radius.
				correction = (playerRadius - mag) * correctionPlayer * Time.deltaTime * 2;
			}
			if (correction.y < 0) 
			{
				correction = new Vector3(correction.x, 0, correction.z);
			}
		}
		else 
		{
			player = GameObject.FindGameObjectWithTag("Player");
		}
		transform.position += transform.forward * Time.deltaTime * speed + correction;
		
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.1f);
	}
	
	void FixedUpdate()
	{
		AnimationControl();
		
		MoveControl();
	}
}
