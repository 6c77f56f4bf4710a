/*
 * Places zone and map-point objects under a per-level "Generated" root on a started level. It then
 * moves the hero into them to check notifications: the mission-complete message and its timeout,
 * zone titles and the visited flag, map-point names, help text being set and cleared, and the skip
 * hint. That hint appears during a cut scene only after Fire1 and then times out. The second test
 * shows that a zone title is posted on entering, not while staying inside.
 */
using UnityEngine;
using Xunit;

public class J7NotificationTests : HudLevelTest
{
	GameObject Place(string name, string level, Vector3 position)
	{
		// Reuses an existing root for the level, so several objects placed for one level share it.
		GameObject root = GameObject.Find(level + "Generated") ?? new GameObject(level + "Generated");
		GameObject g = new GameObject(name);
		g.transform.parent = root.transform;
		g.transform.position = position;
		return g;
	}

	GameObject Zone(string level, Vector3 position)
	{
		GameObject zone = Place("zone", level, position);
		zone.tag = "Zone";
		zone.AddComponent<Zone>();
		zone.transform.localScale = new Vector3(20, 20, 20);
		return zone;
	}

	/// <summary>
	/// Teleports the hero, then allows three frames for triggers and notifications to react.
	/// </summary>
	void Walk(Vector3 position) { hero.transform.position = position; Frames(3); }

	[Fact]
	public void MessagesZoneTitlesMapPointsAndHelp()
	{
		StartLevel();
		Zone("zephyrIsland", new Vector3(100, 0, 0));
		GameObject point = Place("lookout", "zephyrIsland", new Vector3(-50, 0, 0));
		point.AddComponent<BoxCollider>().isTrigger = true;
		point.AddComponent<MapPoint>().nameKey = "pirateWarehouse";

		SaveData.hero.MissionComplete("theEgg");
		Frames(1);
		Assert.Contains("Mission complete!\nMoney +50\n", EngineHost.GuiTexts);
		// The mission message is gone after this long wait, judged by the whole screen rather than
		// only the GUI text list.
		Frames(10 * 60);
		Assert.DoesNotContain("Mission complete!", EngineHost.Screen());

		Walk(new Vector3(100, 0, 0));
		Assert.Contains("Zephyr Island", EngineHost.GuiTexts);
		Assert.Equal("Visited", SaveData.story["zephyrIslandVisited"]);
		Walk(new Vector3(-50, 0, 0));
		Assert.Contains("Pirate Warehouse", EngineHost.GuiTexts);

		NotificationManager.Get().SetHelp("tutoBo");
		Frames(1);
		Assert.Contains("Charged attack", EngineHost.GuiTexts);
		NotificationManager.Get().ClearHelp();
		Frames(1);
		Assert.DoesNotContain("Charged attack", EngineHost.GuiTexts);

		GameManager.SetCutSceneInGameState();
		Frames(1);
		Assert.DoesNotContain("Skip the scene", EngineHost.GuiTexts);
		// Pressing Fire1 during the cut scene is what reveals the skip hint.
		Press("Fire1");
		Assert.True(NotificationManager.Get().IsCutSceneHelpVisible());
		Assert.Contains("Skip the scene", EngineHost.GuiTexts);
		Frames(130);
		Assert.DoesNotContain("Skip the scene", EngineHost.GuiTexts);
	}

	[Fact]
	public void ZoneTitleIsPostedOncePerEntry()
	{
		StartLevel();
		Zone("zephyrIsland", new Vector3(100, 0, 0));
		Zone("eagleIsland", new Vector3(200, 0, 0));
		Walk(new Vector3(100, 0, 0));
		Assert.Contains("Zephyr Island", EngineHost.GuiTexts);
		// The flag is removed while the hero stays inside. It is neither posted again nor
		// rewritten until the zone is left and re-entered.
		SaveData.story.Remove("zephyrIslandVisited");
		Frames(10 * 60);
		Assert.DoesNotContain("Zephyr Island", EngineHost.GuiTexts);
		Assert.False(SaveData.story.ContainsKey("zephyrIslandVisited"));
		Walk(new Vector3(200, 0, 0));
		Assert.Contains("Eagle Island", EngineHost.GuiTexts);
		Walk(new Vector3(100, 0, 0));
		Assert.Contains("Zephyr Island", EngineHost.GuiTexts);
		Assert.True(SaveData.story.ContainsKey("zephyrIslandVisited"));
	}
}
