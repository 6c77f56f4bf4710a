/*
 * Tests level loading through EngineHost.SceneLoading hooks. Scene adds a hook that builds a named
 * root with ground and given children when that scene loads. StartInEditorLevel adds a
 * masterManager instance when the level scene loads. Each hook calls the hook it replaces first,
 * so hooks set in one test stack in the order they were set. The tests cover the new game fade and
 * spawn, tutorial dialog steps, a finished tutorial, level loaders and loading zones, and trigger
 * zones that show help, set story flags and launch missions.
 */
using System;
using UnityEngine;
using Xunit;

public class J8LevelTests : GameTest
{
	// What the scenes hold here: the example's scenes, plus in each named scene a root with ground and the given children.
	static void Scene(string name, params Func<GameObject>[] children)
	{
		Action<string> previous = EngineHost.SceneLoading;
		EngineHost.SceneLoading = scene => {
			previous(scene);
			// Other scenes are left as the earlier hooks built them.
			if (scene != name)
				return;
			GameObject root = new GameObject(name);
			GameObject ground = new GameObject("ground");
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ground.transform.parent = root.transform;
			// Children are factories called only when the scene loads, so one factory can serve
			// several scenes, as spawn does below.
			foreach (Func<GameObject> child in children)
				child().transform.parent = root.transform;
		};
	}

	// A level scene as the editor holds it: the master manager wakes in it and loads that level.
	static void StartInEditorLevel(string level)
	{
		Action<string> previous = EngineHost.SceneLoading;
		EngineHost.SceneLoading = scene => {
			previous(scene);
			if (scene == level)
				UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		};
		Application.LoadLevel(level);
	}

	/// <summary>
	/// Returns a factory, so the object is made only inside the loading scene.
	/// </summary>
	static Func<GameObject> Tagged(string name, string tag, Vector3 position)
	{
		return () => {
			GameObject go = new GameObject(name);
			go.tag = tag;
			go.transform.position = position;
			return go;
		};
	}

	static GameObject Hero { get { return GameObject.FindGameObjectWithTag("Player"); } }

	[Fact]
	public void NewGameFadesOutLoadsTheGuildAndPutsTheHeroAtItsSpawn()
	{
		// The spawn sits in the thiefGuildTutorial000 scene, while loadedLevelName below reports
		// thiefGuild.
		Scene("thiefGuildTutorial000", Tagged("PlayerSpawn_guildYard", "PlayerSpawn", new Vector3(3f, 0f, 4f)));
		Application.LoadLevel("titleMenu");
		Frames(10);
		Assert.True(EngineHost.Click("Play"));
		Frames(1);
		SaveData.story["scene000Seen"] = "Seen"; // the intro cutscene (J10) would take the hero to the boat
		Frames(30);
		// Thirty frames into the load, the fade is about halfway and the state is still Loading.
		Assert.InRange(FadeScreenManager.Get().GetFactor(), 0.45f, 0.55f);
		Assert.Equal(GameManager.GameState.Loading, GameManager.GetGameState());
		Frames(40);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
		// The hero must stand within 0.1 of the tagged spawn at (3, 0, 4).
		Assert.True(Vector3.Distance(new Vector3(3f, 0f, 4f), Hero.transform.position) < 0.1f);
		Assert.True(Camera.main && GameObject.FindGameObjectWithTag("Sea"));
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Frames(60);
		Assert.Equal(1f, FadeScreenManager.Get().GetFactor());
	}

	static Func<GameObject> Instructor(Vector3 position)
	{
		return () => {
			GameObject master = Tagged("masterJosh", "Instructor", position)();
			master.AddComponent<NPC>().npcName = "masterJosh";
			master.AddComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
			new GameObject("trigger").transform.parent = master.transform;
			return master;
		};
	}

	[Fact]
	public void TutorialDialogsMoveTheInstructorAndSeeingHimLoadsTheNextStep()
	{
		Func<GameObject> spawn = Tagged("PlayerSpawn_guildYard", "PlayerSpawn", Vector3.zero);
		Scene("thiefGuildTutorial001", spawn, Instructor(new Vector3(8f, 0f, 0f)), Tagged("frame_instructorTeleport", "Untagged", new Vector3(0f, 0f, 12f)),
			() => new GameObject("tutorial").AddComponent<TutorialManager>().gameObject);
		Scene("thiefGuildTutorial002", spawn, Instructor(new Vector3(0f, 0f, 12f)));
		StartInEditorLevel("thiefGuild");
		Frames(1);
		// The store is cleared once the level has woken, and tutorial0 is marked done, so the
		// tutorial1 dialog is the one that plays.
		SaveData.Clear();
		SaveData.story["tutorial0"] = "Done";
		Frames(70);
		Assert.Contains("I will hide. Find me with your eyes.", EngineHost.GuiTexts);
		Press("Fire1");
		// Confirming the line moves the instructor onto frame_instructorTeleport at (0, 0, 12).
		Assert.Equal(new Vector3(0f, 0f, 12f), GameObject.FindGameObjectWithTag("Instructor").transform.position);
		Frames(150);
		Assert.Contains("Well spotted! You have sharp eyes.", EngineHost.GuiTexts);
		Press("Fire1");
		Frames(70);
		// Confirming the second line records tutorial1 and brings up the next step's dialog, in
		// the 002 scene.
		Assert.True(SaveData.story.ContainsKey("tutorial1"));
		Assert.Contains("Now run to me.", EngineHost.GuiTexts);
	}

