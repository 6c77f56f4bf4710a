using System.Linq;
using UnityEngine;
using Xunit;

public class J9DialogTests : GameTest
{
	// A level scene as the editor holds it: the master manager (which loads the level it wakes in) and an NPC under the level's root.
	static NPC LevelWithNpc(string npcName)
	{
		EngineHost.SceneLoading = scene => {
			Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
			NPC npc = new GameObject(npcName).AddComponent<NPC>();
			npc.npcName = npcName;
			npc.transform.parent = new GameObject(scene).transform;
		};
		Application.LoadLevel("zephyrIsland");
		Frames(1);
		SaveData.Clear();
		Frames(70);
		return Object.FindObjectOfType<NPC>();
	}

	[Fact]
	public void NpcTalksAndAnAnswerCostsMoney()
	{
		NPC rodrig = LevelWithNpc("rodrig");
		int money = SaveData.hero.money;
		rodrig.Speak();
		Frames(1);
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
		Assert.Equal(new[] { "Rodrig", "Some advice? That's 10.", "Buy some advice (10)", "No thanks" }, EngineHost.GuiTexts.SkipWhile(t => t != "Rodrig").Take(4));
		Press("Fire1");
		Assert.Equal(money - 10, SaveData.hero.money);
		Assert.Contains("Guards cannot see behind them.", EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.DoesNotContain("Rodrig", EngineHost.GuiTexts);
		Assert.True(SaveData.dialogs.ContainsKey("rodrig0") && SaveData.dialogs.ContainsKey("rodrigAdvice"));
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
		Assert.DoesNotContain("Parle-moi de l'œuf", EngineHost.GuiTexts);
		Press("Fire1");
		PlayerPrefs.SetInt("Language", 1);
		SaveData.hero.EnableMission("theEgg");
		iris.Speak();
		Frames(1);
		Assert.Contains("Tell me about the egg", EngineHost.GuiTexts);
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
		player.Play("apple");
		player.Play("bomb", true);
		player.Play("arrows");
		Frames(1);
		Press("Fire1");
		Assert.Contains("A bomb!", EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Equal("apple bomb ", ended);
		Assert.False(player.IsPlaying());
		Assert.False(SaveData.dialogs.ContainsKey("arrows"));
	}
}
