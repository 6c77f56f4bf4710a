/*
 * On start, gives the tuft a random uniform scale from 0.5 to 1.5 and a random heading.
 */
using UnityEngine;

public class GrassTuftControl : MonoBehaviour 
{
	void Start () 
    {
        float factor = Random.Range(0.5f,1.5f);
        transform.localScale = new Vector3(factor,factor,factor);
        transform.rotation = Quaternion.Euler(0.0f, Random.Range(0,360),0.0f);
	}
}
