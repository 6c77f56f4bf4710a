/*
 * Tests the map. MapFloor objects under the level form the floors of the link menu's map, MapPoint
 * triggers name places, and the MapCamera sits above the spawn and survives a level change.
 * Finding the map is simulated by writing found to the zephyrIslandMap story key.
 */
using UnityEngine;
using Xunit;

public class J19MapTests : GameTest
{
	/// <summary>
	/// Parents the point to the object named after the level, which EnterLevel's ground is, and
	/// places it 20 from the hero's spawn.
	/// </summary>
	static GameObject MapPoint(string level, Vector3 position)
	{
		GameObject point = new GameObject("guildPoint");
		point.tag = "MapPoint";
		point.AddComponent<BoxCollider>().isTrigger = true;
		point.AddComponent<MapPoint>().nameKey = "thiefGuild";
		point.transform.parent = GameObject.Find(level).transform;
		point.transform.position = position;
		return point;
	}

	[Fact]
	public void TheLinkMenuShowsTheMapOnceItIsFound()
	{
		J17DayNightTests.EnterLevel("zephyrIsland", level => {
			foreach (string floor in new string[] { "dungeon", "zephyrIsland" }) {
				GameObject mapFloor = new GameObject(floor);
				mapFloor.tag = "MapFloor";
				mapFloor.transform.parent = level.transform;
				mapFloor.transform.position = new Vector3(0f, floor == "dungeon" ? -5f : 5f, 0f);
			}
		});
		SaveData.story["linkFound"] = string.Empty;
		MapPoint("zephyrIsland", new Vector3(320f, 0f, 0f));
		Frames(110);
		Press("Inventory");
		Assert.True(EngineHost.Click("Maps"));
		Frames(1);
		Assert.Contains("Zephyr Island", EngineHost.GuiTexts);
		Assert.Contains("You do not have the map of this place", EngineHost.GuiTexts);
		Assert.DoesNotContain("Thieves' Guild", EngineHost.GuiTexts);

		// Once the map is found, place names show and the first floor listed is the dungeon.
		// Weapon Menu moves to the Zephyr Island floor, where the guild is not listed.
		SaveData.story["zephyrIslandMap"] = "found";
		Frames(1);
		Assert.DoesNotContain("You do not have the map of this place", EngineHost.GuiTexts);
		Assert.Contains("Thieves' Guild", EngineHost.GuiTexts);
		Assert.Contains("Floor Dungeon", EngineHost.GuiTexts);
		Press("Weapon Menu");
		Assert.Contains("Floor Zephyr Island", EngineHost.GuiTexts);
		Assert.DoesNotContain("Thieves' Guild", EngineHost.GuiTexts);
		Camera map = HUDManager.Get().GetComponent<MapCamera>().GetCamera();
		// The map camera stands 1000 above the hero's spawn at (300, 0, 0).
		Assert.Equal(new Vector3(300f, 1000f, 0f), map.transform.position);

		Press("Inventory");
		StoryManager.Get().LoadLevel("eagleIsland");
		while (GameManager.GetGameState() != GameManager.GameState.Running) Frames(1);
		// After the level change the same camera object still exists and is returned again.
		Assert.True(map);
		Assert.Same(map, HUDManager.Get().GetComponent<MapCamera>().GetCamera());
	}

	[Fact]
	public void MapPointsAnswerTheHeroAndShowTheirParticlesOnceTheMapIsFound()
	{
		GameObject hero = J17DayNightTests.EnterLevel("zephyrIsland");
		GameObject point = MapPoint("zephyrIsland", new Vector3(320f, 0f, 0f));
		Frames(110);
		ParticleSystem particles = GameObject.Find("zephyrIslandDynamic").GetComponentInChildren<ParticleSystem>();
		// The point's particles, found under zephyrIslandDynamic, emit nothing until the map is
		// found and 10 after.
		Assert.Equal(0f, particles.emissionRate);

		// Standing on the point shows its name even before the map is found.
		hero.transform.position = point.transform.position;
		Frames(2);
		Assert.Contains("Thieves' Guild", EngineHost.GuiTexts);
		SaveData.story["zephyrIslandMap"] = "found";
		Frames(1);
		Assert.Equal(10f, particles.emissionRate);
	}
}
