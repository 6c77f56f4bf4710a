/*
 * Holds the hero's serializable save state (vitals, money, a per-item parameter table and a fixed
 * set of missions) along with the item assigned to each of three control slots. The item and
 * mission arrays are indexed by casting ItemName and MissionName values to int, so those enum
 * values must stay within the array sizes of 11 and 5. Mission methods find entries by comparing
 * name strings. Completing a mission pays its reward into money and posts notifications. Enabling
 * an item records it in SaveData.inventory, can spawn a hidden pickup at the player, and tells the
 * player controller to hide the held item.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct Mission
{
	public string name;
	public int money;
	public bool enabled;
	public bool done;
	public bool read;

	/// <summary>
	/// Sets the name and reward and clears all three flags, so a mission starts hidden, unread and
	/// not done.
	/// </summary>
	public void Init(string _name, int _money)
	{
		name = _name;
		money = _money;
		enabled = false;
		done = false;
		read = false;
	}

	public override string ToString()
	{
		// Flags are printed in the order enabled, read, done, which differs from the field order.
		return name + " " + enabled + " " + read + " " + done;
	}
}

[System.Serializable]
public class HeroSaveData
{
	public float					life;
	public float					lifeMax;
	public float					climbForce;
	public float					climbForceMax;
	public int						money;
	public bool						swimEnabled;
	/// <summary>
	/// Entries are indexed by (int)ItemName and filled in by the constructor, and anything it does
	/// not set keeps its default value.
	/// </summary>
	public Item[]					items = new Item[11];
	/// <summary>
	/// Entries are indexed by (int)MissionName, and initMissions fills each one.
	/// </summary>
	public Mission[]				missions = new Mission[5];

	public HeroSaveData()
	{
		lifeMax = 5;
		// Life and climb force both start full, at 5 and 7.
		life = lifeMax;
		climbForceMax = 7;
		climbForce = climbForceMax;
		money = 0;
		swimEnabled = false;

		items[(int)ItemName.Bo].range = 4.0f;
		items[(int)ItemName.Bo].power = 2.0f;
		items[(int)ItemName.Bo].enabled = false;
		items[(int)ItemName.Bo].charge = 1.0f;
		items[(int)ItemName.Bo].range = 4.0f;
		items[(int)ItemName.Bo].ammo = -1;
		items[(int)ItemName.Arrow].range = 30.0f;
		items[(int)ItemName.Arrow].power = 5.0f;
		items[(int)ItemName.Arrow].enabled = false;
		items[(int)ItemName.Arrow].charge = 0.5f;
		items[(int)ItemName.Arrow].prefab = "Prefabs/Items/arrowRoot";
		items[(int)ItemName.Arrow].v0 = 30.0f;
		items[(int)ItemName.Stones].range = 10.0f;
		items[(int)ItemName.Stones].enabled = false;
		items[(int)ItemName.Stones].charge = 0.5f;
		items[(int)ItemName.Stones].ammo = -1;
		items[(int)ItemName.Stones].prefab = "Prefabs/Items/slingStoneRoot";
		items[(int)ItemName.Stones].v0 = 20.0f;
		items[(int)ItemName.Grapple].range = 250.0f;
		items[(int)ItemName.Grapple].enabled = false;
		items[(int)ItemName.Grapple].charge = 0.5f;
		items[(int)ItemName.Grapple].ammo = -1;
		items[(int)ItemName.Bomb].range = 0.1f;
		items[(int)ItemName.Bomb].power = 20.0f;
		items[(int)ItemName.Bomb].enabled = false;
		items[(int)ItemName.Bomb].charge = 0.5f;
		items[(int)ItemName.Bomb].prefab = "Prefabs/Items/bomb";
		items[(int)ItemName.Bomb].v0 = 15.0f;
		items[(int)ItemName.RegenFruit].range = 20.0f;
		items[(int)ItemName.RegenFruit].power = 0.0f;
		items[(int)ItemName.RegenFruit].enabled = false;
		items[(int)ItemName.RegenFruit].charge = 0.5f;
		items[(int)ItemName.RegenFruit].prefab = "Prefabs/Items/regenFruitProjectile";
		items[(int)ItemName.RegenFruit].v0 = 20.0f;
		items[(int)ItemName.Flute].range = 15.0f;
		items[(int)ItemName.Flute].power = 0.0f;
		items[(int)ItemName.Flute].enabled = false;
		items[(int)ItemName.Flute].charge = 0.5f;
		items[(int)ItemName.Flute].prefab = string.Empty;
		items[(int)ItemName.Flute].ammo = -1;
		items[(int)ItemName.Flute].v0 = 20.0f;
		items[(int)ItemName.MagneticArrow].range = 40.0f;
		items[(int)ItemName.MagneticArrow].power = 5.0f;
		items[(int)ItemName.MagneticArrow].enabled = false;
		items[(int)ItemName.MagneticArrow].charge = 0.5f;
		items[(int)ItemName.MagneticArrow].prefab = "Prefabs/Items/magneticArrow";
		items[(int)ItemName.MagneticArrow].v0 = 20.0f;
		items[(int)ItemName.Apple].range = 0.0f;
		items[(int)ItemName.Apple].power = 0.0f;
		items[(int)ItemName.Apple].enabled = false;
		items[(int)ItemName.Apple].charge = 0.5f;
		items[(int)ItemName.Apple].prefab = string.Empty;
		items[(int)ItemName.Apple].v0 = 0.0f;

		initMissions();
	}

	/// <summary>
	/// The names given here are the keys that every mission method matches against, so a caller's
	/// string has to match one of them exactly.
	/// </summary>
	private void initMissions()
	{
		missions[(int)MissionName.theEgg].Init("theEgg", 50);
		missions[(int)MissionName.thePirateWarehouse].Init("thePirateWarehouse", 80);
		missions[(int)MissionName.catsEyes].Init("catsEyes", 290);
		missions[(int)MissionName.theCaptainsHat].Init("theCaptainsHat", 290);
		missions[(int)MissionName.thePlan].Init("thePlan", 290);
	}

	/// <summary>
	/// A mission that is already enabled is skipped, so calling this again does not re-select it in
	/// the HUD.
	/// </summary>
	public void EnableMission(string missionName)
	{
		for (int i = 0; i < missions.Length; ++i)
		{
			if (missions[i].name == missionName && !missions[i].enabled)
			{
				missions[i].enabled = true;
				HUDManager.Get().SetCurrentMission(i);
			}
		}
	}

	/// <summary>
	/// Returns the flag of the first entry whose name matches, and false for an unknown name.
	/// </summary>
	public bool IsMissionEnabled(string missionName)
	{
		for (int i = 0; i < missions.Length; ++i)
		{
			if (missions[i].name == missionName)
				return missions[i].enabled;
		}
		return false;
	}

	public bool IsMissionComplete(string missionName)
	{
		for (int i = 0; i < missions.Length; ++i)
		{
			if (missions[i].name == missionName)
				return missions[i].done;
		}
		return false;
	}

	/// <summary>
	/// The done guard makes the reward pay out only once. Setting read as well means
	/// HasUnreadMission stops counting this mission.
	/// </summary>
	public void MissionComplete(string missionName)
	{
		for (int i = 0; i < missions.Length; ++i)
		{
			if (missions[i].name == missionName && !missions[i].done)
			{
				missions[i].done = true;
				missions[i].read = true;
				NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("missionComplete"));
				if (missions[i].money > 0)
				{
					money += missions[i].money;
					// The "+#" format puts a sign before the reward, so 80 becomes "+80" after the
					// localized money label.
					NotificationManager.Get().AddNotif(MasterManager.Get().globalLocalization.GetLine("money") + " " + missions[i].money.ToString("+#"));
				}
			}	
		}
	}

	/// <summary>
	/// True as soon as any enabled mission has not been read. Missions that are still disabled
	/// never count.
	/// </summary>
	public bool HasUnreadMission()
	{
		for (int i = 0; i < missions.Length; ++i)
		{
			if (missions[i].enabled && !missions[i].read)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Maps a script-facing string to an item. "slingshot" selects Stones, and a string that
	/// matches nothing leaves the value at None.
	/// </summary>
	public void EnableItem(string itemString)
	{
		ItemName item = ItemName.None;
		if (itemString == "bo")
			item = ItemName.Bo;
		if (itemString == "slingshot")
			item = ItemName.Stones;
		if (itemString == "arrow")
			item = ItemName.Arrow;
		if (itemString == "grapple")
			item = ItemName.Grapple;
		if (itemString == "regenFruit")
			item = ItemName.RegenFruit;
		if (itemString == "flute")
			item = ItemName.Flute;
		if (itemString == "magneticArrow")
			item = ItemName.MagneticArrow;
		if (itemString == "bomb")
			item = ItemName.Bomb;
		if (itemString == "conchShell")
			item = ItemName.ConchShell;

		// A pickup is spawned only the first time an item is enabled and only when an object
		// tagged "Player" exists. The prefab path uses the raw string, so "bo" loads
		// "Prefabs/Items/boItem".
		if (!items[(int)item].enabled)
		{
			GameObject hero = GameObject.FindGameObjectWithTag("Player");
			if (hero)
			{
				GameObject go = Utils.Instantiate("Prefabs/Items/" + itemString + "Item", hero.transform.position, Quaternion.identity);
				if (go)
				{					
					// The spawned pickup has its mesh hidden and is told not to register its
					// destruction.
					go.GetComponent<PickableItem>().registerDestruction = false;
					go.GetComponentInChildren<MeshRenderer>().enabled = false;
				}
			}
		}
		// Runs whether or not a pickup was spawned, so the flag and inventory are always updated.
		EnableItem(item);
	}

	/// <summary>
	/// Some inventory keys differ from the enum names: Arrow is stored as "bow", Stones as
	/// "slingshot" and MagneticArrow as "magneticBow". Each key is added only if absent, so repeat
	/// calls add nothing.
	/// </summary>
	public void EnableItem(ItemName i)
	{
		items[(int)i].enabled = true;
		Debug.Log("Enable Item " + i);
		if (i == ItemName.Bo && !SaveData.inventory.ContainsKey("bo"))
			SaveData.inventory.Add("bo", 1);
		if (i == ItemName.Arrow && !SaveData.inventory.ContainsKey("bow"))
			SaveData.inventory.Add("bow", 1);
		if (i == ItemName.Stones && !SaveData.inventory.ContainsKey("slingshot"))
			SaveData.inventory.Add("slingshot", 1);
		if (i == ItemName.Grapple && !SaveData.inventory.ContainsKey("grapple"))
			SaveData.inventory.Add("grapple", 1);
		if (i == ItemName.RegenFruit && !SaveData.inventory.ContainsKey("regenFruit"))
		{
			SaveData.inventory.Add("regenFruit", 1);
			// Adds 4 ammo only when "regenFruit" is first added to the inventory. The change goes
			// through SaveData.hero rather than this instance's own fields.
			SaveData.hero.items[(int)ItemName.RegenFruit].ammo += 4;
		}
		if (i == ItemName.Bomb && !SaveData.inventory.ContainsKey("bomb"))
			SaveData.inventory.Add("bomb", 1);
		if (i == ItemName.Flute && !SaveData.inventory.ContainsKey("flute"))
			SaveData.inventory.Add("flute", 1);
		if (i == ItemName.MagneticArrow && !SaveData.inventory.ContainsKey("magneticBow"))
			SaveData.inventory.Add("magneticBow", 1);
		if(i == ItemName.Apple && !SaveData.inventory.ContainsKey("apple"))
			SaveData.inventory.Add("apple", 1);
		if (i == ItemName.ConchShell && !SaveData.inventory.ContainsKey("conchShell"))
			SaveData.inventory.Add("conchShell", 1);

		GameObject hero = GameObject.FindGameObjectWithTag("Player");
		// Hiding the held item assumes the Player-tagged object has a MainCharacterControl.
		if(hero)
			hero.GetComponent<MainCharacterControl>().HideHeldItem(i);
	}

	public override string ToString()
	{
		return string.Empty + life + "/" + lifeMax + " " + climbForce + "/" + climbForceMax + " " + money;
	}
}

[System.Serializable]
public class ControlSaveData
{
	public ItemName				primary;
	public ItemName				secondary;
	public ItemName				tertiary;

	public ControlSaveData()
	{
		primary = ItemName.None;
		secondary = ItemName.None;
		tertiary = ItemName.None;
	}
}
