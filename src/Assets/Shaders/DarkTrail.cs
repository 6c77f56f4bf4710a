/*
 * Moves a trail-and-particle object along its forward axis at a random speed, wobbling it up-down
 * and sideways on random sine waves while the trail tint alpha fades from 1 to 0 over a random
 * lifetime. Start rolls these values, then Scale multiplies them by the public scale, which must
 * be set before Start runs. When the lifetime ends, emission stops and the object is destroyed
 * about three seconds later.
 */
using UnityEngine;

public class DarkTrail : MonoBehaviour
{
	private Vector3 moveDirection;
	
	[HideInInspector]
	public float scale = 1f;
	
	private float timeToLive;
	private float timeToLiveMax = 3f;
	
	private float sinusAmplitudeY = 1f;
	private float sinusOffsetY;
	private float sinusFactorY = 4f;
	
	private float sinusAmplitudeX = 1f;
	private float sinusOffsetX;
	private float sinusFactorX = 4f;
	
	private float sinusSpeedZ;
	
	private TrailRenderer trail;
	
	void Start()
	{
		sinusAmplitudeY = Random.Range(0,8f);
		sinusOffsetY = Random.Range(-Mathf.PI,Mathf.PI);
		sinusFactorY = Random.Range(4,8f);
		
		sinusAmplitudeX = Random.Range(0,8f);
		sinusOffsetX = Random.Range(-Mathf.PI,Mathf.PI);
		sinusFactorX = Random.Range(4,8f);
		sinusSpeedZ = Random.Range(4,8f);
		
		timeToLiveMax = Random.Range(3f,5f);
		timeToLive = timeToLiveMax;
		
		trail = GetComponent<TrailRenderer>();
		Scale(scale);
		
		Destroy(gameObject,timeToLiveMax+3f);
	}
	
	void Scale(float f)
	{
		sinusAmplitudeX *= f;
		sinusAmplitudeY *= f;
		sinusSpeedZ *= f;
		
		// Lifetime is scaled by half the factor: at scale 1, a rolled 4 s becomes 2 s.
		timeToLiveMax *= f / 2f;
		timeToLive *= f / 2f;
		trail.startWidth *= f;
		GetComponent<ParticleSystem>().startSize *= f;
	}
	
	void FixedUpdate()
	{
		timeToLive -= Time.deltaTime;

		float a = timeToLive / timeToLiveMax;
		a = Mathf.Clamp01(a);

		trail.material.SetColor("_TintColor",new Color(1,1,1,a));
		
		if (timeToLive < 0) 
		{
			particleSystem.emissionRate = 0;
		}
		
		transform.localPosition += transform.up * Mathf.Sin(Time.time * sinusFactorY + sinusOffsetY) * sinusAmplitudeY *Time.deltaTime;
		transform.localPosition += transform.right * Mathf.Sin(Time.time * sinusFactorX + sinusOffsetX) * sinusAmplitudeX *Time.deltaTime;
		transform.localPosition += transform.forward * sinusSpeedZ * Time.deltaTime;
	}
}
