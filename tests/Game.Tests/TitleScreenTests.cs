using UnityEngine;
using Xunit;

public class TitleScreenTests : GameTest
{
	[Fact]
	public void TitleScreenStoresTheLanguageAndLoadsTheMainMenu()
	{
		Application.LoadLevel("title");
		Frames(1);
		Assert.Contains("World of Thieves", EngineHost.GuiTexts);
		Assert.Contains("Quit", EngineHost.GuiTexts);
		Assert.True(EngineHost.Click("Jouer (FR)"));
		Frames(2);
		Assert.Equal(0, PlayerPrefs.GetInt("Language"));
		Assert.Equal("titleMenu", Application.loadedLevelName);
	}
}
