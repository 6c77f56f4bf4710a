/*
 * HudLevelTest starts a new game from the title menu and marks the intro as seen. It waits up to
 * 600 frames for the Running state. It then adds a wide ground collider and a heroRoot prefab
 * instance, so subclasses get a playable hero with no level scene. J6HudTests drives the HUD with
 * that hero: hearts, the force bar, money, the save prompt, each Link menu page, and the item
 * wheel picked by axis direction. Its second test shows that an apple picked on the wheel heals at
 * once and keeps the wheel open, while a bomb pick equips it. After that, the Link menu opens on
 * its main page.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// A new game started from the main menu, with ground and the heroRoot prefab where a level would hold them.
public abstract class HudLevelTest : GameTest
{
	protected GameObject hero;

	protected void StartLevel()
	{
		Application.LoadLevel("titleMenu");
		Frames(10);
		Assert.True(EngineHost.Click("Play"));
		Frames(2);
		SaveData.story["scene000Seen"] = "Seen"; // a new game whose intro has been seen
		// The cap means a game that never reaches Running fails the asserts that follow instead of
		// looping forever.
		for (int i = 0; i < 600 && GameManager.GetGameState() != GameManager.GameState.Running; i++) Frames(1);
		GameObject ground = new GameObject("ground");
		ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
		ground.transform.position = new Vector3(0, -0.5f, 0);
		// The hero is placed at the origin, on the ground top, where the helper objects that tests
		// add at the origin overlap it.
		hero = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Characters/Hero/heroRoot"), Vector3.zero, Quaternion.identity);
		Frames(60);
	}

	/// <summary>
	/// Holds the axis for one frame and releases it for one, so each call acts as a single tap on a
	/// menu.
	/// </summary>
	protected static void Axis(string name, float value) { EngineHost.SetAxis(name, value); Frames(1); EngineHost.SetAxis(name, 0f); Frames(1); }

	/// <summary>
	/// Counts heart textures drawn at full alpha. For example, 5 full hearts less 2 damage leave 3
	/// fully opaque.
	/// </summary>
	protected static int FullHearts() { return EngineHost.GuiTextures("lifeTex").Count(t => t.Value.a == 1f); }
}

public class J6HudTests : HudLevelTest
{
	[Fact]
	public void HudShowsLifeMoneyPromptWheelAndLinkMenuPages()
	{
		StartLevel();
		Assert.Equal(5, FullHearts());
		// Completing theEgg is what puts the 50 into the money text checked below.
		hero.GetComponent<MainCharacterControl>().Damage(2f, Vector3.forward, -1, "guard");
		SaveData.hero.MissionComplete("theEgg");
		Frames(120);
		Assert.Equal(3, FullHearts());
		// A force bar drawn as wide as its background means force is full.
		Assert.Equal(EngineHost.GuiTextures("barBackgroundTex")[0].Key.width, EngineHost.GuiTextures("forceTex")[0].Key.width);
		Assert.Contains("50", EngineHost.GuiTexts);

		GameObject savePoint = new GameObject("savePoint");
		savePoint.tag = "SavePoint";
		// A SavePoint trigger at the origin overlaps the hero, which brings up the Save prompt.
		savePoint.AddComponent<BoxCollider>().isTrigger = true;
		Frames(3);
		Assert.Contains("Save", EngineHost.GuiTexts);
		Object.Destroy(savePoint);

		// These story keys are set, some to empty strings, next to the contents each Link menu
		// page is expected to show.
		SaveData.story["linkFound"] = "";
		SaveData.inventory["link"] = 1;
		SaveData.story["animals"] = "";
		SaveData.animals["turtle"] = 1;
		SaveData.story["flowers"] = "";
		SaveData.story["paintings"] = "";
		SaveData.paintings["guildPainting"] = "collected";
		SaveData.hero.EnableMission("thePirateWarehouse");
		Press("Inventory");
		Assert.Equal(GameManager.InGameState.LinkMenu, GameManager.GetInGameState());
		Assert.Contains("Missions", EngineHost.GuiTexts);
		Press("Fire1");
		Assert.Contains("The Pirate Warehouse", EngineHost.GuiTexts);
		Assert.Contains("Reward: 80", EngineHost.GuiTexts);
		Press("Fire2");
		// From the main page, one step down and a confirm opens the inventory page, showing the
		// link item's description.
		Axis("Vertical", -1f);
		Press("Fire1");
		Assert.Equal(MenuSaveData.Menu.Inventory, SaveData.menu.linkCurrentMenu);
		Assert.Contains("A device to talk from afar and read maps.", EngineHost.GuiTexts);
		Press("Fire2");
		// The maps page is reached by a click rather than by the axis.
		Assert.True(EngineHost.Click("Maps"));
		Frames(2);
		Assert.Contains("Zoom 66.7 X", EngineHost.GuiTexts);
		Press("Fire2");
		Axis("Horizontal", 1f);
		Press("Fire1");
		Frames(1);
		Assert.Contains("Turtle", EngineHost.GuiTexts);
		Press("Fire2");
		// From there, two more steps right land on the paintings page.
		Axis("Horizontal", 1f);
		Axis("Horizontal", 1f);
		Press("Fire1");
		Assert.Equal(MenuSaveData.Menu.Paintings, SaveData.menu.linkCurrentMenu);
		Press("Fire2");
		// Confirming again while on the paintings page keeps that page current.
		Press("Fire1");
		Assert.Equal(MenuSaveData.Menu.Paintings, SaveData.menu.linkCurrentMenu);
		Press("Fire2");
		// Two backs return from the page to the main page and then close the menu, back to Play.
		Press("Fire2");
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());

		SaveData.hero.EnableItem(ItemName.Bomb);
		Press("Weapon Menu");
		Assert.Contains("Choose the secondary item", EngineHost.GuiTexts);
		// With the mouse fixed, both axes are held together for one frame, so the wheel takes the
		// right-and-down diagonal, where the bomb is picked.
		EngineHost.SetMousePosition(new Vector3(640, 360, 0));
		EngineHost.SetAxis("Horizontal", 1f);
		EngineHost.SetAxis("Vertical", -1f);
		Frames(1);
		EngineHost.SetAxis("Horizontal", 0f);
		EngineHost.SetAxis("Vertical", 0f);
		Press("Fire1");
		Assert.Equal(ItemName.Bomb, SaveData.controls.secondary);
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
	}

	/// <summary>
	/// Points the item wheel along one diagonal: the mouse is fixed and both axes are held for a
	/// single frame, then released.
	/// </summary>
	void Select(float horizontal, float vertical)
	{
		EngineHost.SetMousePosition(new Vector3(640, 360, 0));
		EngineHost.SetAxis("Horizontal", horizontal);
		EngineHost.SetAxis("Vertical", vertical);
		Frames(1);
		EngineHost.SetAxis("Horizontal", 0f);
		EngineHost.SetAxis("Vertical", 0f);
	}

	[Fact]
	public void WheelAppleHealsWithoutBeingEquippedAndAPickLeavesTheLinkMenuOnItsMainPage()
	{
		StartLevel();
		hero.GetComponent<MainCharacterControl>().Damage(2f, Vector3.forward, -1, "guard");
		Frames(60);
		SaveData.hero.EnableItem(ItemName.Apple);
		SaveData.hero.items[(int)ItemName.Apple].ammo = 2;
		SaveData.hero.EnableItem(ItemName.Bomb);
		SaveData.story["linkFound"] = "";
		Press("Weapon Menu");
		// Up-left picks the apple. Life rises to 4, one of the two apples is spent, and the wheel
		// stays open.
		Select(-1f, 1f);
		Press("Fire1");
		Assert.Equal(4f, SaveData.hero.life);
		Assert.Equal(1, SaveData.hero.items[(int)ItemName.Apple].ammo);
		Assert.Equal(GameManager.InGameState.WeaponMenu, GameManager.GetInGameState());
		// Down-right then equips the bomb as the secondary item from the same open wheel.
		Select(1f, -1f);
		Press("Fire1");
		Assert.Equal(ItemName.Bomb, SaveData.controls.secondary);
		Press("Inventory");
		Assert.Equal(GameManager.InGameState.LinkMenu, GameManager.GetInGameState());
		Assert.Equal(MenuSaveData.Menu.Main, SaveData.menu.linkCurrentMenu);
	}
}
