/*
 * Spawns lava waves, splash droplets and dark trails at this object's position, through methods
 * with no argument or a single float, the kind an animation event can call.
 */
using UnityEngine;
using System.Collections;

public class LavaGuardianAnimEffects : MonoBehaviour {


	void CreateLavaWave ()
	{
		Utils.Instantiate ("Prefabs/Items/lavaWave", transform.position, Quaternion.identity);
	}

	void CreateCutsceneLavaWave ()
	{
		GameObject ob = Utils.Instantiate ("Prefabs/Items/lavaWave", transform.position, Quaternion.identity);
		LavaWave wave = ob.GetComponent<LavaWave> ();
		// The cutscene wave deals no damage and is capped at height 1 and scale 15.
		wave.damage = false;
		wave.maxHeight = 1f;
		wave.maxScale = 15f;  
	}

	void CreateLavaSpashDroplets ()
	{
		Utils.Instantiate ("Prefabs/Effects/Particles/Lava/lavaGuardianSplashDroplets", transform.position, Quaternion.identity);
	}

	void CreateLavaSlowSplashDroplets ()
	{
		Utils.Instantiate ("Prefabs/Effects/Particles/Lava/lavaGuardianSlowSplashDroplets", transform.position, Quaternion.identity);
	}

	void CreateBlackSpirals (float duration)
	{
		// The coroutine runs for four seconds.
		StartCoroutine (CreateBlackSpiralsCoroutine (4f));
	}
	
	IEnumerator CreateBlackSpiralsCoroutine (float duration)
	{

		float timeStart = Time.time;
		Transform origin  = transform.Find ("Armature/root/damage");
		yield return null;
		while(Time.time < timeStart + duration) {
			// frameCount % 2 gives one trail on odd frames and none on even ones, so about one
			// trail every other frame.
			int nb = Time.frameCount % 2;
			for(int i = 0; i < nb; i++) {
				GameObject darkTrail = Utils.Instantiate ("Prefabs/Effects/darkTrail", origin.position, UnityEngine.Random.rotationUniform);
				darkTrail.GetComponent<DarkTrail>().scale = 2f;	
			}
			yield return null;
		}
		yield return null;
	}

	void CreateOffsetLavaSlowSplashDroplets ()
	{
		// The same slow droplets, placed 8 units in front.
		GameObject ob = Utils.Instantiate ("Prefabs/Effects/Particles/Lava/lavaGuardianSlowSplashDroplets", transform.position + transform.forward * 8f, Quaternion.identity);     
	}
}
