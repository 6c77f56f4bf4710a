/*
 * Loads levels and drives the story tied to them, keeping progress in SaveData.story. Progress is
 * marked by whether a key is present, not by its value. A load coroutine fades out and loads the
 * scene, then switches on its generated geometry and colliders. It then adds a sub-level picked
 * from story keys and missions, creates the camera, hero and sea if they are missing, and plays
 * the level's one-time cutscene or dialog before fading in. Start fills an empty story with keys
 * that mark the tutorial steps and the first two missions as done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class StoryManager : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		if (SaveData.story.Count > 0)
			return; // a game is under way: keep its story
		// GetSubLevelName only checks whether these keys are present, so after seeding, thiefGuild
		// skips every tutorial sub-level and resolves to thiefGuildDefault.
		SaveData.story.Add ("tutorial0", string.Empty); // See
		SaveData.story.Add ("tutorial1", string.Empty); // Run
		SaveData.story.Add ("tutorial2", string.Empty); // Run and see
		SaveData.story.Add ("tutorial3", string.Empty); // Jump
		SaveData.story.Add ("tutorial4", string.Empty); // Climb
		SaveData.story.Add ("tutorial5", string.Empty);
		SaveData.story.Add ("linkFound", string.Empty);

		SaveData.inventory.Add ("link", 1);
		// Missions are enabled and completed in order, theEgg before thePirateWarehouse. With both
		// complete, zephyrIsland resolves to zephyrIsland2 and eagleIsland to no sub-level.
		SaveData.hero.EnableMission ("theEgg");
		SaveData.hero.EnableItem (ItemName.Flute);
		SaveData.controls.secondary = ItemName.Flute;
		SaveData.inventory.Add ("egg", 1);
		SaveData.story.Add ("griffonEggFound", string.Empty);
		SaveData.hero.MissionComplete ("theEgg");
		SaveData.hero.EnableMission ("thePirateWarehouse");
		SaveData.story.Add ("redMagnetiteFound", string.Empty);
		// Unlike the Add calls around it, this uses the indexer and stores a non-empty value.
		SaveData.story ["captainKeyFound"] = "Found";
		SaveData.hero.MissionComplete ("thePirateWarehouse");
		SaveData.story.Add ("animals", string.Empty);
		SaveData.story.Add ("flowers", string.Empty);
		SaveData.story.Add ("paintings", string.Empty);
		Debug.Log ("story starts");
	}

	/// <summary>
	/// Searches only tagged objects whose parent name contains the loaded level's name. The first
	/// whose name contains from is returned at once. Otherwise the last one with no underscore in
	/// its name is returned, falling back to the first tagged object anywhere, or null. Example:
	/// with "a" and "b_home" under the level and from "home", b_home is returned; with from null,
	/// "a" is.
	/// </summary>
	Transform GetLastLoadedSpawn (string tag, string from)
	{
		Debug.Log ("Searching spawn " + from);
		GameObject[] gos = GameObject.FindGameObjectsWithTag (tag);
		GameObject last = null;

		if (gos.Length >= 1)
			last = gos [0];
		foreach (GameObject go in gos) {
			if (go.transform.parent && go.transform.parent.name.Contains (Application.loadedLevelName)) {
				if (from != null && from != string.Empty && go.name.Contains (from)) {
					return go.transform;
				} else if (go.name.Split ('_').Length == 1) {
					last = go;
				}
			}
		}
		if (last != null)
			return last.transform;
		return null;
	}

	/// <summary>
	/// Each step creates an object only when the scene lacks it, so repeated calls add no
	/// duplicates. The camera must exist first, because spawning the hero calls InitPosition on
	/// Camera.main.
	/// </summary>
	public void InstantiateMandatoryObjects (string from, string levelName)
	{
		Debug.Log ("Instantiate mandatory!");

		// immedieate access
		if (!GameObject.FindGameObjectWithTag ("MainCamera"))
			Instantiate (Resources.Load ("Prefabs/Utils/mainCamera"));

		if (!GameObject.FindGameObjectWithTag ("Player")) {
			Debug.Log ("Instantiate Player");

			Transform spawnPoint = GetLastLoadedSpawn ("PlayerSpawn", from);
			if (spawnPoint) {
				// get the real spawn position
				Vector3 correctPos;
				RaycastHit hit;
				// Casts a sphere of radius 0.3 from one unit above the spawn, along this object's
				// down axis, for up to one unit, to find where the hero stands.
				bool success = Utils.RaySphereCast (spawnPoint.position + Vector3.up, 0.3f,
						            -transform.up, out hit, out correctPos, 1f, Utils.utilsSafePlaceMask);

                // On a miss the fallback sits 0.3 above the spawn, and the 0.3 taken off below
                // cancels it. Example: a spawn at y 5 gives a hero at y 5.
                if (!success)
                    correctPos = spawnPoint.position + Vector3.up * 0.3f;
                Debug.Log ("At " + spawnPoint.position + " = " + (correctPos - Vector3.up * 0.3f) + " " + Utils.GetFullName (spawnPoint.gameObject));

				Instantiate (Resources.Load ("Prefabs/Characters/Hero/heroRoot"),
				             correctPos - Vector3.up * 0.3f,
				             spawnPoint.rotation);
				Camera.main.GetComponent<MouseCameraControl> ().InitPosition ();
			} else {
				Debug.Log ("No spawn point found! Can't instantiate the player");
			}
		} else {
			Debug.Log ("Player is " + Utils.GetFullName (GameObject.FindGameObjectWithTag ("Player")));

		}
		// Runs whether or not a hero was created, including when no spawn point was found.
		MasterManager.Get ().UpdatePlayerLinks ();
		// The sea is skipped when a Sea-tagged object exists or the level has a child named
		// noWaterPlan.
		if (!GameObject.FindGameObjectWithTag ("Sea") && !GameObject.Find (levelName + "/noWaterPlan")) {
			Debug.Log ("Instantiate Sea");
			Instantiate (Resources.Load ("Prefabs/Effects/waterPlan"));
		}
	}

	/// <summary>
	/// Returns the component on the object tagged StoryManager, or creates it from its prefab on
	/// first use.
	/// </summary>
	public static StoryManager Get ()
	{
		GameObject go = GameObject.FindGameObjectWithTag ("StoryManager");
		if (go == null) {
			go = (GameObject)Instantiate (Resources.Load ("Prefabs/Utils/Managers/storyManager"));
		}
		return go.GetComponent<StoryManager> ();
	}

	/// <summary>
	/// Plays a dialog only once per save; the key with "Said" appended records that it was played.
	/// </summary>
	void LaunchDialog (string key)
	{
		if (!SaveData.story.ContainsKey (key + "Said")) {
			MasterManager.GetDialogPlayer ().Play (key);
			SaveData.story.Add (key + "Said", "Said");
		}
	}

	/// <summary>
	/// Plays every time, but still records the Said key so LaunchDialog elsewhere will not replay
	/// it.
	/// </summary>
	void LaunchDialogNoCheck (string key)
	{
		MasterManager.GetDialogPlayer ().Play (key);
		if (!SaveData.story.ContainsKey (key + "Said")) {
			SaveData.story.Add (key + "Said", "Said");
		}
	}

	public void LaunchCutscene (string key)
	{
		// The Seen key written here is what GetSubLevelName tests for aqualums, so after the
		// contest cutscene the aqualums0 sub-level stops loading.
		if (!SaveData.story.ContainsKey (key + "Seen")) {
			Debug.Log ("Lauching " + key);
			CutSceneManager.Get ().Play (key);
			SaveData.story.Add (key + "Seen", "Seen");
		}
	}

	/// <summary>
	/// Receives the sub-level name when one was loaded, otherwise the base level name. Unlisted
	/// names trigger nothing.
	/// </summary>
	void InitSequences (string level)
	{
		if (level == "thiefGuildTutorial000") {
			LaunchCutscene ("scene000");
		} else if (level == "thiefGuildTutorial001") {
			LaunchDialog ("tuto010");
		} else if (level == "thiefGuildTutorial002") {
			LaunchDialog ("tuto020");
		} else if (level == "thiefGuildTutorial003") {
			LaunchDialogNoCheck ("tuto030");
		} else if (level == "thiefGuildTutorial004") {
			LaunchDialog ("tuto040");
		} else if (level == "thiefGuildTutorial005") {
			LaunchDialog ("tuto050");
		} else if (level == "thiefGuildTutorialBo") {
			LaunchDialogNoCheck ("tutoBo");
		} else if (level == "thiefGuildTutorialSlingshot") {
			LaunchDialogNoCheck ("tutoSlingshot");
		} else if (level == "zephyrIsland0") {
			LaunchCutscene ("scene005_heroSleeps");
		} else if (level == "eagleIsland0") {
			LaunchCutscene ("scene010_eagleIslandPresentation");
		} else if (level == "aqualums0") {
			LaunchCutscene ("scene020_globalAqualumsContest");
		} else if (level == "mines") {
			LaunchCutscene ("scene050_lavaGuardianPresentation");
		}
	}

	/// <summary>
	/// Returns the first unmet step for the level. It returns null for levels not listed here, and
	/// for eagleIsland or aqualums once their conditions are met, so no sub-level is added.
	/// </summary>
	public string GetSubLevelName (string level)
	{
		if (level == "thiefGuild") {
			if (!SaveData.story.ContainsKey ("tutorial0"))
				return "thiefGuildTutorial000";
			else if (!SaveData.story.ContainsKey ("tutorial1"))
				return "thiefGuildTutorial001";
			else if (!SaveData.story.ContainsKey ("tutorial2"))
				return "thiefGuildTutorial002";
			else if (!SaveData.story.ContainsKey ("tutorial3"))
				return "thiefGuildTutorial003";
			else if (!SaveData.story.ContainsKey ("tutorial4"))
				return "thiefGuildTutorial004";
			else if (!SaveData.story.ContainsKey ("tutorial5"))
				return "thiefGuildTutorial005";
			else if (SaveData.story.ContainsKey ("tutorialBoToDo")
			         && !SaveData.story.ContainsKey ("tutorialBoDone"))
				return "thiefGuildDefaultNoMaster";
			else
				return "thiefGuildDefault";
		} else if (level == "zephyrIsland") {
			if (!SaveData.hero.IsMissionComplete ("theEgg"))
				return "zephyrIsland0";
			else if (!SaveData.hero.IsMissionComplete ("thePirateWarehouse"))
				return "zephyrIsland1";
			else
				return "zephyrIsland2";

		} else if (level == "eagleIsland") {
			if (!SaveData.hero.IsMissionComplete ("theEgg"))
				return "eagleIsland0";
		} else if (level == "aqualums") {
			if (!SaveData.story.ContainsKey ("scene020_globalAqualumsContestSeen"))
				return "aqualums0";
		}
		return null;
	}

	/// <summary>
	/// Used only when the caller gives no from. A null result lets GetLastLoadedSpawn fall back to
	/// its unnamed spawn.
	/// </summary>
	public string GetSpawnName (string level)
	{
		if (level == "thiefGuild") {
			if (!SaveData.story.ContainsKey ("tutorial5"))
				return "guildYard";
			else
				return "earthShipPost";
		} else if (level == "zephyrIsland") {
			if (!SaveData.hero.IsMissionComplete ("theEgg"))
				return "home";
		}

		return null;
	}


	public delegate void CallbackFinish ();

	public void LoadLevel (string levelName, CallbackFinish callback)
	{
		StartCoroutine (LoadLevelCoroutine (levelName, callback, null));
	}

	public void LoadLevel (string levelName)
	{
		Debug.Log ("LoadLEvel " + levelName);
		StartCoroutine (LoadLevelCoroutine (levelName, null, null));
	}

	public void LoadLevel (string levelName, string from)
	{
		StartCoroutine (LoadLevelCoroutine (levelName, null, from));
	}

	/// <summary>
	/// Game states move from loading, to play in game during scene setup, to game once faded in.
	/// </summary>
	IEnumerator LoadLevelCoroutine (string levelName, CallbackFinish callback, string from)
	{
		Debug.Log ("Start loadlevelCoroutine " + levelName);
		
		
		GameManager.SetLoadingGameState ();

		FadeScreenManager fadeScript = FadeScreenManager.Get ();
		
		// The fade out and wait happen only when the fade factor is above zero.
		if (fadeScript.GetFactor () > 0.0f) {
			fadeScript.FadeOut ();
			Debug.Log ("Wait for " + fadeScript.fadeLength);
			yield return new WaitForSeconds (fadeScript.fadeLength);
		}

		GameManager.SetPlayInGameState ();		
		
		Application.LoadLevel (levelName);
		// Waits a frame so the newly loaded scene's objects can be found by the searches below.
		yield return null;
		
		PathFindingManager.Get ().LoadLevelGraph (levelName);
		
		Debug.Log ("Search for " + levelName + "Generated");
		// The level scene is generated from probuilder, just set it active
		GameObject levelGenerated = GameObject.Find (levelName + "Generated");
		
		if (levelGenerated != null) {
			int nbChildren = levelGenerated.transform.childCount;
			for (int i = 0; i < nbChildren; ++i) {
				levelGenerated.transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		Debug.Log ("Search for " + levelName + "Colliders");
		// Search level colliders
		GameObject levelColliders = GameObject.Find (levelName + "Colliders");
		
		// Switches on the grandchildren of the colliders root, not its direct children.
		if (levelColliders != null) {
			foreach (Transform t in levelColliders.transform) {
				int nbChildren = t.childCount;
				for (int i = 0; i < nbChildren; ++i) {
					t.GetChild (i).gameObject.SetActive (true);
				}
			}
		}

		string sublevel = GetSubLevelName (levelName);
		if (sublevel != null) {
			Debug.Log ("Loading sub level " + sublevel);
			Application.LoadLevelAdditive (sublevel);
		}
		// Waits a frame so the sub-level's spawns exist before the hero is placed.
		yield return null;
		
		
		// An explicit from always overrides the spawn chosen by the story.
		string autoFrom = from;
		// init spawn if not done
		if (autoFrom == null)
			autoFrom = GetSpawnName (levelName);
		InstantiateMandatoryObjects (autoFrom, levelName);
		yield return null;
		
		// The callback runs after the hero and camera exist, but before background zones and the
		// link menu load.
		if (callback != null)
			callback ();
		
		
		// The noBackgroundLoad marker also decides whether DayManager treats the level as outside.
		GameObject nobackgroundLoad = GameObject.Find (levelName + "/noBackgroundLoad");
		
		if (MasterManager.Get ().backgroundZoneLoad && nobackgroundLoad == null) {
			Application.LoadLevelAdditive ("loadingZones");
			yield return null;
		}
		
		
		if (nobackgroundLoad == null)
			DayManager.Get ().outside = true;
		else
			DayManager.Get ().outside = false;
		
		// The linkMenu scene is added on every load.
		Application.LoadLevelAdditive ("linkMenu");
		
		if (sublevel != null) {
			InitSequences (sublevel);

		} else
			InitSequences (levelName);
		
		yield return null;
		
		// Fading in and switching to the game state come last, after the sequence has been
		// started.
		fadeScript.FadeIn ();
		GameManager.SetGameGameState ();
	}	
}
