/*
 * Presses the development keys in a new game and checks their effects on hero data, on the master
 * manager's volumes and HUD flag, and on the text drawn. Further tests show that the god mode key
 * writes its story flags again on each press, even from the main menu. They also show that keys
 * are ignored while a level is still loading.
 */
using UnityEngine;
using Xunit;

public class J5DevKeysTests : GameTest
{
	[Fact]
	public void DevelopmentKeysInALevel()
	{
		Menus.NewGame();
		MasterManager master = MasterManager.Get();
		Press("F4");
		Assert.Equal(1000, SaveData.hero.money);
		Press("F5");
		Assert.Equal(100f, SaveData.hero.life);
		Assert.Equal(10000f, SaveData.hero.climbForce);
		// F5 also puts a God mode notice on screen.
		Assert.Contains(EngineHost.GuiTexts, t => t.Contains("God mode"));
		Press("F6");
		Assert.True(SaveData.hero.items[(int)ItemName.MagneticArrow].enabled);
		Assert.Equal(200, SaveData.hero.items[(int)ItemName.Bomb].ammo);
		Assert.Equal(ItemName.Bo, SaveData.controls.primary);
		Press("F9");
		Assert.Equal(0f, master.masterMusicVolume);
		Assert.Contains(EngineHost.GuiTexts, t => t.Contains("No Music"));
		Press("F10");
		Assert.Equal(0f, master.masterSoundVolume);
		Assert.Contains(EngineHost.GuiTexts, t => t.Contains("No Sound"));
		Assert.Contains(EngineHost.GuiTexts, t => t.Contains("Game under development"));
		// Hiding the HUD removes the development banner that F10 left showing.
		Press("H");
		Assert.True(master.hideGameHUD);
		Assert.DoesNotContain(EngineHost.GuiTexts, t => t.Contains("Game under development"));
	}

	[Fact]
	public void GodModeKeyRunsToTheEndAgainAndFromTheMainMenu()
	{
		Menus.MainMenu();
		Assert.True(SaveData.story.ContainsKey("redMagnetiteFound"));
		Press("F5");
		Assert.Equal("Found", SaveData.story["aqualumsMap"]);
		// Removing the flag and pressing F5 again shows that the key writes it anew, not only on
		// its first use.
		SaveData.story.Remove("aqualumsMap");
		Press("F5");
		Assert.Equal("Found", SaveData.story["aqualumsMap"]);
	}

	[Fact]
	public void KeysWaitWhileALevelLoads()
	{
		Menus.MainMenu();
		Assert.True(EngineHost.Click("Play"));
		// Ten frames after Play the level is still loading, so F4 must leave money at 0.
		Frames(10);
		Press("F4");
		Assert.Equal(0, SaveData.hero.money);
	}
}
