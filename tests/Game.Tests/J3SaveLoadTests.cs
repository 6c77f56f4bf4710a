/*
 * Drives the save and load menus through the simulated GUI. The first test writes a new game's
 * hero state to slot files, clears the store, and checks that the load menu restores that state
 * into a running guild level. The second test checks that a slot file holding unparseable text is
 * listed as empty. It also checks that picking that slot leaves the load menu up on the title
 * level.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class J3SaveLoadTests : GameTest
{
	[Fact]
	public void SaveMenuWritesASlotThatTheLoadMenuListsAndRestores()
	{
		Menus.NewGame();
		GameObject hero = new GameObject("hero");
		hero.tag = "Player";
		hero.transform.position = new Vector3(1, 2, 3);
		SaveData.hero.money = 77;
		SaveData.story["linkFound"] = "";
		SaveData.inventory["egg"] = 1;
		Frames(60);
		// what a save point's action does (MainCharacterControl.ContextualAction)
		GameObject.FindGameObjectWithTag("MainCamera").GetComponent<MouseCameraControl>().TakeScreenshot();
		MenuManager.Get().RunSaveMenu();
		Frames(2);
		// Five slots are listed and all are empty before the save. After slot 0 is written, only
		// four remain empty.
		Assert.Equal(5, EngineHost.GuiTexts.Count(t => t == "Empty slot"));
		Assert.True(EngineHost.Click("Empty slot"));
		Frames(2);
		Assert.True(File.Exists("slot0.sav"));
		Assert.True(File.Exists("slot0.sav.png"));
		Assert.Contains(EngineHost.GuiTexts, t => t.StartsWith("Thieves' Guild 0:00:0"));
		Assert.Equal(4, EngineHost.GuiTexts.Count(t => t == "Empty slot"));
		Press("Start");
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());

		// The store is cleared before loading, so every value asserted below must come back from
		// slot0.sav.
		SaveData.Clear();
		Assert.Equal(0, SaveData.hero.money);
		Assert.Empty(SaveData.story);
		Press("Start");
		Assert.True(EngineHost.Click("Load"));
		Frames(3);
		Assert.True(EngineHost.Click("Thieves' Guild"));
		// The load fades out and changes level, so many frames pass before the restored state is
		// checked.
		Frames(150);
		Assert.Equal(77, SaveData.hero.money);
		Assert.Equal(new Vector3(1, 2, 3), SaveData.playerPosition);
		Assert.Equal("thiefGuild", SaveData.level);
		Assert.True(SaveData.story.ContainsKey("linkFound"));
		Assert.Equal(1, SaveData.inventory["egg"]);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
	}

	[Fact]
	public void AnEmptyOrUnreadableSlotIsListedEmptyAndCannotBeLoaded()
	{
		File.WriteAllText("slot1.sav", "not a save");
		Menus.MainMenu();
		Assert.True(EngineHost.Click("Load"));
		Frames(3);
		Assert.Equal(5, EngineHost.GuiTexts.Count(t => t == "Empty slot"));
		// One step down from the first slot, then a confirm, targets the slot below it, whose file
		// was written above with text that is not a save.
		Menus.Axis("Vertical", -1f);
		Press("Fire1");
		Frames(100);
		Assert.Equal(MenuManager.MenuState.Load, MenuManager.Get().GetState());
		Assert.Equal("titleMenu", Application.loadedLevelName);
	}
}
