/*
 * Cutscene hooks for the hero. The run pair sets the running flag on the child Animator and sends
 * a smoke rate to MainCharacterControl, with 0 on end. The sleep pair sets the sleeping flag and
 * attaches or removes a particle effect on the head bone.
 */
using UnityEngine;

public class HeroCutsceneControl : MonoBehaviour {
    private GameObject z;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
    
    public void StartRun (float rate) {
        Debug.Log("start run");
        gameObject.GetComponent<MainCharacterControl>().SetRunSmokeRate(rate);
        gameObject.GetComponentInChildren<Animator>().SetBool("IsRunning",true);
    }

    public void EndRun () {
        Debug.Log("end run");
        gameObject.GetComponent<MainCharacterControl>().SetRunSmokeRate(0);
        gameObject.GetComponentInChildren<Animator>().SetBool("IsRunning",false);
    }

    public void StartSleep () {
        Debug.Log("start zzzz");
        gameObject.GetComponentInChildren<Animator>().SetBool("IsSleeping",true);
        // Unity's object test is false once the effect is destroyed, so a later StartSleep builds
        // a fresh one, and repeated calls never stack effects.
        if (!z) {
            z = (GameObject) GameObject.Instantiate(Resources.Load("Prefabs/Effects/Particles/z"));
            // Parented under the head bone so the effect follows the head, offset 0.1 to the side
            // and 0.3 back.
            z.transform.parent = transform.Find("hero/heroArmature/root/spine1/spine2/spine3/neck/head");
            z.transform.localPosition = new Vector3(-0.1f, 0, -0.3f);
            z.transform.localRotation = Quaternion.identity;
        }
    }

    public void EndSleep () {
        Debug.Log("end zzzz");
        gameObject.GetComponentInChildren<Animator>().SetBool("IsSleeping",false);

        if (z) {
            Debug.Log ("Destroy " + z);
            GameObject.Destroy(z);
        }
    }
}
