/*
 * Scrolls a water or lava material's _Offset by offsetMove each frame from a random start, and
 * passes it the day cycle's night, dawn and dusk factors.
 */
using UnityEngine;

public class EnvironmentWater : MonoBehaviour {
	public bool sleeping;
	public bool lava;
	
	public bool dynamicScale;
	private Vector3 scale;
	
	public Vector4 offsetMove = new Vector4(0,-0.5f,0,0);
	private Vector4 offset = Vector2.zero;
	
	void Start () 
	{
		if (sleeping) 
		{
			// Sleeping surfaces drift by (-0.05, -0.085, 0, 0.1) per second, and lava ten times
			// slower.
			offsetMove = new Vector4(10,17,0,-20)*-0.005f;
			if (lava)
            {
                offsetMove *= 0.1f;
            }
		}
		
		offset = new Vector2(Random.Range(0f,1f),Random.Range(0f,1f));
		scale = transform.localScale;
	}
	
	void Update ()
	{
		renderer.material.SetFloat("_NightFactor",DayManager.Get().GetNightFactor());
		renderer.material.SetFloat("_DawnFactor",DayManager.Get().GetDawnFactor());
		renderer.material.SetFloat("_DuskFactor",DayManager.Get().GetDuskFactor());
		
		if (!sleeping) 
		{
			offset += offsetMove * Time.deltaTime;
			// Both layers share x but scale y by 1.78 and 1.37, so they drift apart.
			renderer.material.SetVector("_Offset",new Vector4(offset.x,offset.y*1.78f,offset.x,offset.y*1.37f));
			transform.localScale = new Vector3(scale.x,scale.y,scale.z);
		}	
		else
		{
			offset += offsetMove * Time.deltaTime;
			renderer.material.SetVector("_Offset",offset);
		}
	}
}
