/*
 * Each frame, sets light intensity to DayManager's night factor and child particle emission to
 * three times that factor. The halo shows only when the factor reaches a random per-lantern
 * threshold. With probability probaOff, the lantern removes its light, halo, particles and this
 * script at start.
 */
using UnityEngine;

public class Lantern : MonoBehaviour {
	ParticleSystem[] fireflies;
	DayManager dayManager;
	GameObject lightObject;
	Light lightComponent;
	Behaviour halo;

	public bool cycle = true;
	float lightThreshold;
	public float probaOff;

	void Start () {
	
		fireflies = GetComponentsInChildren<ParticleSystem>();
		dayManager = DayManager.Get();
		lightObject = transform.Find("light").gameObject;
		if(lightObject != null) {
			lightComponent = lightObject.GetComponent<Light>();
		}
		halo = lightObject.GetComponent("Halo") as Behaviour;
		lightThreshold = Random.Range(0.1f, 0.9f);
		float ran = Random.Range(0, 1f);
		if(ran < probaOff) {
			Destroy(lightObject);
			Destroy(halo);
			Destroy(transform.Find("particles").gameObject);
			Destroy(GetComponent<Lantern>());
		}
	}
	
	// Update is called once per frame
	void Update () {
		float nightFactor = dayManager.GetNightFactor();
		// With cycle off, the lantern stays at full night strength.
		if(!cycle) nightFactor = 1f;
		if(lightComponent != null) {
			lightComponent.intensity = nightFactor;
		}
		if(fireflies != null) {
			foreach(ParticleSystem ps in fireflies) {
				if(ps != null) {
					ps.emissionRate = 3 * nightFactor;
				}
			}
		}
		if(halo) {
			if(nightFactor<lightThreshold) {
				halo.enabled = false;
			}
			else {
				halo.enabled = true;
			}
		}
	}
}
