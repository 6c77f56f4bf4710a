/*
 * Checks the title screen's four GUI entries. Choosing French stores Language 0 in PlayerPrefs and
 * loads titleMenu, while Quit sets the host's quit flag and the title level stays loaded.
 */
using UnityEngine;
using Xunit;

public class J1TitleScreenTests : GameTest
{
	[Fact]
	public void TitleScreenStoresTheLanguageAndLoadsTheMainMenu()
	{
		Application.LoadLevel("title");
		Frames(1);
		Assert.Equal(new[] { "World of Thieves", "Play (EN)", "Jouer (FR)", "Quit" }, EngineHost.GuiTexts);
		Assert.True(EngineHost.Click("Jouer (FR)"));
		Frames(2);
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		Assert.Equal("titleMenu", Application.loadedLevelName);
	}

	[Fact]
	public void QuitEndsTheProgram()
	{
		Application.LoadLevel("title");
		Frames(1);
		Assert.True(EngineHost.Click("Quit"));
		Frames(1);
		Assert.True(EngineHost.QuitRequested);
		Assert.Equal("title", Application.loadedLevelName);
	}
}
