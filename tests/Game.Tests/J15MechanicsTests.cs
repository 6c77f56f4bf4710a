using UnityEngine;
using Xunit;

// J15: mechanics in a level, with the hero spawned where the level's spawn point is.
public class J15MechanicsTests : GameTest
{
	System.Action<GameObject> fill;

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
		GameObject sw = Box("switch", level, pos, new Vector3(1, 2, 1), true, "Switch");
		sw.AddComponent<Switch>();
		return sw;
	}

	void Play(System.Action<GameObject> f)
	{
		fill = f;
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
		Application.LoadLevel("titleMenu");
		Frames(2);
		StoryManager.Get().LoadLevel("eagleIsland");
		Frames(90);
	}

	static GameObject Hero() { return GameObject.FindGameObjectWithTag("Player"); }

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
			GameObject door = Box("door", level, new Vector3(0, 1.5f, 5), new Vector3(2, 3, 1), true, "Door");
			Box("mesh", door, new Vector3(0, 1.5f, 5), new Vector3(2, 3, 0.2f), false).AddComponent<MeshRenderer>();
			door.AddComponent<Door>().switches.Add(SwitchAt(level, new Vector3(2.2f, 1, 4.5f)));
		});
		Walk("Vertical", 1, 60);
		Assert.True(Hero().transform.position.z < 4.8f);
		Assert.Equal(Action.OpenDoor, Hero().GetComponent<MainCharacterControl>().action);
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
		Walk("Horizontal", -1, 60);
		Walk("Vertical", 1, 80);
		Assert.True(Hero().transform.position.z > 6f, "the hero goes through the open door");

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
		float life = SaveData.hero.life;
		Walk("Vertical", 1, 60);
		Assert.Equal(life - 1, SaveData.hero.life);
		Assert.True(Hero().transform.position.z < 3f);

		Walk("Vertical", -1, 90);
		Assert.Equal(Action.ActivateEnergySource, Hero().GetComponent<MainCharacterControl>().action);
		Press("Fire1");
		Frames(10);
		Assert.True(Object.FindObjectOfType<EnergySource>().isOn);
		Assert.False(Object.FindObjectOfType<Laser>().mr.enabled);
		Walk("Vertical", 1, 120);
		Assert.True(Hero().transform.position.z > 4f);
		Assert.Equal(life - 1, SaveData.hero.life);
	}
}
