/*
 * Blends a local sky preset in as the hero collider nears this zone's center. On entry the preset
 * goes to DayManager and the blend resets to 0. While the hero is inside, the blend is worked out
 * from distance, and on exit it returns to 0.
 */
using UnityEngine;


public class SkyZone : MonoBehaviour
{
  public GameObject skyPresetGameObject;
  GameObject player;

  // Use this for initialization
  void Start()
  {
    player = GameObject.FindGameObjectWithTag("Player");
  }


  void UpdateDayManagerParams()
  {
    DayManager.Get().localSkyBlend = 1;
  }

  void OnTriggerEnter(Collider c)
  {
    if (c.name == "heroCollider")
    {
      // Start runs again if the player reference was lost, because OnTriggerStay reads it.
      if (!player) Start();
      DayManager.Get().SetLocalSkyPresetParams(skyPresetGameObject.GetComponent<SkyPreset>());
      float distanceToCenter = (player.transform.position - transform.position).magnitude;
      float blend = 1 - Mathf.Clamp((distanceToCenter - transform.localScale.x * 0.75f) / (0.25f * transform.localScale.x), 0, 1);
      DayManager.Get().localSkyBlend = 0;
    }
  }

  void OnTriggerStay(Collider c)
  {
    if (c.name == "heroCollider")
    {
      float distanceToCenter = (player.transform.position - transform.position).magnitude;
      // The blend is 1 within half the x scale of the center and falls linearly to 0 at one full x
      // scale: with scale 100, a distance of 75 gives 0.5.
      float blend = 1 - Mathf.Clamp((distanceToCenter - transform.localScale.x * 0.5f) / (0.5f * transform.localScale.x), 0, 1);
      DayManager.Get().localSkyBlend = blend;
    }
  }

  void OnTriggerExit(Collider c)
  {
    if (c.name == "heroCollider")
    {
      DayManager.Get().localSkyBlend = 0;
    }
  }
}
