/*
 * Drives level mechanics through the running game. Each test sets a scene-loading hook that builds
 * an eagleIsland level from a ground box and a spawn point, then lets the test's fill callback add
 * doors, switches, lasers, platforms, lava, a safe zone or a crate. Input goes in through
 * EngineHost axes and presses, and time advances with Frames. Assertions read hero state, save
 * data and object positions. Play must run before any hero lookup, since the hero is searched for
 * by tag only after the level load and its 90 frames. Two tests reload the level to check that a
 * change outlives it.
 */
using UnityEngine;
using Xunit;

// J15: mechanics in a level, with the hero spawned where the level's spawn point is.
public class J15MechanicsTests : GameTest
{
	/// <summary>
	/// Holds the current test's level builder. The scene hook reads this field at load time, so a
	/// later reload of eagleIsland runs the same builder again and builds fresh objects.
	/// </summary>
	System.Action<GameObject> fill;

	/// <summary>
	/// Position is set after parenting, so pos is a world position whatever the parent's transform.
	/// Trigger boxes sense the hero without blocking him; solid ones act as ground, walls or
	/// bodies.
	/// </summary>
	static GameObject Box(string name, GameObject parent, Vector3 pos, Vector3 size, bool trigger, string tag = null)
	{
		GameObject g = new GameObject(name);
		if (tag != null) g.tag = tag;
		g.transform.parent = parent.transform;
		g.transform.position = pos;
		BoxCollider b = g.AddComponent<BoxCollider>();
		b.size = size;
		b.isTrigger = trigger;
		return g;
	}

	static GameObject SwitchAt(GameObject level, Vector3 pos)
	{
		// A 1×2×1 trigger tagged Switch. The switch object itself is returned so callers can add
		// it to a mechanism's switches list.
		GameObject sw = Box("switch", level, pos, new Vector3(1, 2, 1), true, "Switch");
		sw.AddComponent<Switch>();
		return sw;
	}

