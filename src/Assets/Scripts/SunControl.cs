/*
 * Rotates the object about its local X axis one full turn every period seconds.
 */
using UnityEngine;

public class SunControl : MonoBehaviour {

    public float period = 10.0f;//time for a rotation

    void Start () 
    {
	
	}
	
	void Update () 
    {
        transform.Rotate(Vector3.right * Time.deltaTime * 360.0f / period );
	}
}
