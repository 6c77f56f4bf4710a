/*
 * Main menu tests drive the title scene through clicks on GUI texts, button presses and axis
 * pulses. They check menu state, game state, fade factor and which scene is loaded. The Menus
 * helpers give them a common start: load the title scene, or also click Play and wait for the new
 * game.
 */
using UnityEngine;
using Xunit;

// The way into the game that J2, J3 and J5 share: the main menu scene, and a new game from it.
static class Menus
{
	public static void MainMenu()
	{
		// Five steps let the title scene set up its menu before any input.
		Application.LoadLevel("titleMenu");
		EngineHost.Step(5);
	}

	public static void NewGame()
	{
		MainMenu();
		Assert.True(EngineHost.Click("Play"));
		// 150 steps give the new game time to load, the same total the Play test waits (10 + 140).
		EngineHost.Step(150);
	}

	/// <summary>
	/// The axis is held at value for one step, then released for one more, so calls in a row
	/// register as separate moves: two downward pulses from Play reach Options.
	/// </summary>
	public static void Axis(string name, float value)
	{
		EngineHost.SetAxis(name, value);
		EngineHost.Step();
		EngineHost.SetAxis(name, 0f);
		EngineHost.Step();
	}
}

public class J2MainMenuTests : GameTest
{
	[Fact]
	public void PlayStartsANewGameAndStartOpensAndClosesTheInGameMenu()
	{
		Menus.MainMenu();
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
		foreach (string s in new[] { "Play", "Load", "Options", "Credits", "Give feedback", "Quit" })
			Assert.Contains(s, EngineHost.GuiTexts);
		// Money set before Play must be 0 once the new game is running, so starting a game resets
		// it.
		SaveData.hero.money = 50;
		Assert.True(EngineHost.Click("Play"));
		// Ten frames after the click the game is loading and the fade factor is below 1. By frame
		// 150 thiefGuild is loaded, the game is running and the factor is back at 1.
		Frames(10);
		Assert.Equal(GameManager.GameState.Loading, GameManager.GetGameState());
		Assert.True(FadeScreenManager.Get().GetFactor() < 1f);
		Frames(140);
		Assert.Equal("thiefGuild", Application.loadedLevelName);
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
		Assert.Equal(1f, FadeScreenManager.Get().GetFactor());
		Assert.Equal(0, SaveData.hero.money);

		// Start toggles: first it opens the in-game menu and the Menu game state with "Back to
		// game" shown, then it returns to Running with that text gone.
		Press("Start");
		Assert.Equal(MenuManager.MenuState.InGame, MenuManager.Get().GetState());
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.Contains("Back to game", EngineHost.GuiTexts);
		Press("Start");
		Assert.Equal(MenuManager.MenuState.Disable, MenuManager.Get().GetState());
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
		Assert.DoesNotContain("Back to game", EngineHost.GuiTexts);
	}

	[Fact]
	public void OptionsLanguageTogglesChangeEveryTextAtOnce()
	{
		Menus.MainMenu();
		Assert.True(EngineHost.Click("Options"));
		Frames(2);
		Assert.True(EngineHost.Click("French"));
		Frames(2);
		// Choosing French stores 0 under the Language preference, and every listed text must
		// switch, including the back button, now labelled "Retour".
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		foreach (string s in new[] { "Anglais", "Français", "Retour", "Se déplacer dans le menu", "Jeu en développement" })
			Assert.Contains(EngineHost.GuiTexts, t => t.Contains(s));
		Assert.True(EngineHost.Click("Retour"));
		Frames(2);
		Assert.Contains("Jouer", EngineHost.GuiTexts);
		Assert.Contains("Crédits", EngineHost.GuiTexts);
	}

	[Fact]
	public void MenusAnswerVerticalFire1JumpAndFire2()
	{
		Menus.MainMenu();
		// On the main menu, Start leaves the state at Main.
		Press("Start");
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
		// From Play, two down pulses and Fire1 open Options. Jump returns to Main with the cursor
		// still on Options, so one up pulse and Fire1 open Load, and Fire2 returns to Main.
		Menus.Axis("Vertical", -1f);
		Menus.Axis("Vertical", -1f);
		Press("Fire1");
		Assert.Equal(MenuManager.MenuState.Options, MenuManager.Get().GetState());
		Press("Jump");
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
		Menus.Axis("Vertical", 1f);
		Press("Fire1");
		Assert.Equal(MenuManager.MenuState.Load, MenuManager.Get().GetState());
		Frames(2);
		Press("Fire2");
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
	}

	[Fact]
	public void CreditsLoadsTheCreditsSceneFeedbackOnlyLogsQuitEnds()
	{
		Menus.MainMenu();
		// Give feedback must keep the main menu. Quit only sets the host's quit request, so
		// Credits can still be clicked and loads the credits scene within 150 frames.
		Assert.True(EngineHost.Click("Give feedback"));
		Frames(1);
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
		Assert.True(EngineHost.Click("Quit"));
		Frames(1);
		Assert.True(EngineHost.QuitRequested);
		Assert.True(EngineHost.Click("Credits"));
		Frames(150);
		Assert.Equal("credits", Application.loadedLevelName);
		Assert.Equal(new Vector3(14.59f, 29.6f, -13.83f), Camera.main.transform.position);
		Assert.Equal(GameManager.GameState.Running, GameManager.GetGameState());
	}

	[Fact]
	public void BackToTheMainMenuSceneTheKeptMasterManagerRunsTheMenuAgain()
	{
		Menus.NewGame();
		// Loading the title scene again after a game must leave a single object tagged
		// MasterManager, with the menu back at Main and the game state at Menu.
		Application.LoadLevel("titleMenu");
		Frames(5);
		Assert.Single(GameObject.FindGameObjectsWithTag("MasterManager"));
		Assert.Equal(MenuManager.MenuState.Main, MenuManager.Get().GetState());
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.Equal(new Vector3(14.6f, 29.6f, -13.8f), Camera.main.transform.position);
	}
}