	void Play(System.Action<GameObject> f)
	{
		fill = f;
		// The hook runs for every scene. The game's own FillScene comes first, and only
		// eagleIsland gets the test level: spawn at the origin and a 100×100 ground whose top face
		// is at y = 0 (centre -0.5, height 1).
		EngineHost.SceneLoading = scene => {
			Program.FillScene(scene);
			if (scene != "eagleIsland") return;
			GameObject level = new GameObject("eagleIsland");
			GameObject spawn = new GameObject("spawn");
			spawn.tag = "PlayerSpawn";
			spawn.transform.parent = level.transform;
			Box("ground", level, new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100), false);
			fill(level);
		};
		// The title menu is loaded and given two frames before StoryManager loads eagleIsland. The
		// 90 frames after that leave time for the load to finish and the hero to land.
		Application.LoadLevel("titleMenu");
		Frames(2);
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
	}

	static GameObject Hero() { return GameObject.FindGameObjectWithTag("Player"); }

	/// <summary>
	/// Holds the axis for the given frames, then releases it and waits two more, so the next
	/// assertion sees the hero after input has stopped.
	/// </summary>
	static void Walk(string axis, float value, int frames)
	{
		EngineHost.SetAxis(axis, value);
		Frames(frames);
		EngineHost.SetAxis(axis, 0);
		Frames(2);
	}

	[Fact]
	public void DoorOpensByItsSwitchOnlyAndStaysOpenAfterAReload()
	{
		Play(level => {
			// The door is a 2×3×1 trigger at z = 5, and its child mesh is a solid slab 0.2 deep.
			// Walking forward from the origin stops short of the slab, which the check z < 4.8
			// expresses.
			GameObject door = Box("door", level, new Vector3(0, 1.5f, 5), new Vector3(2, 3, 1), true, "Door");
			Box("mesh", door, new Vector3(0, 1.5f, 5), new Vector3(2, 3, 0.2f), false).AddComponent<MeshRenderer>();
			// The switch at (2.2, 1, 4.5) lies to the right of the door, within reach after a
			// sideways walk.
			door.AddComponent<Door>().switches.Add(SwitchAt(level, new Vector3(2.2f, 1, 4.5f)));
		});
		Walk("Vertical", 1, 60);
		Assert.True(Hero().transform.position.z < 4.8f);
		Assert.Equal(Action.OpenDoor, Hero().GetComponent<MainCharacterControl>().action);
		// At the closed door Fire1 only plays the locked dialog, and the second press closes it;
		// the door stays shut.
		Press("Fire1");
		Assert.True(MasterManager.Get().GetComponent<DialogPlayer>().IsPlaying());
		Assert.Contains("The door is locked. I need a key.", EngineHost.GuiTexts);
		Press("Fire1");
		Frames(10);
		Assert.False(Object.FindObjectOfType<Door>().IsOpened());

		Walk("Horizontal", 1, 60);
		Assert.Equal(Action.OpenSwitch, Hero().GetComponent<MainCharacterControl>().action);
		Press("Fire1");
		Frames(60);
		Assert.True(Object.FindObjectOfType<Door>().IsOpened());
		// Back left and forward again: the hero must now pass the door plane at z = 5 and end
		// beyond z = 6.
		Walk("Horizontal", -1, 60);
		Walk("Vertical", 1, 80);
		Assert.True(Hero().transform.position.z > 6f, "the hero goes through the open door");

		// Reloading runs the same fill, so a new Door is built. It must come up opened with its
		// mesh moved past x = 2, so the opened state outlives the level's objects.
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
		Door door2 = Object.FindObjectOfType<Door>();
		Assert.True(door2.IsOpened());
		Assert.True(door2.transform.Find("mesh").position.x > 2f);
	}

	[Fact]
	public void LaserHurtsTheHeroUntilAPoweredSwitchTurnsItOff()
	{
		Play(level => {
			// The energy source and its Auto switch share the point (0, 1, -2), behind the hero's
			// start. The laser ahead at z = 3 is tied to the same switch, so powering the source
			// must also turn the laser's renderer off.
			GameObject es = Box("energySource", level, new Vector3(0, 1, -2), new Vector3(2, 2, 2), true, "EnergySource");
			GameObject capsule = new GameObject("capsule");
			capsule.transform.parent = es.transform;
			capsule.AddComponent<SkinnedMeshRenderer>();
			capsule.AddComponent<ParticleSystem>();
			GameObject sw = SwitchAt(level, new Vector3(0, 1, -2));
			sw.GetComponent<Switch>().type = Switch.SwitchType.Auto;
			es.AddComponent<EnergySource>().switches.Add(sw);
			GameObject laser = Box("laser", level, new Vector3(0, 1, 3), new Vector3(4, 2, 0.4f), true);
			laser.AddComponent<BoxCollider>().isTrigger = true;
			GameObject beam = new GameObject("beam");
			beam.transform.parent = laser.transform;
			beam.AddComponent<MeshRenderer>();
			beam.AddComponent<ParticleSystem>();
			laser.AddComponent<Laser>().switches.Add(sw);
		});
		// Life is read after Play, so the baseline excludes anything during spawning. Walking into
		// the beam must cost exactly one point and leave the hero short of z = 3.
		float life = SaveData.hero.life;
		Walk("Vertical", 1, 60);
		Assert.Equal(life - 1, SaveData.hero.life);
		Assert.True(Hero().transform.position.z < 3f);

		// Walking back for 90 frames brings the hero to the energy source behind the spawn.
		Walk("Vertical", -1, 90);
		Assert.Equal(Action.ActivateEnergySource, Hero().GetComponent<MainCharacterControl>().action);
		Press("Fire1");
		Frames(10);
		Assert.True(Object.FindObjectOfType<EnergySource>().isOn);
		Assert.False(Object.FindObjectOfType<Laser>().mr.enabled);
		// With the beam off the hero passes z = 4, and life is still only one point down.
		Walk("Vertical", 1, 120);
		Assert.True(Hero().transform.position.z > 4f);
		Assert.Equal(life - 1, SaveData.hero.life);
	}

	/// <summary>
	/// Builds a path tagged Path from start through (+3, 0, 0) to (+3, 3). The path is stored
	/// either as mesh vertices or as zero-sized trigger children. The child form adds only the
	/// second and third points, the path object itself standing at start. The solid 3×0.5×3
	/// platform starts at the first point.
	/// </summary>
	static GameObject PlatformOnPath(GameObject level, MovingPlatform.PlatformType type, Vector3 start, bool meshPath)
	{
		GameObject path = new GameObject("path") { tag = "Path" };
		path.transform.parent = level.transform;
		path.transform.position = start;
		Vector3[] points = { start, start + new Vector3(3, 0, 0), start + new Vector3(3, 0, 3) };
		if (meshPath) path.AddComponent<MeshFilter>().mesh.vertices = points;
		else for (int i = 1; i < 3; i++) Box("point", path, points[i], Vector3.zero, true);
		GameObject platform = Box("platform", level, start, new Vector3(3, 0.5f, 3), false, "MovingPlatform");
		platform.AddComponent<MovingPlatform>().type = type;
		return platform;
	}

	[Fact]
	public void HeroSwitchesAPlatformOnAndRidesIt()
	{
		Play(level => {
			// The level is inactive while it is built and reactivated at the end, so its
			// components first wake with the spawn, path and switch already in place.
			level.SetActive(false);
			// A spawn at y = 3 puts the hero above the platform top (2 + 0.25) and inside the
			// switch at (0, 3.2, 0), so OpenSwitch is offered without walking.
			level.transform.Find("spawn").position = new Vector3(0, 3, 0);
			GameObject platform = PlatformOnPath(level, MovingPlatform.PlatformType.Loop, new Vector3(0, 2, 0), false);
			platform.GetComponent<MovingPlatform>().switches.Add(SwitchAt(level, new Vector3(0, 3.2f, 0)));
			level.SetActive(true);
		});
		Frames(60);
		Assert.Equal(Action.OpenSwitch, Hero().GetComponent<MainCharacterControl>().action);
		Assert.Equal(0f, Object.FindObjectOfType<MovingPlatform>().transform.position.x);
		Press("Fire1");
		Frames(60);
		Vector3 platform = Object.FindObjectOfType<MovingPlatform>().transform.position;
		Assert.True(platform.x > 2f);
		// After 60 frames the platform is past x = 2 on its first leg. The hero riding it must
		// share its x within 0.3 and stay above y = 2.
		Assert.Equal(platform.x, Hero().transform.position.x, 0.3f);
		Assert.True(Hero().transform.position.y > 2f, "the hero stands on the platform");
	}

	// Path (0,0,0) -> (3,0,0) -> (3,0,3) at 3 m/s; where each kind of platform is after 3 s.
	[Theory]
	[InlineData(MovingPlatform.PlatformType.Loop, false, 1, 1)]
	[InlineData(MovingPlatform.PlatformType.Reverse, false, 3, 0.2f)]
	[InlineData(MovingPlatform.PlatformType.Once, false, 3, 3)]
	[InlineData(MovingPlatform.PlatformType.Once, true, 3, 3)]
	[InlineData(MovingPlatform.PlatformType.Discrete, false, 3, 0)]
	public void PlatformFollowsItsPathByItsKind(MovingPlatform.PlatformType type, bool meshPath, float x, float z)
	{
		// No Play here, so there is no hero, only a bare level. Two frames let the platform start,
		// and a Discrete platform then needs one Switch call to move. For Loop, 3 s at 3 m/s is 9
		// m: the two legs take 6 m, and the remaining 3 m back along the diagonal towards the
		// start end near (0.88, 0.88), within 0.15 of (1, 1). Once must rest at the last point
		// with either path form.
		MovingPlatform platform = PlatformOnPath(new GameObject("level"), type, Vector3.zero, meshPath).GetComponent<MovingPlatform>();
		Frames(2);
		if (type == MovingPlatform.PlatformType.Discrete) platform.Switch();
		Frames(178);
		Assert.Equal(x, platform.transform.position.x, 0.15f);
		Assert.Equal(z, platform.transform.position.z, 0.15f);
	}

	// A lava wave grows towards the hero, a lava fall is a trigger, a lava trigger a body the hero runs into.
	[Theory]
	[InlineData("wave")]
	[InlineData("fall")]
	[InlineData("trigger")]
	public void LavaHurtsTheHero(string kind)
	{
		Play(level => {
			// Only the wave comes from a prefab, placed at z = 6 ahead of the hero. For the other
			// two kinds the Box trigger flag is set only for fall.
			if (kind == "wave") {
				Object.Instantiate(Resources.Load("Prefabs/Items/lavaWave"), new Vector3(0, 0, 6), Quaternion.identity);
				return;
			}
			GameObject lava = Box("lava", level, new Vector3(0, 1, 3), new Vector3(4, 2, 1), kind == "fall");
			if (kind == "fall") lava.AddComponent<LavaFall>();
			else {
				lava.AddComponent<LavaTrigger>();
				// Gravity is off so the solid lava body keeps its place at (0, 1, 3) instead of
				// dropping.
				lava.AddComponent<Rigidbody>().useGravity = false;
			}
		});
		float life = SaveData.hero.life;
		Walk("Vertical", 1, 60);
		Assert.Equal(life - 1, SaveData.hero.life);
		// Only the wave has a life cycle to check: 300 frames later it has sunk below y = -0.5,
		// and after 300 more no LavaWave is left.
		if (kind != "wave") return;
		LavaWave wave = Object.FindObjectOfType<LavaWave>();
		Frames(300);
		Assert.True(wave.transform.position.y < -0.5f, "past its full size the wave sinks");
		Frames(300);
		Assert.Empty(Object.FindObjectsOfType<LavaWave>());
	}

	[Fact]
	public void SafeZoneBringsTheHeroBackToHisLastGround()
	{
		Play(level => {
			// The hero spawns at y = 10 over the 10-high ledge, whose top is at y = 10 and which
			// reaches z = 2. Walking forward drops him off its edge into the SafeZone pit spanning
			// z = 3 to 11.
			level.transform.Find("spawn").position = new Vector3(0, 10, 0);
			Box("ledge", level, new Vector3(0, 5, -3), new Vector3(6, 10, 10), false);
			Box("pit", level, new Vector3(0, 4, 7), new Vector3(6, 8, 8), true).AddComponent<SafeZone>();
		});
		Frames(60);
		Walk("Vertical", 1, 60);
		Frames(180);
		// Being above y = 9.9 and before z = 2 means he is back on the ledge, exactly at the
		// controller's last ground position, with time scale restored to 1.
		Assert.True(Hero().transform.position.y > 9.9f && Hero().transform.position.z < 2f);
		Assert.Equal(Hero().GetComponent<MainCharacterControl>().GetLastGroundPosition(), Hero().transform.position);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void FloatingObjectBobsAroundTheSeaLevelOrItsOwnHeight()
	{
		// No level is needed. The default FloatingObject must bob around y = 0 whatever its start
		// height, while one with zeroAltitude off must stay within 0.5 of its own y = 5.
		GameObject buoy = new GameObject("buoy");
		buoy.transform.position = new Vector3(0, 5, 0);
		buoy.AddComponent<FloatingObject>();
		GameObject boat = new GameObject("boat");
		boat.transform.position = new Vector3(0, 5, 0);
		boat.AddComponent<FloatingObject>().zeroAltitude = false;
		// low and high start outside any expected value, so the first sample sets both. Over 400
		// frames the buoy's extremes must reach between 0.4 and 0.5 on each side of zero.
		float low = 9, high = -9;
		Frames(2);
		for (int i = 0; i < 400; i++) {
			Frames(1);
			low = Mathf.Min(low, buoy.transform.position.y);
			high = Mathf.Max(high, buoy.transform.position.y);
			Assert.InRange(boat.transform.position.y, 4.5f, 5.5f);
		}
		Assert.InRange(low, -0.5f, -0.4f);
		Assert.InRange(high, 0.4f, 0.5f);
	}

	[Fact]
	public void AStoneOnlyChipsACrateAnArrowBreaksItForGood()
	{
		Play(level => {
			// A solid crate tagged Breakable, 6 ahead of the spawn, with minPower 3. A stone hit
			// must leave it standing, and an arrow hit must destroy it.
			GameObject crate = Box("crate", level, new Vector3(0, 1, 6), new Vector3(2, 2, 1), false, "Breakable");
			Breakable b = crate.AddComponent<Breakable>();
			b.minPower = 3;
			b.explosion = (GameObject)Resources.Load("Prefabs/Effects/Particles/Explosion/plankExplosion");
			b.impact = (GameObject)Resources.Load("Prefabs/Effects/Particles/Smoke/impactSmoke");
		});
		Frames(60);
		// Each item is enabled with 5 ammo and made the secondary item. Fire2 is held for 60
		// frames, Fire1 fires while it is held, and then Fire2 is released.
		foreach (ItemName item in new[] { ItemName.Stones, ItemName.Arrow }) {
			SaveData.hero.EnableItem(item);
			SaveData.hero.items[(int)item].ammo = 5;
			SaveData.controls.secondary = item;
			EngineHost.Press("Fire2");
			Frames(60);
			Press("Fire1");
			EngineHost.Release("Fire2");
			Frames(30);
			// The bool cast uses Unity's object-alive test: the crate must still exist after the
			// stone and be gone after the arrow.
			Assert.Equal(item == ItemName.Stones, (bool)GameObject.Find("eagleIsland/crate"));
		}
		// Both effects are spawned under the dynamic object. The save data marks the crate by its
		// path as destroy, and after the reload it is not rebuilt.
		Assert.NotNull(GameObject.Find("dynamic/impactSmoke(Clone)"));
		Assert.NotNull(GameObject.Find("dynamic/plankExplosion(Clone)"));
		Assert.Equal("destroy", SaveData.items["eagleIsland/crate"]);
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
		Assert.Null(GameObject.Find("eagleIsland/crate"));
	}
}
