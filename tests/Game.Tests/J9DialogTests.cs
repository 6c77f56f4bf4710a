/*
 * Tests NPC dialogs in scenes built by LevelWithNpc. Its hook gives every loaded scene a
 * masterManager, ground, a named NPC whose trigger covers the default spawn, and two spawns. The
 * tests cover a paid answer, answers filtered by conditions and chosen with the vertical axis, a
 * queued dialog seen by the end callback, and a ferry answer that pays and changes level. They
 * also cover a lesson answer that sets a single story flag. A last test shows a Speaker showing
 * timed sentences and then hiding.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class J9DialogTests : GameTest
{
	// Level scenes as the editor holds them: the master manager (which loads the level it wakes in), and under
	// the level's root the ground, a default player spawn, the ferry post's spawn, and an NPC whose trigger covers the default spawn.
	static NPC LevelWithNpc(string npcName)
	{
		// This hook replaces any earlier hook rather than chaining it, and it runs for every
		// scene. A level loaded later, such as thiefGuild after the ferry, therefore gets the same
		// layout.
		EngineHost.SceneLoading = scene => {
			Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
			GameObject root = new GameObject(scene);
			root.tag = "Level";
			GameObject ground = new GameObject("ground");
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ground.transform.parent = root.transform;
			NPC npc = new GameObject(npcName).AddComponent<NPC>();
			npc.npcName = npcName;
			npc.transform.position = new Vector3(0f, 0f, 1f);
			GameObject trigger = new GameObject("trigger");
			trigger.tag = "NPC";
			trigger.layer = Utils.ignoreRaycastLayerNumber;
			trigger.AddComponent<BoxCollider>().isTrigger = true;
			// A 2 by 2 by 2 trigger at the NPC's position (0, 0, 1) reaches the default spawn at
			// the origin.
			trigger.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
			trigger.transform.parent = npc.transform;
			trigger.transform.localPosition = Vector3.zero;
			npc.transform.parent = root.transform;
			foreach (string spawn in new[] { "PlayerSpawn", "PlayerSpawn_earthShipPost" }) {
				GameObject go = new GameObject(spawn);
				go.tag = "PlayerSpawn";
				// x is the name's length less 11. PlayerSpawn gives 0, and
				// PlayerSpawn_earthShipPost gives 25 - 11 = 14, which the ferry test expects.
				go.transform.position = new Vector3(spawn.Length - 11, 0f, 0f);
				go.transform.parent = root.transform;
			}
		};
		Application.LoadLevel("zephyrIsland");
		Frames(1);
		SaveData.Clear();
		SaveData.story["scene005_heroSleepsSeen"] = "Seen";
		Frames(130);
		// The store is cleared once the level has woken, with only scene005_heroSleepsSeen set
		// back before the 130 frames of loading.
		return Object.FindObjectOfType<NPC>();
	}

	[Fact]
	public void NpcTalksAndAnAnswerCostsMoney()
	{
		NPC rodrig = LevelWithNpc("rodrig");
		int money = SaveData.hero.money;
		// The hero spawns inside the NPC's trigger, so Fire1 starts the dialog without a call to
		// Speak.
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		// SkipWhile anchors on the speaker's name, so any GUI text drawn before it does not
		// matter.
		Assert.Equal(new[] { "Rodrig", "Some advice? That's 10.", "Buy some advice (10)", "No thanks" }, EngineHost.GuiTexts.SkipWhile(t => t != "Rodrig").Take(4));
		Press("Fire1");
		Assert.Equal(money - 10, SaveData.hero.money);
		Assert.Contains("Guards cannot see behind them.", EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.DoesNotContain("Rodrig", EngineHost.GuiTexts);
		Assert.True(SaveData.dialogs.ContainsKey("rodrig0") && SaveData.dialogs.ContainsKey("rodrigAdvice"));
		// Speaking again once rodrig0 is recorded gives the repeat line.
		rodrig.Speak();
		Frames(1);
		Assert.Contains("You again?", EngineHost.GuiTexts);
	}

	[Fact]
	public void OnlyAnswersWhoseConditionsHoldAreListedAndVerticalChooses()
	{
		NPC iris = LevelWithNpc("iris");
		PlayerPrefs.SetInt("Language", 0);
		iris.Speak();
		Frames(1);
		Assert.Contains("Bonjour, voyageur.", EngineHost.GuiTexts);
		Assert.Contains("Au revoir", EngineHost.GuiTexts);
		// The egg answer stays hidden until theEgg is enabled below.
		Assert.DoesNotContain("Parle-moi de l'œuf", EngineHost.GuiTexts);
		Press("Fire1");
		PlayerPrefs.SetInt("Language", 1);
		SaveData.hero.EnableMission("theEgg");
		iris.Speak();
		Frames(1);
		Assert.Contains("Tell me about the egg", EngineHost.GuiTexts);
		// One step down moves off the egg answer, so confirming closes the dialog without
		// recording irisEgg.
		EngineHost.SetAxis("Vertical", -1f);
		Frames(1);
		EngineHost.SetAxis("Vertical", 0f);
		Press("Fire1");
		Assert.False(MasterManager.GetDialogPlayer().IsPlaying());
		Assert.False(SaveData.dialogs.ContainsKey("irisEgg"));
	}

	[Fact]
	public void QueuedDialogPlaysAfterTheCurrentOneAndTheCallbackSeesEach()
	{
		LevelWithNpc("tal");
		DialogPlayer player = MasterManager.GetDialogPlayer();
		string ended = string.Empty;
		player.SetCallback(d => ended += d.GetCurrentKey() + " ");
		// apple plays now and bomb is queued behind it. arrows, sent without the queue flag while
		// apple plays, is never recorded.
		player.Play("apple");
		player.Play("bomb", true);
		player.Play("arrows");
		Frames(1);
		Press("Fire1");
		Assert.Contains("A bomb!", EngineHost.GuiTexts);
		Press("Fire1");
		// The callback runs once for each finished dialog, in the order they played.
		Assert.Equal("apple bomb ", ended);
		Assert.False(player.IsPlaying());
		Assert.False(SaveData.dialogs.ContainsKey("arrows"));
	}

	[Fact]
	public void FerryAnswerPaysAndLoadsTheGuildAtItsPost()
	{
		NPC terry = LevelWithNpc("terry");
		SaveData.story["scene000Seen"] = "Seen";
		int money = SaveData.hero.money;
		terry.Speak();
		Frames(1);
		Press("Fire1");
		// Skip(1) drops the speaker's name, leaving the question and its two answers.
		Assert.Equal(new[] { "Where do you want to go?", "Thieves' Guild", "Nowhere" }, EngineHost.GuiTexts.SkipWhile(t => t != "Terry").Skip(1).Take(3));
		Press("Fire1");
		Frames(70);
		// The crossing costs 2 and lands at the earthShipPost spawn, x 14.
		Assert.Equal(money - 2, SaveData.hero.money);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(14f, GameObject.FindGameObjectWithTag("Player").transform.position.x, 1);
	}

	[Fact]
	public void JoshsSwimLessonAnswerBooksTheSwimLessonNotTheBoLesson()
	{
		LevelWithNpc("masterJosh");
		SaveData.hero.EnableItem(ItemName.Bo);
		// The Bo is enabled first, and then the answer that is selected first books the swimming
		// lesson only.
		MasterManager.GetDialogPlayer().Play("masterJoshTutorialSelect");
		Frames(1);
		Assert.Contains("Swimming lesson (30)", EngineHost.GuiTexts);
		Press("Fire1");
		Assert.True(SaveData.story.ContainsKey("tutorialSwimToDo"));
		Assert.False(SaveData.story.ContainsKey("tutorialBoToDo"));
	}

	[Fact]
	public void SpeakerShowsEachSentenceForItsTimeThenHides()
	{
		Speaker speaker = ((GameObject)Object.Instantiate(Resources.Load("Prefabs/Utils/invisibleSpeaker"))).GetComponent<Speaker>();
		// The first sentence sets its own colour and a 0.5 duration. The second uses the defaults,
		// which the text shows as white.
		speaker.AddSentence("Hoy", Color.red, 0.5f);
		speaker.AddSentence("Ho");
		Frames(2);
		TextMesh text = speaker.GetComponentInChildren<TextMesh>();
		Assert.Equal("<color=\"#ff0000ff\">Hoy</color>", text.text);
		// After 32 frames the first sentence has timed out and the second is showing.
		Frames(30);
		Assert.Equal("<color=\"#ffffffff\">Ho</color>", text.text);
		Frames(90);
		// Once no sentence remains, globalText is scaled down to nearly nothing.
		Assert.True(speaker.transform.Find("globalText").localScale.magnitude < 0.01f);
	}
}
