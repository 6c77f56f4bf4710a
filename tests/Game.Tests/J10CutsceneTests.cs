using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class J10CutsceneTests : GameTest
{
	static GameObject Place(string name, Vector3 pos, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = pos;
		return go;
	}

	// The main menu's managers, then a level (its root, ground, spawn point and what fill adds) where the hero is spawned.
	static GameObject StartLevel(string level, Action<Transform> fill)
	{
		EngineHost.SceneLoading = s => {
			Program.FillScene(s);
			if (s != level) return;
			Transform root = Place(level, Vector3.zero, null).transform;
			Place("ground", new Vector3(0, -0.5f, 0), root).AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
			Place("playerSpawn", new Vector3(1, 0, 1), root).tag = "PlayerSpawn";
			fill(root);
		};
		Application.LoadLevel("titleMenu");
		Frames(5);
		StoryManager.Get().LoadLevel(level);
		Frames(120);
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
		return GameObject.FindGameObjectWithTag("Player");
	}

	static void AssertAt(Vector3 expected, GameObject go)
	{
		Vector3 p = go.transform.position;
		Assert.True(Mathf.Abs(p.x - expected.x) < 0.01f && Mathf.Abs(p.z - expected.z) < 0.01f, "at " + p);
	}

	[Fact]
	public void TheHeroSleepsThenWakesAtItsStartAndTalAsksAboutTheLink()
	{
		GameObject hero = StartLevel("zephyrIsland", island => {
			Place("frame_heroSleeps", new Vector3(5, 0, 5), island);
			Place("frame_heroStart", new Vector3(8, 0, 2), island);
			Place("linkOnTheBed", new Vector3(6, 1, 6), island).tag = "Link";
		});
		CutSceneManager.Get().Play("scene005_heroSleeps");
		Frames(60);
		Assert.Equal(GameManager.InGameState.Cutscene, GameManager.GetInGameState());
		Assert.Equal("CutsceneCamera", Utils.GetActiveCamera().tag);
		AssertAt(new Vector3(5, 0, 5), hero);
		Assert.True(hero.GetComponentInChildren<Animator>().GetBool("IsSleeping"));
		Assert.NotNull(GameObject.Find("heroRoot(Clone)/hero/heroArmature/root/spine1/spine2/spine3/neck/head/z(Clone)"));
		FieldInfo bands = typeof(StripesManager).GetField("blackStripesFactor", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.True((float)bands.GetValue(UnityEngine.Object.FindObjectOfType(typeof(StripesManager))) > 0.9f);

		Frames(6 * 60);
		Assert.NotNull(GameObject.Find("dring(Clone)"));
		Frames(6 * 60);
		Assert.False(CutSceneManager.Get().IsPlaying());
		AssertAt(new Vector3(8, 0, 2), hero);
		Assert.False(hero.GetComponentInChildren<Animator>().GetBool("IsSleeping"));
		Assert.Equal("MainCamera", Utils.GetActiveCamera().tag);
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Contains(MasterManager.Get().globalLocalization.GetLine("talGetLinkLine"), EngineHost.GuiTexts);
	}

	[Fact]
	public void JoshsBoLessonAnswerPlaysTheDungeonOpening()
	{
		Door door = null;
		StartLevel("thiefGuild", guild => {
			GameObject josh = Place("masterJosh", new Vector3(1, 0, 2), guild);
			josh.tag = "Instructor";
			josh.AddComponent<NPC>().npcName = "masterJosh";
			GameObject trigger = Place("trigger", new Vector3(1, 1, 2), josh.transform);
			trigger.tag = "NPC";
			trigger.layer = Utils.ignoreRaycastLayerNumber;
			trigger.AddComponent<BoxCollider>().isTrigger = true;
			trigger.GetComponent<BoxCollider>().size = new Vector3(3, 2, 3);
			GameObject doorway = Place("door_dungeonBo", new Vector3(10, 1, 10), guild);
			Place("mesh", new Vector3(10, 1, 10), doorway.transform).AddComponent<MeshRenderer>();
			doorway.AddComponent<BoxCollider>();
			door = doorway.AddComponent<Door>();
			Place("camera_dungeonBo", new Vector3(5, 2, 5), guild);
		});
		Frames(60);
		Press("Fire1");
		Assert.Contains(MasterManager.Get().globalLocalization.GetLine("masterJoshTutorialSelectLine"), EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Contains(MasterManager.Get().globalLocalization.GetLine("tutorialBoGoLine"), EngineHost.GuiTexts);
		Press("Fire1");
		Assert.True(CutSceneManager.Get().IsPlaying());
		Frames(90);
		Assert.Null(GameObject.FindGameObjectWithTag("Instructor"));
		Frames(3 * 60);
		Assert.Equal(new Vector3(5, 2, 5), Utils.GetActiveCamera().transform.position);
		Assert.True(door.IsOpened());
		Frames(5 * 60);
		Assert.False(CutSceneManager.Get().IsPlaying());
		Assert.Equal("MainCamera", Utils.GetActiveCamera().tag);
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.True(SaveData.story.ContainsKey("tutorialBoToDo") && SaveData.story.ContainsKey("scene015_dungeonBoOpeningSeen"));
	}

	[Fact]
	public void Fire1ShowsTheSkipHelpThenSkipsToTheEndStep()
	{
		GameObject hero = StartLevel("thiefGuild", guild => {
			GameObject boat = Place("earthShip", new Vector3(20, 0, 0), guild);
			boat.tag = "EarthShip";
			boat.AddComponent<Animation>().clips = "earthShipArrives 14";
			Place("playerSpawn_guildYard", new Vector3(3, 0, 7), guild);
		});
		string skip = MasterManager.Get().globalLocalization.GetLine("helpSkipSequence");
		CutSceneManager.Get().Play("scene000");
		Frames(60);
		Assert.Equal(hero.transform.parent, GameObject.FindGameObjectWithTag("EarthShip").transform);
		Assert.DoesNotContain(skip, EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Contains(skip, EngineHost.GuiTexts);
		Assert.True(CutSceneManager.Get().IsPlaying());
		Press("Fire1");
		Assert.False(CutSceneManager.Get().IsPlaying());
		Assert.Null(hero.transform.parent);
		AssertAt(new Vector3(3, 0, 7), hero);
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Contains(MasterManager.Get().globalLocalization.GetLine("tuto000Line"), EngineHost.GuiTexts);
	}

	[Fact]
	public void TheLavaGuardianFallCannotBeSkipped()
	{
		GameObject hero = StartLevel("home", home => {
			Place("mines", Vector3.zero, null);
			Place("frame_playerBoss", new Vector3(0, 0, 4), home);
		});
		CutSceneManager.Get().Play("scene051_lavaGuardianFall", true);
		Frames(30);
		Press("Fire1");
		Press("Fire1");
		Assert.True(CutSceneManager.Get().IsPlaying());
		Assert.DoesNotContain(MasterManager.Get().globalLocalization.GetLine("helpSkipSequence"), EngineHost.GuiTexts);
		AssertAt(new Vector3(0, 0, 4), hero);
		Assert.Equal(GameManager.InGameState.Cutscene, GameManager.GetInGameState());
	}

	[Fact]
	public void ACutsceneCharacterWalksAlongItsPointsThenStops()
	{
		Place("frameGirl0", new Vector3(0, 0, 0), null);
		Place("frameGirl1", new Vector3(2, 0, 0), null);
		Place("frameGirl2", new Vector3(2, 0, 3), null);
		GameObject girl = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Characters/Lia/liaCosplay1Cutscene"));
		girl.GetComponent<CutsceneIA>().SetPath(new string[] { "frameGirl0", "frameGirl1", "frameGirl2" });
		Frames(30);
		Assert.True(girl.GetComponent<Animator>().GetBool("IsWalking"));
		Frames(180);
		Assert.True(Vector3.Distance(new Vector3(2, 0, 3), girl.transform.position) < 0.3f);
		Assert.False(girl.GetComponent<Animator>().GetBool("IsWalking"));
	}
}
