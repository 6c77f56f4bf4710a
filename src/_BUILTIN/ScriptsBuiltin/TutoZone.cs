/*
 * Shows the help notification for tutoKey while the hero collider is inside and clears it on exit.
 * Both need the player object and a collider named heroCollider. If inventoryKey is set, the saved
 * inventory must also hold that item.
 */
using UnityEngine;

public class TutoZone : MonoBehaviour {
	public string tutoKey = "";
    public string inventoryKey = string.Empty;

	
	void OnTriggerEnter (Collider other)
	{
        if (Utils.GetPlayer(other.gameObject) && other.name == "heroCollider")
        {
            if (this.inventoryKey == string.Empty || SaveData.inventory.ContainsKey(this.inventoryKey))
            {
                Debug.Log(Time.time + " tutoZone Enter " + Utils.GetFullName(other.gameObject));
                NotificationManager.Get().SetHelp(tutoKey);
            }
        }
	}
	
	void OnTriggerExit (Collider other)
	{
        if (Utils.GetPlayer(other.gameObject) && other.name == "heroCollider")
        {
            // The inventory check is made again at exit time, so help is cleared only if the item
            // is owned when the hero leaves.
            if (this.inventoryKey == string.Empty || SaveData.inventory.ContainsKey(this.inventoryKey) )
            {
                Debug.Log(Time.time + " tutoZone Exit " + Utils.GetFullName(other.gameObject));
                NotificationManager.Get().ClearHelp();
            }
        }
	}
}
