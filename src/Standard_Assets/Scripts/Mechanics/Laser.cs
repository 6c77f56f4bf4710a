/*
 * Each Switch call flips the first collider, and the second collider, child mesh renderer and
 * particle emission (10 or 0) follow its new state, so at least two colliders are needed. Only a
 * trigger contact from the hero collider damages the player.
 */
using UnityEngine;

public class Laser : Mechanics {
    [HideInInspector]
	public Collider[] b;
    [HideInInspector]
    public LineRenderer lr;
    [HideInInspector]
    public MeshRenderer mr;
    [HideInInspector]
    public ParticleSystem ps;

	public void Init(string color) {
		gameObject.transform.localScale = new Vector3(gameObject.transform.localScale.x, 0.5f, 0.5f);
		b = gameObject.GetComponents<Collider>();
		mr = GetComponentInChildren<MeshRenderer>();
		ps = GetComponentInChildren<ParticleSystem>();
	}

	void Awake() {
		Init(string.Empty);
	}

	public override void Switch() {
		b[0].enabled = !b[0].enabled;
		b[1].enabled = b[0].enabled;
		mr.enabled = b[0].enabled;
		ps.emissionRate = b[0].enabled?10:0;
		Debug.Log(Utils.GetFullName(gameObject)+" becomes "+b[0].enabled);
	}
	
	void OnTriggerEnter(Collider c) {
		if(c.name != "heroCollider")
			return;
		float side = Vector3.Dot((c.transform.position - transform.position).normalized, transform.forward);
		// The sign of the dot product gives the side the hero entered from: a hero behind the
		// laser gets -1 and is pushed 5 units along -forward.
		side = (side>0f)?1:-1;
			Utils.GetPlayer(c.gameObject).GetComponent<MainCharacterControl>().Damage(1, transform.forward*side*5f, Time.renderedFrameCount, "laser");

	}
}
