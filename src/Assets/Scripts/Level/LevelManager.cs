/* class to insert global levelmanager in every scene */

using UnityEngine;

public class LevelManager : MonoBehaviour 
{
	void Start ()
	{
	}

	public static LevelManager Get() 
	{
		GameObject go = GameObject.FindGameObjectWithTag("LevelManager");
		if(go == null)
		{
			go = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/levelManager"));
		}

		return go.GetComponent<LevelManager>();
	}

	string lastInZone = string.Empty;
	string inZone = string.Empty;
	/// <summary>
	/// Seconds to wait before zone checks begin. OnLevelWasLoaded resets it to 1, so zones are not
	/// tested during the first second of a new scene.
	/// </summary>
	float delay = 1.0f;

	
	void Update () 
	{
		if(delay > 0.0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		
		GameObject camera = Utils.GetActiveCamera();
		if(!camera)
		{
			return;
		}
		
		if(GameManager.GetGameState() != GameManager.GameState.Running)
		{
			return;
		}
		
		GameObject[] zones;
		zones = GameObject.FindGameObjectsWithTag("Zone");

		inZone = string.Empty;
		foreach(GameObject zone in zones)
		{
			float distance = (camera.transform.position - zone.transform.position).magnitude;

			// The camera is inside a zone when it is within a sphere of radius half the zone's x
			// scale; an x scale of 40 gives radius 20. If zones overlap, the last one in the array
			// wins.
			if(distance < zone.transform.localScale.x/2.0f)
			{
				inZone = Utils.GetLevelOf(zone);
			}
		}


		// This fires only when a new named zone is entered. Leaving every zone clears lastInZone,
		// so re-entering the same zone notifies again.
		if(inZone != lastInZone && inZone != string.Empty)
		{
			string localName = MasterManager.Get().globalLocalization.GetLine(inZone);
			Debug.Log("ZOOOOOOOOOOOONE " + inZone + " " + localName);

			SaveData.story[inZone+"Visited"] = "Visited";

			NotificationManager.Get().SetLocation(localName);
		}

		lastInZone = inZone;
	}

	void OnLevelWasLoaded(int level) 
	{
		delay = 1.0f;
	}
}
