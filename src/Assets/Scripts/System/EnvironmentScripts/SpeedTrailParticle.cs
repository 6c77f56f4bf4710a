/*
 * Trails a target at a shrinking offset and destroys itself after lifeTime seconds.
 */
using UnityEngine;

public class SpeedTrailParticle : MonoBehaviour
{
	public Transform target;
	public float lifeTime = 0.5f;

	private float age;
	private Vector3 offset;

	void Start()
	{
		if (target) {
			offset = transform.position - target.position;
		}
	}

	void Update()
	{
		age += Time.deltaTime;
		if (age > lifeTime) {
			Destroy(gameObject);
			return;
		}
		if (target) {
			// Each frame removes deltaTime/lifeTime of the remaining offset, so the particle
			// closes in geometrically on the target.
			offset *= 1f - Mathf.Clamp01(Time.deltaTime / lifeTime);
			transform.position = target.position + offset;
		}
	}
}
