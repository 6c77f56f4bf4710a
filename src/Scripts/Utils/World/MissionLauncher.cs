using UnityEngine;

public class MissionLauncher : MonoBehaviour
{
	public string missionKey = string.Empty;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnTriggerEnter (Collider other)
	{
		
		// Only the player's collider counts; the launcher removes itself so the mission is enabled
		// once.
		if (Utils.GetPlayer (other.gameObject)) {
			
			SaveData.hero.EnableMission (missionKey);
			Destroy (gameObject);
		}
	}
}
