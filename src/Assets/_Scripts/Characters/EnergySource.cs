/*
 * Manages a switchable energy source whose on/off state is saved in SaveData.story under the
 * object's full name. A source with an inventoryKey uses one inventory item when it is turned on
 * and gives one back when it is turned off; a source without a key simply toggles. After every
 * toggle, each GameObject in switches has its Switch component re-check the energy. OnEnable finds
 * the capsule child and restores the saved state, so the capsule must exist before any visibility
 * update.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnergySource : MonoBehaviour
{

    public bool isOn;
    public string inventoryKey;
    private Transform capsule;
    public List<GameObject> switches = new List<GameObject>();

    public bool IsSwitchable()
    {
        // It can be switched when it needs no item, when it is already on (turning it off only
        // gives an item back), or when the inventory holds at least one of the item.
        return string.IsNullOrEmpty(inventoryKey) || isOn || SaveData.inventory.ContainsKey(inventoryKey);
    }

    public bool IsTakable()
    {
        // Only keyed sources that are on can be taken, which turns them off and refunds the item.
        return !string.IsNullOrEmpty(inventoryKey) && isOn;
    }

    public virtual void Switch()
    {
        if (string.IsNullOrEmpty(inventoryKey))
        {
            // Switches are told after isOn changes so that UpdateCheckEnergy reads the new state.
            isOn = !isOn;
            UpdateCapsuleVisibility();
            foreach (GameObject switchObj in switches)
            {
                switchObj.GetComponent<Switch>().UpdateCheckEnergy();
            }
        }
        else
        {
            if (SaveData.inventory.ContainsKey(inventoryKey) && !isOn)
            {
                isOn = !isOn;
                UpdateCapsuleVisibility();
                foreach (GameObject switchObj in switches)
                {
                    switchObj.GetComponent<Switch>().UpdateCheckEnergy();
                }
                // Removing the entry at zero keeps ContainsKey meaning "holds at least one"; e.g.
                // count 1 goes to 0 and the key is dropped, so IsSwitchable then fails for an off
                // source.
                SaveData.inventory[inventoryKey] -= 1;
                if (SaveData.inventory[inventoryKey] == 0)
                {
                    SaveData.inventory.Remove(inventoryKey);
                }
            }
            else if (isOn)
            {
                isOn = !isOn;
                UpdateCapsuleVisibility();
                foreach (GameObject switchObj in switches)
                {
                    switchObj.GetComponent<Switch>().UpdateCheckEnergy();
                }
                // Gives the item back, creating the entry at 1 if it is missing.
                if (!SaveData.inventory.ContainsKey(inventoryKey))
                {
                    SaveData.inventory[inventoryKey] = 1;
                }
                else
                {
                    SaveData.inventory[inventoryKey] += 1;
                }
            }
        }
    }

    void UpdateCapsuleVisibility()
    {
        if (isOn)
        {
            capsule.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
            capsule.GetComponentInChildren<ParticleSystem>().emissionRate = 10;
            // The story entry is what OnEnable reads back, so it exists only while the source is
            // on.
            SaveData.story[Utils.GetFullName(gameObject)] = "On";
        }
        else
        {
            capsule.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            capsule.GetComponentInChildren<ParticleSystem>().emissionRate = 0;
            if (SaveData.story.ContainsKey(Utils.GetFullName(gameObject)))
            {
                SaveData.story.Remove(Utils.GetFullName(gameObject));
            }
        }
    }

    void OnEnable()
    {
        capsule = transform.Find("capsule");
        // With no saved entry, isOn keeps its inspector value rather than being forced to false.
        if (SaveData.story.ContainsKey(Utils.GetFullName(gameObject)))
        {
            isOn = true;
        }
        UpdateCapsuleVisibility();
    }

}
