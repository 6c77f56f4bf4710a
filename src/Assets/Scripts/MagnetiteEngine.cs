/*
 * Spins the child named magnetiteEngineHalo about its local Y axis by speed full turns per second,
 * in the negative direction.
 */
using UnityEngine;

public class MagnetiteEngine : MonoBehaviour 
{
    private Transform halo;
    public float speed = 1.0f;

	void Start () 
    {
        this.halo = transform.Find("magnetiteEngineHalo");
	}
	
	void Update () 
    {
        this.halo.rotation = this.halo.rotation * Quaternion.Euler(0.0f, -360.0f*this.speed*Time.deltaTime,0.0f);
	}
}
