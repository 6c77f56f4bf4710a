/*
 * Faces the target every frame while drifting along world X by a random 0.02 to 0.06 units per
 * frame.
 */
using UnityEngine;

public class TrackTransform : MonoBehaviour 
{
    public Transform target;
    private float speed;

	void Start () 
    {
        this.speed = Random.Range(0.02f,0.06f);

	}
	
	void Update () 
    {
        transform.LookAt(target);
        transform.position = transform.position + Vector3.right*this.speed;
	}
}
