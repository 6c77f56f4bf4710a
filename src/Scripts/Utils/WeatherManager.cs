using UnityEngine;

public class WeatherManager : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{	

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public static WeatherManager Get ()
	{
		GameObject go = GameObject.FindGameObjectWithTag ("WeatherManager");
		if (go == null) {
			go = (GameObject)Instantiate (Resources.Load ("Prefabs/Utils/Managers/weatherManager"));
		}
		return go.GetComponent<WeatherManager> ();
	}
	
}
