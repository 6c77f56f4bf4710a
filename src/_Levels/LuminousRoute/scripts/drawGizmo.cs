using UnityEngine;

public class drawGizmo : MonoBehaviour {
	public float radius = 0.25f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, radius * transform.localScale.x);
	}
}
