/*
 * Flies an eagle around a target point with the same steering scheme as the butterfly. Each
 * physics step picks and layers animations, may play a squeak sound and now and then re-picks a
 * random offset around the target. It then banks, pitches and yaws toward the target while moving
 * forward at a fixed random speed. There is no player avoidance, and the vertical dead zone and
 * pitch limit are wider.
 */
using UnityEngine;

public class EagleControl : MonoBehaviour
{
	public Transform targetTransform;
	Animation anim;
	float lastAnimStart;
	float animLength;
	public float radius = 20;
	public float radiusY = 5;
	float speed = 10;
	Vector3 targetOffset;

	Vector3 angles = Vector3.zero;
	
	void Start()
	{
		anim = GetComponentInChildren<Animation>();
		animLength = anim.clip.length;
		lastAnimStart = Time.time;
		
		anim["eagle_001_fly_1_60"].speed = Random.Range(1f, 2.5f);
		anim["eagle_002_glide_1_150"].speed = Random.Range(1f, 3f);
		
		speed = Random.Range(6f, 7f);
		
		angles.y = Random.Range(0, 360);
		transform.rotation = Quaternion.Euler(angles);
		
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
		float chanceSqueak = 10;
		float chancePat = 6;
		float chanceUpdate = 20;
		float fade = 0.8f;
		
		if (Time.time - lastAnimStart > animLength)
		{
			// When the current clip has run its length, glide is chosen with probability 0.4 and
			// flapping otherwise, and animLength then tracks the newly chosen clip.
			if (rand < 0.4f)
			{
				anim.CrossFade("eagle_002_glide_1_150", fade);
				animLength = anim["eagle_002_glide_1_150"].length;
			}
			else
			{
				anim.CrossFade("eagle_001_fly_1_60", fade);
				animLength = anim["eagle_001_fly_1_60"].length;
			}
			
			lastAnimStart = Time.time;
		}
		
		// The three random events share one rand, with chances per step of deltaTime/6, /10 and
		// /20. Because these thresholds are nested, any step that passes the squeak test also
		// blends look-around, and any step that re-targets passes both tests.
		if (rand < Time.deltaTime / chancePat)
		{
			anim.Blend("eagle_004_lookAround_1_95");
		}
		
		// A squeak starts only when neither its animation nor this audio source is already
		// playing, and SoundVariation.ReInitVolumeAndPitch is called before each play.
		if (rand < Time.deltaTime / chanceSqueak && !anim.IsPlaying("eagle_003_squeak_1_31") && !audio.isPlaying)
		{
			anim.Blend("eagle_003_squeak_1_31");
			GetComponent<SoundVariation>().ReInitVolumeAndPitch();
			audio.Play();
		}
		
		if (rand < Time.deltaTime / chanceUpdate)
		{
			targetOffset = new Vector3(Random.Range(-radius, radius), Random.Range(-radiusY, radiusY), Random.Range(-radius, radius));
		}
	}
	
	void MoveControl()
	{
		float dAngle = 45;
		float rotationX; // Angle by OX
		float rotationZ; // Angle by OZ
		
		Vector3 targetPos = targetTransform.position + targetOffset;
		if ((targetPos.y - 1) < 0) 
		{
			targetPos.y = 1;
		}
		Vector3 moveDirection = (targetPos - transform.position);
		moveDirection.Normalize();
		
		// A ±0.5 dead zone keeps the eagle level when the target height is close, avoiding pitch
		// flicker.
		if (targetPos.y < transform.position.y - 0.5f)
		{
			rotationX = 1;
		}
		else if (targetPos.y > transform.position.y + 0.5f)
		{
			rotationX = -1;
		}
		else
		{
			rotationX = 0;
		}
		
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
	
		// Eagles may pitch up to 40 degrees, against the butterfly's 20.
		angles.x = Mathf.Clamp(angles.x, -40f, 40f);
		angles.z = Mathf.Clamp(angles.z, -30f, 30f);
		angles.y += rotationZ * Time.deltaTime * dAngle;
		if (angles.y > 360)
		{
			angles.y -= 360;
		}
		if (angles.y < -360)
		{
			angles.y += 360;
		}
		
		// Motion is forward only, so the target is reached purely by turning and the eagle never
		// stops there.
		transform.position += transform.forward * Time.deltaTime * speed;
		
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(angles), 0.1f);
	}
	
	void FixedUpdate()
	{
		AnimationControl();
		
		MoveControl();
	}
}
