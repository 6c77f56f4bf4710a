using UnityEngine;
using System.Linq;
using Xunit;

// J16: pickups in a level, with the hero spawned where the level's spawn point is.
public class J16PickupTests : GameTest
{
	/// <summary>
	/// Instantiates a Resources prefab and parents it under the level root, so it can be found by
	/// path as "level/name(Clone)", as the reload check does.
	/// </summary>
	static GameObject Place(GameObject level, string prefab, Vector3 pos)
	{
		GameObject g = (GameObject)Object.Instantiate(Resources.Load(prefab), pos, Quaternion.identity);
		g.transform.parent = level.transform;
		return g;
	}

	/// <summary>
	/// Builds a collectible by hand: a trigger sphere with a child mesh renderer. The fields are
	/// set right after AddComponent, so the level root must still be inactive when this is called.
	/// </summary>
	static GameObject Collectible(GameObject level, string name, CollectibleItem.CollectibleType type, int money, Vector3 pos)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = level.transform;
		g.transform.position = pos;
		g.AddComponent<SphereCollider>().isTrigger = true;
		new GameObject("mesh").AddComponent<MeshRenderer>().transform.parent = g.transform;
		CollectibleItem c = g.AddComponent<CollectibleItem>();
		c.nameItem = name;
		c.type = type;
		c.money = money;
		return g;
	}

	// A level's root, inactive until filled, with a spawn point and ground.
	static GameObject LevelRoot(string name)
	{
		GameObject level = new GameObject(name);
		// The root stays inactive so components added while filling it don't wake up before their
		// fields are set. Unity defers their Awake until activation.
		level.SetActive(false);
		new GameObject("spawn") { tag = "PlayerSpawn" }.transform.parent = level.transform;
		GameObject ground = new GameObject("ground");
		ground.transform.parent = level.transform;
		// The ground is 100 by 100 and 1 thick, centred at y = -0.5, so its top is at y = 0 where
		// the spawn point sits.
		ground.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
		ground.transform.position = new Vector3(0, -0.5f, 0);
		return level;
	}

	/// <summary>
	/// Scene-loading hook. Every scene still gets FillScene, and only eagleIsland gets the arrows
	/// (z=2), the flower (z=4) and the painting (z=6) in a row ahead of the spawn.
	/// </summary>
	static void Level(string scene)
	{
		Program.FillScene(scene);
		if (scene != "eagleIsland") return;
		GameObject level = LevelRoot("eagleIsland");
		Place(level, "Prefabs/Items/arrows", new Vector3(0, 0.2f, 2));
		Collectible(level, "blueFlower", CollectibleItem.CollectibleType.Flower, 5, new Vector3(0, 0.5f, 4));
		Collectible(level, "guildPainting", CollectibleItem.CollectibleType.Painting, 100, new Vector3(0, 0.5f, 6));
		// Activated last, after every field is set.
		level.SetActive(true);
	}

	/// <summary>
	/// Walks forward until the dialog line appears, then releases the axis, confirms with Fire1 and
	/// lets 5 frames pass.
	/// </summary>
	static void WalkToDialog(string line)
	{
		EngineHost.SetAxis("Vertical", 1);
		// The 120-frame bound makes a missed pickup fail the assertion below instead of hanging
		// the test.
		for (int i = 0; i < 120 && !EngineHost.GuiTexts.Contains(line); i++) Frames(1);
		EngineHost.SetAxis("Vertical", 0);
		Assert.Contains(line, EngineHost.GuiTexts);
		Press("Fire1");
		Frames(5);
	}

	[Fact]
	public void HeroPicksArrowsAFlowerAndAPaintingOnceEach()
	{
		EngineHost.SceneLoading = Level;
		Application.LoadLevel("titleMenu");
		Frames(2);
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
		// Baseline taken after the level has loaded, so only the pickups count.
		int money = SaveData.hero.money;

		WalkToDialog("Arrows.");
		Assert.Equal(5, SaveData.hero.items[2].ammo);
		Transform taken = GameObject.Find("dynamic/takenItem(Clone)/takenMesh").transform;
		Assert.NotNull(taken.GetComponent<MeshRenderer>());
		Assert.Null(taken.GetComponentInChildren<Collider>());
		Assert.True(taken.position.y > GameObject.FindGameObjectWithTag("Player").transform.position.y + 1f, "shown above the hero");
		Assert.Contains("Arrows", EngineHost.GuiTexts);
		WalkToDialog("A blue flower for my collection.");
		Assert.Equal(1, SaveData.flowers["blueFlower"]);
		WalkToDialog("A painting of the guild! It is worth a lot.");
		Assert.Equal("collected", SaveData.paintings["guildPainting"]);
		// 5 from the flower plus 100 from the painting gives 105.
		Assert.Equal(money + 105, SaveData.hero.money);
		Assert.Contains("Money +100", string.Join("|", EngineHost.GuiTexts));

		// After a reload, nothing picked is back, and walking the same 120 frames changes neither
		// the ammo nor the money.
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
		Assert.Null(GameObject.Find("eagleIsland/arrows(Clone)"));
		Assert.Empty(Object.FindObjectsOfType<CollectibleItem>());
		EngineHost.SetAxis("Vertical", 1);
		Frames(120);
		Assert.Equal(5, SaveData.hero.items[2].ammo);
		Assert.Equal(money + 105, SaveData.hero.money);
	}

	[Fact]
	public void LinkBringsRenoToHisFrameAndAPickedMapShowsItsName()
	{
		EngineHost.SceneLoading = scene => {
			Program.FillScene(scene);
			if (scene != "zephyrIsland") return;
			// The parent must exist before the level fills, since reno and aeronef are looked up
			// under it.
			new GameObject("zephyrIslandGenerated");
			GameObject level = LevelRoot("zephyrIsland");
			Place(level, "Prefabs/Items/captainKey", new Vector3(0, 0.5f, 2)).GetComponent<PickableItem>().nameItem = "link";
			Place(level, "Prefabs/Items/captainKey", new Vector3(0, 0.5f, 5)).GetComponent<PickableItem>().nameItem = "map_aqualums";
			foreach (string frame in new[] { "frame_reno", "frame_aeronef" }) {
				GameObject f = new GameObject(frame);
				f.transform.parent = level.transform;
				// The x position comes from the name length: "frame_reno" (10) gives x = 0 and
				// "frame_aeronef" (13) gives x = 3.
				f.transform.position = new Vector3(frame.Length - 10, 0, 9);
			}
			level.SetActive(true);
		};
		Application.LoadLevel("titleMenu");
		Frames(2);
		// Starts from an empty save with only this story flag set.
		SaveData.Clear();
		SaveData.story["scene005_heroSleepsSeen"] = "Seen";
		StoryManager.Get().LoadLevel("zephyrIsland");
		Frames(90);

		WalkToDialog("My Link! I can read my missions and maps.");
		Assert.Equal(1, SaveData.inventory["link"]);
		Assert.Equal(GameObject.Find("zephyrIsland/frame_reno").transform.position, GameObject.Find("zephyrIslandGenerated/reno(Clone)").transform.position);
		Assert.NotNull(GameObject.Find("zephyrIslandGenerated/aeronef(Clone)"));
		WalkToDialog("The map of Aqualums.");
		Assert.Contains("Map of Aqualums", EngineHost.GuiTexts);
		MainCharacterControl hero = GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>();
		EngineHost.SetAxis("Vertical", 1);
		// Bounded walk until there is someone to speak to.
		for (int i = 0; i < 120 && hero.action != Action.Speak; i++) Frames(1);
		EngineHost.SetAxis("Vertical", 0);
		Press("Fire1");
		Assert.Contains("Hi! Get on the airship, we are off to Eagle Island.", EngineHost.GuiTexts);
	}

	[Fact]
	public void KeyedChestOpensOnlyOnceItsKeyIsFoundAndDropsItsLoot()
	{
		EngineHost.SceneLoading = scene => {
			Program.FillScene(scene);
			if (scene != "eagleIsland") return;
			GameObject level = LevelRoot("eagleIsland");
			// The key lies behind the spawn (z = -3) and the chest ahead (z = 4), so the hero
			// reaches the chest first without the key.
			Place(level, "Prefabs/Items/captainKey", new Vector3(0, 0.5f, -3)).GetComponent<PickableItem>().nameItem = "robotKey";
			GameObject chest = new GameObject("chest");
			chest.transform.parent = level.transform;
			chest.transform.position = new Vector3(0, 0.5f, 4);
			chest.AddComponent<BoxCollider>();
			GameObject zone = new GameObject("zone") { tag = "Chest" };
			zone.transform.parent = chest.transform;
			zone.transform.position = new Vector3(0, 0.5f, 4);
			BoxCollider z = zone.AddComponent<BoxCollider>();
			// A trigger zone of 2 by 2 by 3 around the chest puts the hero in the OpenChest
			// action.
			z.size = new Vector3(2, 2, 3);
			z.isTrigger = true;
			new GameObject("lid").AddComponent<Animation>().transform.parent = chest.transform;
			chest.transform.Find("lid").GetComponent<Animation>().clips = "open 0.5";
			Chest c = chest.AddComponent<Chest>();
			c.loot = "blueMagnetite";
			c.key = "robotKey";
			c.anim = "open";
			level.SetActive(true);
		};
		Application.LoadLevel("titleMenu");
		Frames(2);
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
		int money = SaveData.hero.money;
		Chest chest = Object.FindObjectOfType<Chest>();
		EngineHost.SetAxis("Vertical", 1);
		Frames(60);
		EngineHost.SetAxis("Vertical", 0);
		Frames(2);
		Assert.Equal(Action.OpenChest, GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>().action);
		Press("Fire1");
		Frames(90);
		// Without the key the chest stays shut.
		Assert.False(chest.IsOpened());

		EngineHost.SetAxis("Vertical", -1);
		// Backs up for at most 200 frames until the key is in the inventory.
		for (int i = 0; i < 200 && !SaveData.inventory.ContainsKey("robotKey"); i++) Frames(1);
		EngineHost.SetAxis("Vertical", 0);
		Frames(2);
		Assert.Contains("A robot key.", EngineHost.GuiTexts);
		Press("Fire1");
		EngineHost.SetAxis("Vertical", 1);
		Frames(120);
		EngineHost.SetAxis("Vertical", 0);
		Frames(2);
		Press("Fire1");
		Frames(90);
		Assert.Contains("Blue magnetite! It's worth 10.", EngineHost.GuiTexts);
		Assert.True(chest.IsOpened());
		// The blue magnetite loot is worth 10.
		Assert.Equal(money + 10, SaveData.hero.money);
		// An opened chest is saved under its "level/object" path.
		Assert.Equal("opened", SaveData.items["eagleIsland/chest"]);
	}

	[Fact]
	public void DropsAreThrownNearbyArrowsAndBombsOnlyOnceTheHeroHasThemAndAreNotSaved()
	{
		BoxCollider ground = new GameObject("ground").AddComponent<BoxCollider>();
		// Centred at y = -0.5, so the top is at y = 0.
		ground.center = new Vector3(0, -0.5f, 0);
		ground.size = new Vector3(100, 1, 100);
		// Pass 0 runs before the hero has arrows and bombs, and pass 1 runs after they are enabled
		// at the end of pass 0.
		for (int pass = 0; pass < 2; pass++) {
			for (int i = 0; i < 30; i++) Utils.GenerateItem(Vector3.zero);
			Frames(120);
			PickableItem[] drops = Object.FindObjectsOfType<PickableItem>();
			string[] names = drops.Select(d => d.nameItem).Distinct().OrderBy(n => n).ToArray();
			Assert.Equal(pass == 0 ? new[] { "apple", "magnetite" } : new[] { "apple", "arrows", "bomb", "magnetite" }, names);
			// Drops never record their destruction, so they are not saved.
			Assert.All(drops, d => Assert.False(d.registerDestruction));
			// Thrown away from the origin, but no farther than 3.
			Assert.All(drops, d => Assert.InRange(d.transform.position.magnitude, 0.1f, 3f));
			foreach (PickableItem d in drops) Object.Destroy(d.gameObject);
			SaveData.hero.EnableItem(ItemName.Arrow);
			SaveData.hero.EnableItem(ItemName.Bomb);
		}
	}
}