	[Fact]
	public void AFinishedTutorialLeavesTheHeroFreeAndALoadedStoryIsKept()
	{
		Scene("thiefGuildDefault", Tagged("PlayerSpawn", "PlayerSpawn", Vector3.zero), Instructor(new Vector3(0f, 0f, 12f)),
			() => new GameObject("tutorial").AddComponent<TutorialManager>().gameObject);
		// Marks tutorials 0 to 5 as done before the level loads.
		for (int i = 0; i < 6; i++)
			SaveData.story["tutorial" + i] = "Done";
		StartInEditorLevel("thiefGuild");
		Frames(300);
		Assert.True(Hero.GetComponent<MainCharacterControl>().enableMove);
		Assert.DoesNotContain("Well spotted! You have sharp eyes.", EngineHost.GuiTexts);
		Assert.False(SaveData.hero.IsMissionComplete("theEgg"));

		SaveData.Clear();
		SaveData.story["scene000Seen"] = "Seen"; // a game saved right after the intro
		// A fresh storyManager on a store that holds only scene000Seen adds no keys and completes
		// no mission.
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/storyManager"));
		Frames(2);
		Assert.Equal(new[] { "scene000Seen" }, SaveData.story.Keys);
		Assert.False(SaveData.hero.IsMissionComplete("theEgg"));
	}

	static Func<GameObject> Trigger<T>(string tag, Vector3 position, Action<T> set) where T : Component
	{
		return () => {
			// The object is named after the component type, so the later Find("MissionLauncher")
			// looks for this object.
			GameObject go = Tagged(typeof(T).Name, tag, position)();
			go.layer = Utils.ignoreRaycastLayerNumber;
			go.AddComponent<BoxCollider>().isTrigger = true;
			set(go.AddComponent<T>());
			return go;
		};
	}

	[Fact]
	public void LevelLoaderActionAndLoadingZoneLoadLevelsAtTheNamedSpawn()
	{
		Scene("zephyrIsland2", Tagged("PlayerSpawn", "PlayerSpawn", Vector3.zero), Trigger<LevelLoader>("LevelLoader", new Vector3(5f, 1f, 0f), l => {
			l.levelName = "thiefGuild";
			l.id = "guildYard";
		}));
		Scene("thiefGuildDefault", Tagged("PlayerSpawn", "PlayerSpawn", Vector3.zero), Tagged("PlayerSpawn_earthShipPost", "PlayerSpawn", new Vector3(20f, 0f, 0f)),
			Tagged("PlayerSpawn_guildYard", "PlayerSpawn", new Vector3(-20f, 0f, 0f)));
		Scene("loadingZones", Trigger<LoadingZone>("LoadingZone", new Vector3(30f, 0f, 0f), z => {
			z.levelName = "zephyrIsland";
			z.radius = 5f;
		}));
		// Loading zephyrIsland builds the zephyrIsland2 and loadingZones scenes whose hooks are
		// set above.
		StartInEditorLevel("zephyrIsland");
		Frames(130);
		Hero.transform.position = new Vector3(5f, 0f, 0f);
		Frames(2);
		// Inside the loader's trigger, Fire1 loads thiefGuild at the spawn whose suffix is the
		// loader's id. That is guildYard at x -20, not the default spawn at 0 or earthShipPost at
		// 20.
		Press("Fire1");
		Frames(70);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(-20f, Hero.transform.position.x, 1);
		// x 28 lies 2 from the loading zone at x 30, inside its radius of 5, which sends the hero
		// back to zephyrIsland.
		Hero.transform.position = new Vector3(28f, 0f, 0f);
		Frames(70);
		Assert.Equal("zephyrIsland", Application.loadedLevelName);
	}

	[Fact]
	public void ZonesShowHelpSetStoryFlagsAndLaunchMissions()
	{
		Scene("pirateWarehouse", Tagged("PlayerSpawn", "PlayerSpawn", Vector3.zero),
			Trigger<TutoZone>("Untagged", new Vector3(5f, 1f, 0f), z => z.tutoKey = "tuto1"),
			Trigger<StoryModifier>("Untagged", new Vector3(10f, 1f, 0f), m => m.key = "pontoonSeen"),
			Trigger<MissionLauncher>("Untagged", new Vector3(15f, 1f, 0f), m => m.missionKey = "thePirateWarehouse"));
		StartInEditorLevel("pirateWarehouse");
		Frames(1);
		SaveData.Clear();
		Frames(130);
		Hero.transform.position = new Vector3(5f, 0f, 0f);
		Frames(3);
		Assert.Contains("Look", EngineHost.GuiTexts);
		Hero.transform.position = new Vector3(10f, 0f, 0f);
		Frames(3);
		// Moving from the help zone into the story modifier's zone takes the help text away.
		Assert.DoesNotContain("Look", EngineHost.GuiTexts);
		Assert.True(SaveData.story.ContainsKey("pontoonSeen"));
		Hero.transform.position = new Vector3(15f, 0f, 0f);
		Frames(3);
		Assert.True(SaveData.hero.IsMissionEnabled("thePirateWarehouse"));
		// Once the mission is enabled, no object named MissionLauncher remains.
		Assert.Null(GameObject.Find("MissionLauncher"));
	}
}
