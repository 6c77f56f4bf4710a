/*
 * Holds one serializable save state and exposes the live one through static properties, which read
 * SaveLoadManager.data on every access. Clear replaces that instance, so code still holding an
 * older dictionary keeps the old data. PreSaveUpdate copies the current scene and player position
 * into the fields before saving. PostLoadUpdate moves the player back to that position after
 * loading.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SaveData
{
	public HeroSaveData heroData = new HeroSaveData();
	public ControlSaveData controlData = new ControlSaveData();
	public MenuSaveData menuData = new MenuSaveData();
	/// <summary>
	/// Dictionaries keyed by name. Code elsewhere stores markers in them, such as "Said" in dialogs
	/// and "Done" or "On" in story.
	/// </summary>
	public Dictionary<string, string> storyData = new Dictionary<string, string>();
	public Dictionary<string, string> itemsData = new Dictionary<string, string>();
	public Dictionary<string, string> paintingsData = new Dictionary<string, string>();
	public Dictionary<string, int> inventoryData = new Dictionary<string, int>();
	public Dictionary<string, int> flowersData = new Dictionary<string, int>();
	public Dictionary<string, int> animalsData = new Dictionary<string, int>();
	public Dictionary<string, string> dialogsData = new Dictionary<string, string>();
	/// <summary>
	/// A new save starts with this level name.
	/// </summary>
	public string levelData = "thiefGuild";
	public float playedTimeData = 0f;
	/// <summary>
	/// Position is stored as three floats and rebuilt into a Vector3 by playerPosition.
	/// </summary>
	public float positionX, positionY, positionZ;

	public static HeroSaveData hero { get { return SaveLoadManager.data.heroData; } }
	public static ControlSaveData controls { get { return SaveLoadManager.data.controlData; } }
	public static MenuSaveData menu { get { return SaveLoadManager.data.menuData; } }
	public static Dictionary<string, string> story { get { return SaveLoadManager.data.storyData; } }
	public static Dictionary<string, string> items { get { return SaveLoadManager.data.itemsData; } }
	public static Dictionary<string, string> paintings { get { return SaveLoadManager.data.paintingsData; } }
	public static Dictionary<string, int> inventory { get { return SaveLoadManager.data.inventoryData; } }
	public static Dictionary<string, int> flowers { get { return SaveLoadManager.data.flowersData; } }
	public static Dictionary<string, int> animals { get { return SaveLoadManager.data.animalsData; } }
	public static Dictionary<string, string> dialogs { get { return SaveLoadManager.data.dialogsData; } }

	/// <summary>
	/// Read-only here; PreSaveUpdate writes levelData.
	/// </summary>
	public static string level { get { return SaveLoadManager.data.levelData; } }

	public static float playedTime
	{
		get { return SaveLoadManager.data.playedTimeData; }
		set { SaveLoadManager.data.playedTimeData = value; }
	}

	public static Vector3 playerPosition { get { return new Vector3(SaveLoadManager.data.positionX, SaveLoadManager.data.positionY, SaveLoadManager.data.positionZ); } }

	public static void Clear()
	{
		SaveLoadManager.data = new SaveData();
	}

	public void PreSaveUpdate()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		// Without a tagged player, the previous level and position are kept.
		if (!player)
			return;
		levelData = Application.loadedLevelName;
		positionX = player.transform.position.x;
		positionY = player.transform.position.y;
		positionZ = player.transform.position.z;
	}

	public void PostLoadUpdate()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (!player)
			return;
		Vector3 position = new Vector3(positionX, positionY, positionZ);
		// Keeps the player's current rotation and restores only the position.
		player.GetComponent<MainCharacterControl>().SetPosition(position, player.transform.rotation);
	}
}
