using UnityEngine;

public class EarthShip : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
		ParticleSystem[]particles = GetComponentsInChildren<ParticleSystem>();

        // Emission is turned on only when the ship starts below height 1.
        if (transform.position.y < 1.0f )
		{
			foreach(ParticleSystem p in particles)
				p.enableEmission = true;

        }

	
	}

	// Update is called once per frame
	void Update () {
		
	}
}
