/*
 * Marks a point on the map with a particle effect that emits only once the story save holds this
 * map's key. On player contact it shows its localized name through the notification manager.
 */
using UnityEngine;

public class MapPoint : MonoBehaviour
{
	public string nameKey = string.Empty;
	
	[HideInInspector]
	public string mapName = string.Empty;

	ParticleSystem particles;

	// Use this for initialization
	void Start ()
	{
		// Strips "Generated" from the top parent's name to build the key, so a root named
		// CaveGenerated gives CaveMap.
		mapName = Utils.GetTopParent (gameObject).name.Replace ("Generated", string.Empty);
		
		GameObject go = (GameObject)Instantiate (
		                                         Resources.Load ("Prefabs/Effects/Particles/mapPointParticles"), 
		                                         transform.position, 
		                                         transform.rotation);
		go.transform.parent = Utils.GetDynamicTransform(Utils.GetLevelOf(gameObject));
		particles = go.GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		
		float factor = 0.0f;
		if (SaveData.story.ContainsKey (mapName + "Map"))
			factor = 10.0f;
		particles.emissionRate = factor;
	}
	
	void OnTriggerEnter (Collider other)
	{
		if (Utils.GetPlayer (other.gameObject)) {
			NotificationManager.Get().SetMapPoint (MasterManager.Get ().globalLocalization.GetLine (nameKey));
		}
	}
	
	void OnGUI ()
	{
		
		
	}
}
