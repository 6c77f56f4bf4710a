/*
 * Spawns wind curls at random points in a box sized by this object's scale, with at most maxCurls
 * alive; each gets a yaw within 20 degrees, plays one of three animations and is parented under
 * the shared dynamic transform.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindCurlGenerator : MonoBehaviour 
{
    public GameObject windCurl;
    public float radiusX = 0.0f;
    public float radiusY = 0.0f;
    public float radiusZ = 0.0f;
    public float period = 10.0f;
    public int maxCurls = 20;
    List<GameObject> curls = new List<GameObject>();

    void Start () {
        this.radiusX = transform.localScale.x;
        this.radiusY = transform.localScale.y;
        this.radiusZ = transform.localScale.z;
    }
	
	void Update () 
    {
        float p = Random.Range(0.0f, 1.0f);
        // Destroyed curls test false, so pruning them keeps the cap counting live ones only.
        curls.RemoveAll(c => !c);

        // Per-frame chance deltaTime/period gives about one spawn per period; at 60 fps and period
        // 10, p must fall below ~0.0017.
        if(p<Time.deltaTime/this.period && curls.Count<this.maxCurls) 
        {
            Vector3 refPoint = new Vector3(Random.Range(-this.radiusX, this.radiusX), Random.Range(-this.radiusY, this.radiusY),Random.Range(-this.radiusZ, this.radiusZ));
            Quaternion orientation = Quaternion.Euler(0.0f,Random.Range(-20f,20f),0.0f);
            string name = "windCurl"+Random.Range(1,4);
            GameObject wc = (GameObject) Object.Instantiate(this.windCurl,transform.position+refPoint,transform.rotation*orientation);
            wc.GetComponentInChildren <Animation> ().Play(name);
            wc.transform.parent = Utils.GetDynamicTransform();
            curls.Add(wc);
        }
	}
}
