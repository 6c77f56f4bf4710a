/*
 * Animal behaviour is checked by building levels in code and stepping the game. StartLevel hooks
 * scene loading so that, after the title menu, the named level gets ground, a spawn point and
 * whatever the caller's callback adds, and then it returns the object tagged Player. Each test
 * spawns animal prefabs with Spawn or bare objects with Place, advances with Frames and then
 * asserts on positions, animations, save data and objects found by path. The lava guardian tests
 * also call Place, Spawn and StartLevel.
 */
using System;
using UnityEngine;
using Xunit;

public class J21AnimalTests : GameTest
{
	/// <summary>
	/// The parent is set first and the world position after, so pos is a world position whatever
	/// the parent's transform is. A null parent leaves the object at the scene root.
	/// </summary>
	internal static GameObject Place(string name, Vector3 pos, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.position = pos;
		return go;
	}

	/// <summary>
	/// The clone is made at pos with no rotation and only then moved under parent. Reparenting
	/// through transform.parent keeps its world position, so pos stays where the object appears.
	/// </summary>
	internal static GameObject Spawn(string prefab, Vector3 pos, Transform parent)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab), pos, Quaternion.identity);
		go.transform.parent = parent;
		return go;
	}

	// The main menu, then a level (ground on the hero's side, spawn point, what fill adds) where the hero is spawned.
	internal static GameObject StartLevel(Action<Transform> fill, string level = "home")
	{
		// The hook runs for every scene load, the title menu included. Program.FillScene is
		// applied to each scene, but the extra objects go only to the scene named level, whose
		// root carries the level's name so that children can be found by paths such as "home/...".
		EngineHost.SceneLoading = s => {
			Program.FillScene(s);
			if (s != level) return;
			Transform root = Place(level, Vector3.zero, null).transform;
			// A box centred at y -0.5 with height 1 puts its top at y 0. Centred at z -50 with
			// depth 100, it covers z from -100 to 0 and x from -100 to 100.
			Place("ground", new Vector3(0, -0.5f, -50), root).AddComponent<BoxCollider>().size = new Vector3(200, 1, 100);
			Place("playerSpawn", new Vector3(0, 0, -1), root).tag = "PlayerSpawn";
			fill(root);
		};
		// The title menu is loaded first and given 5 frames before StoryManager loads the level.
		// Then 120 frames pass so that the hero exists before it is looked up by tag.
		Application.LoadLevel("titleMenu");
		Frames(5);
		StoryManager.Get().LoadLevel(level);
		Frames(120);
		return GameObject.FindGameObjectWithTag("Player");
	}

	/// <summary>
	/// Distance in the horizontal x-z plane, with height ignored: (3, 9, 4) against the origin
	/// gives 5.
	/// </summary>
	static float Flat(Vector3 a, Vector3 b) { return new Vector2(a.x - b.x, a.z - b.z).magnitude; }

	[Fact]
	public void AnimalsFlySwimAndGrazeAroundTheirPlacesNearTheHero()
	{
		// These are set inside the fill callback, which runs during the level load, so they are
		// only non-null after StartLevel returns.
		GameObject butterfly = null, eagle = null, seagull = null, koi = null, orca = null, sheep = null, manta = null;
		GameObject hero = StartLevel(home => {
			butterfly = Spawn("Prefabs/Animals/butterfly", new Vector3(0, 1.5f, 0), home);
			eagle = Spawn("Prefabs/Animals/eagle", new Vector3(0, 30, 0), home);
			seagull = Spawn("Prefabs/Animals/seagull", new Vector3(0, 10, 0), home);
			koi = Spawn("Prefabs/Animals/koi", new Vector3(10, 0, 10), home);
			orca = Spawn("Prefabs/Animals/orca", new Vector3(20, 0, 40), home);
			sheep = Spawn("Prefabs/Animals/sheep", new Vector3(-4, 0, -4), home);
			manta = Spawn("Prefabs/Animals/manta", new Vector3(0, 0, 60), home);
			Place("crowdMan", new Vector3(6, 0, -6), home).AddComponent<Crowd>();
			// The body is found through the path "home/crowdMan", which resolves because the root
			// is named after the level and crowdMan was just placed under it.
			Place("body", new Vector3(6, 0, -6), GameObject.Find("home/crowdMan").transform).AddComponent<MeshRenderer>();
		});
		// Spawning the sheep must have created an object named after its clone plus "Target" under
		// "homeDynamic".
		Assert.NotNull(GameObject.Find("homeDynamic/sheep(Clone)Target"));
		// The start values lie beyond any expected height, so the first frame's koi and orca
		// heights replace them.
		float orcaTop = -10, koiTop = -10, koiBottom = 10;
		Vector3 sheepStart = sheep.transform.position;
		bool sheepRan = false, mantaSplashed = false;
		// Over 600 frames the loop keeps the highest and lowest heights reached and records
		// whether a manta splash or the sheep's run-jump was ever seen. On every frame it also
		// requires the butterfly to stay more than 1.5 from a point one unit above the hero.
		for (int i = 0; i < 600; i++) {
			Frames(1);
			orcaTop = Mathf.Max(orcaTop, orca.transform.position.y);
			koiTop = Mathf.Max(koiTop, koi.transform.position.y);
			koiBottom = Mathf.Min(koiBottom, koi.transform.position.y);
			mantaSplashed |= GameObject.Find("dynamic/mantaWaterSplashDroplets(Clone)") != null;
			sheepRan |= sheep.GetComponentInChildren<Animation>().IsPlaying("sheep_002_runJump_1_20");
			Assert.True(Vector3.Distance(butterfly.transform.position, hero.transform.position + Vector3.up) > 1.5f);
		}
		// End checks: each animal is still near where it was spawned, the eagle is above 20 and
		// the seagull above 5, the koi has been both below -0.4 and above 0, the orca has risen
		// above 1, and the sheep has run and moved more than 1 from its start.
		Assert.True(Vector3.Distance(butterfly.transform.position, new Vector3(0, 1.5f, 0)) < 4f);
		Assert.True(Flat(eagle.transform.position, Vector3.zero) < 40f && eagle.transform.position.y > 20f);
		Assert.True(Flat(seagull.transform.position, Vector3.zero) < 20f && seagull.transform.position.y > 5f);
		Assert.True(Flat(koi.transform.position, new Vector3(10, 0, 10)) < 15f);
		Assert.True(koiBottom < -0.4f && koiTop > 0f);
		Assert.True(Flat(orca.transform.position, new Vector3(20, 0, 40)) < 80f && orcaTop > 1f);
		Assert.True(sheepRan && Flat(sheep.transform.position, sheepStart) > 1f);
		Assert.True(mantaSplashed && manta.transform.position.y == 0f);
		// A water trail clone must hang from a transform named wing5_l, and the crowd body's torso
		// colour must have more blue than red.
		Assert.Equal("wing5_l", GameObject.Find("waterTrail(Clone)").transform.parent.name);
		Material crowd = GameObject.Find("home/crowdMan/body").renderer.material;
		Assert.True(crowd.GetColor("_ColorTorso").b > crowd.GetColor("_ColorTorso").r);
	}

	[Fact]
	public void TheSittingEagleStaresThenEjectsTheHeroWhoComesTooClose()
	{
		GameObject eagle = null;
		// The eagle is at x 5 and the spawn point at x 0 on the same z, so a forward.x below -0.95
		// means it faces the hero along -x.
		GameObject hero = StartLevel(home => eagle = Spawn("Prefabs/Animals/sittingEagle", new Vector3(5, 0, -1), home));
		Animation anim = eagle.GetComponentInChildren<Animation>();
		Assert.True(anim.IsPlaying("eagle_006_stare_1_10") || anim.IsPlaying("eagle_002_unfoldWings_1_60"));
		Assert.True(eagle.transform.forward.x < -0.95f);
		// Moving the hero to x 3.5 leaves 1.5 units to the eagle. Two frames later the attack
		// animation, the hero's Eject state and a hit burst are expected, and 30 frames after that
		// the hero must be back below x 3, pushed away from the eagle.
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(3.5f, 0, -1));
		Frames(2);
		Assert.True(anim.IsPlaying("eagle_007_attack_1_20"));
		Assert.Equal(MainCharacterControl.State.Eject, hero.GetComponent<MainCharacterControl>().GetState());
		Assert.NotNull(GameObject.Find("dynamic/hitBurst(Clone)"));
		Frames(30);
		Assert.True(hero.transform.position.x < 3f);
	}

	[Fact]
	public void AnOrcaLeapingNearTheHeroSlowsTimeAndSplashes()
	{
		StartLevel(home => { });
		// The orca is spawned after the level has loaded, at z 5, which is 6 units from the hero's
		// spawn point at z -1.
		GameObject orca = Spawn("Prefabs/Animals/orca", new Vector3(0, 0, 5), GameObject.Find("home").transform);
		float slowest = 1f;
		bool splashed = false;
		for (int i = 0; i < 300; i++) {
			Frames(1);
			// The lowest time scale over 300 frames is kept, and the assert message prints it
			// together with the splash flag.
			slowest = Mathf.Min(slowest, Time.timeScale);
			splashed |= GameObject.Find("dynamic/waterSplash(Clone)") != null;
		}
		Assert.True(slowest < 0.35f && splashed, slowest + " " + splashed);
		// Both the orca and the object named "orca(Clone)Target" are moved 200 units away. After
		// 300 frames the time scale must be back above 0.95.
		orca.transform.position = new Vector3(0, 0, 200);
		GameObject.Find("orca(Clone)Target").transform.position = new Vector3(0, 0, 200);
		Frames(300);
		Assert.True(Time.timeScale > 0.95f, "ts " + Time.timeScale);
	}

	// A wild turtle, ill, as a beach would hold it: a fruit cures it once (dialog, reward, record), then it sinks away.
	[Fact]
	public void AFruitCuresAnIllAnimalWhichGivesItsRewardAndDialogOnce()
	{
		GameObject turtle = null;
		GameObject hero = StartLevel(home => {
			turtle = Place("wildTurtle", new Vector3(0, 0, 8), home);
			turtle.tag = "Animal";
			IllAnimal ill = turtle.AddComponent<IllAnimal>();
			ill.isIll = true;
			ill.animalName = "turtle";
			turtle.AddComponent<WildTurtleControl>();
			turtle.AddComponent<AudioSource>();
			Place("shell", new Vector3(0, 1, 8), turtle.transform).AddComponent<BoxCollider>();
			Place("body", new Vector3(0, 0.5f, 8), turtle.transform).AddComponent<SkinnedMeshRenderer>();
		});
		// Money is read before any fruit lands so that the reward can be checked as a difference.
		int money = SaveData.hero.money;
		string line = MasterManager.Get().globalLocalization.GetLine("turtleLine");
		// Two fruits are thrown. Each must leave money at exactly +10, the turtle count at 1 and
		// the cure record in place, while the dialog line appears only after the first, so a
		// second cure gives nothing more.
		for (int shot = 1; shot <= 2; shot++) {
			// Each fruit is launched one unit above the hero at 20 along +z, toward the turtle at
			// z 8, with the hero as its origin.
			GameObject fruit = Spawn("Prefabs/Items/regenFruitProjectile", hero.transform.position + Vector3.up, null);
			fruit.GetComponent<Projectile>().v0 = new Vector3(0, 0, 20);
			fruit.GetComponent<Projectile>().range = 30;
			fruit.GetComponent<Projectile>().origin = hero;
			Frames(40);
			Assert.Equal(money + 10, SaveData.hero.money);
			Assert.Equal(1, SaveData.animals["turtle"]);
			Assert.Equal("cured", SaveData.items["home/wildTurtle"]);
			Assert.False(turtle.GetComponent<IllAnimal>().isIll);
			Assert.Equal(shot == 1, System.Linq.Enumerable.Contains(EngineHost.GuiTexts, line));
			// Fire1 is pressed after each shot, before the next fruit.
			Press("Fire1");
		}
		// After 400 frames the turtle object must be destroyed; a destroyed Unity object converts
		// to false.
		Frames(400);
		Assert.False(turtle);
	}

	[Fact]
	public void ACuredAnimalStaysCuredWhenItsLevelComesBack()
	{
		// The cure record is keyed by level and object path, so a "beach" root with a "wildTurtle"
		// child matches it.
		SaveData.items.Add("beach/wildTurtle", "cured");
		GameObject turtle = Place("wildTurtle", Vector3.zero, Place("beach", Vector3.zero, null).transform);
		// The object is inactive while IllAnimal is added and set ill, so its startup runs only on
		// SetActive(true) with isIll already true. One frame later the saved record must have
		// cleared it, even though animalName differs.
		turtle.SetActive(false);
		IllAnimal ill = turtle.AddComponent<IllAnimal>();
		ill.isIll = true;
		ill.animalName = "koi";
		Place("body", Vector3.zero, turtle.transform).AddComponent<SkinnedMeshRenderer>();
		turtle.SetActive(true);
		Frames(1);
		Assert.False(ill.isIll);
	}

	// A boat as its scene holds it, with the scene's camera: it turns to the camera's heading and speeds up on Vertical, more with Jump.
	[Fact]
	public void TheBoatFollowsTheCameraHeadingAndSpeedsUpWithJump()
	{
		GameObject cam = Place("mainCamera", Vector3.zero, null);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		// A yaw of 90 points the camera's heading along +x, and the 20 degree pitch tilts it down.
		cam.transform.rotation = Quaternion.Euler(20, 90, 0);
		GameObject boat = Spawn("Prefabs/Animals/boat", Vector3.zero, null);
		Frames(60);
		// With no input for 60 frames the boat must not move at all.
		Assert.True(boat.transform.position == Vector3.zero);
		EngineHost.SetAxis("Vertical", 1);
		Frames(60);
		// With Vertical at 1 for 60 frames the boat must go more than 5 along x, stay within 1 of
		// z 0 and stay at height 0. Jump must then add more than 20 along x over the next 60
		// frames.
		float slow = boat.transform.position.x;
		Assert.True(slow > 5f && Mathf.Abs(boat.transform.position.z) < 1f && boat.transform.position.y == 0f);
		EngineHost.Press("Jump");
		Frames(60);
		Assert.True(boat.transform.position.x - slow > 20f);
		Assert.Equal(12f, boat.transform.Find("wakeParticles").particleSystem.emissionRate);
	}

	// A sheep grazing where its last step was counted (its level's origin), far from the hero: the first path it picks is walked, not dropped as stuck.
	[Fact]
	public void AGrazingSheepWalksTheFirstPathItPicks()
	{
		// The field covers x and z from -50 to 50 with its top at y 0. The hero is then moved to z
		// -60, off its far edge.
		GameObject hero = StartLevel(home => Place("field", new Vector3(0, -0.5f, 0), home).AddComponent<BoxCollider>().size = new Vector3(100, 1, 100));
		hero.GetComponent<MainCharacterControl>().SetPosition(new Vector3(0, 0, -60));
		GameObject sheep = Spawn("Prefabs/Animals/sheep", Vector3.zero, GameObject.Find("home").transform);
		// This waits up to 6000 frames for the sheep to leave the origin by any amount, then 40
		// more, after which it must be more than 1.5 away horizontally.
		for (int i = 0; i < 6000 && sheep.transform.position == Vector3.zero; i++)
			Frames(1);
		Frames(40);
		Assert.True(Flat(sheep.transform.position, Vector3.zero) > 1.5f);
	}
}
