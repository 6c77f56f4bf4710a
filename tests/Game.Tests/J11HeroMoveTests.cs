using UnityEngine;
using Xunit;

public class J11HeroMoveTests : GameTest
{
	// A level as StoryManager fills it: the master manager loads it, places the main camera and the hero on a floor at the spawn point (extra adds to the level).
	internal static MainCharacterControl SpawnHero(System.Action extra = null)
	{
		// The hook fills only the "thiefGuild" scene, and other scenes loaded during a test are
		// left alone. It is set before LoadLevel so the floor and spawn point exist when the
		// managers look for them.
		EngineHost.SceneLoading = scene => {
			if (scene != "thiefGuild") return;
			// BoxCollider.size gives full extents around the position, so this floor's top face is
			// at y = -0.5 + 1/2 = 0. That is the height the tests expect the hero to stand at.
			Box("floor", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
			new GameObject("spawn").tag = "PlayerSpawn";
			if (extra != null) extra();
		};
		Application.LoadLevel("thiefGuild");
		Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		// The Player lookup comes after these frames so that the managers have had time to spawn
		// the hero.
		Frames(150);
		return GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>();
	}

	/// <summary>
	/// Builds a collider with no renderer. Size is the full box, centred on the position.
	/// </summary>
	internal static GameObject Box(string name, Vector3 position, Vector3 size, string tag = null, bool trigger = false)
	{
		GameObject go = new GameObject(name);
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		go.transform.position = position;
		if (tag != null) go.tag = tag;
		return go;
	}

	// A sea over a deep floor in front of the hero: the Water trigger's transform is the surface.
	internal static void Sea()
	{
		// The floor is removed so that past the shore there is only sea.
		Object.Destroy(GameObject.Find("floor"));
		// The shore spans z -95..5. The sea starts where it ends and runs to z 55.
		Box("shore", new Vector3(0, -0.5f, -45), new Vector3(100, 1, 100));
		// The sea bed's top is at y -5.5 + 0.5 = -5, well below the surface.
		Box("seaBed", new Vector3(0, -5.5f, 30), new Vector3(100, 1, 50)).layer = 4;
		GameObject sea = Box("sea", new Vector3(0, 0, 30), new Vector3(100, 6, 50), "Water", true);
		// The centre is shifted by -3 on a height of 6, so the trigger spans y -6..0 and its top
		// lies on the transform at y 0.
		sea.GetComponent<BoxCollider>().center = new Vector3(0, -3, 0);
		sea.layer = 4;
	}

	[Fact]
	public void HeroRunsJumpsClimbsUntilItsForceRunsOutAndFalls()
	{
		MainCharacterControl hero = SpawnHero();
		// The wall's face is at z 3 - 0.5 = 2.5, just ahead of where the run brings the hero.
		Box("wall", new Vector3(0, 30, 3), new Vector3(10, 60, 1), "Climbable");
		EngineHost.SetAxis("Vertical", 1f);
		Frames(20);
		Assert.Equal(MainCharacterControl.State.Run, hero.GetState());
		Assert.InRange(hero.transform.position.z, 1f, 2.3f);
		EngineHost.Press("Jump");
		Frames(10);
		EngineHost.Release("Jump");
		Frames(60);
		Assert.Equal(MainCharacterControl.State.Climb, hero.GetState());
		float height = hero.transform.position.y;
		Frames(60);
		Assert.True(hero.transform.position.y > height + 2f);
		Assert.True(SaveData.hero.climbForce < SaveData.hero.climbForceMax - 1f);
		Frames(420);
		Assert.Equal(0f, SaveData.hero.climbForce);
		Assert.NotEqual(MainCharacterControl.State.Climb, hero.GetState());
		Frames(200);
		// Back on the floor top, checked to one decimal.
		Assert.Equal(0f, hero.transform.position.y, 1);
		EngineHost.SetAxis("Vertical", 0f);
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(30);
		Assert.True(hero.transform.position.x > 1f);
		Assert.True(hero.meshTransform.forward.x > 0.9f);
	}

	[Fact]
	public void HeroSwimsWhenAllowedAndOtherwiseDrownsBackToTheShore()
	{
		MainCharacterControl hero = SpawnHero();
		Sea();
		SaveData.hero.swimEnabled = true;
		EngineHost.SetAxis("Vertical", 1f);
		Frames(150);
		Assert.Equal(MainCharacterControl.State.Swim, hero.GetState());
		// Above -2.5 means he floats near the surface at 0, not down by the bed at -5.
		Assert.True(hero.transform.position.y > -2.5f);
		SaveData.hero.swimEnabled = false;
		// Forcing him out of Swim makes him meet the water again with swimming disabled.
		hero.SetRunState();
		EngineHost.SetAxis("Vertical", 0f);
		Frames(20);
		Assert.Equal(MainCharacterControl.State.Drown, hero.GetState());
		Frames(200);
		Assert.Equal(MainCharacterControl.State.Run, hero.GetState());
		Assert.True(hero.transform.position.z < 10f);
		Assert.Equal(0f, hero.transform.position.y, 1);
	}

	[Fact]
	public void HeroFallingOnASteepSlopeSlidesDownItAndLands()
	{
		MainCharacterControl hero = SpawnHero();
		// Tilted -70° about x, steep enough that the hero slides instead of standing.
		Box("slope", new Vector3(0, 5, 8), new Vector3(10, 1, 20)).transform.rotation = Quaternion.Euler(-70, 0, 0);
		hero.transform.position = new Vector3(0, 14, 9);
		Frames(60);
		Assert.Equal(MainCharacterControl.State.Slide, hero.GetState());
		Vector3 start = hero.transform.position;
		Frames(16);
		Vector3 down = hero.transform.position - start;
		Assert.True(down.y < -3f);
		// tan 70° ≈ 2.75, so the drop per unit of z along the slope falls within 2.5..3.
		Assert.InRange(down.y / down.z, 2.5f, 3f);
		Frames(20);
		Assert.Equal(MainCharacterControl.State.Landing, hero.GetState());
		Assert.Equal(0f, hero.transform.position.y, 1);
	}

	// The camera pressed close behind the hero by a wall: the hero (here the bo on his back) fades out as the camera's proximity falls.
	[Fact]
	public void HeroFadesAllTheWayWhenTheCameraComesClose()
	{
		MainCharacterControl hero = SpawnHero();
		// The wall spans z -1.6..-0.6, just behind the hero at z 0, so the camera is pushed in
		// close.
		Box("backWall", new Vector3(0, 1, -1.1f), new Vector3(10, 10, 1));
		Frames(60);
		Assert.Contains(hero.GetComponentsInChildren<MeshRenderer>(), mr => mr.name == "backBoRoot(Clone)" && mr.material.color.a < 0.1f);
	}

	// Block pressed while climbing, in a frame without a physics step, still drops the hero from the wall,
	// back to the first free place: a beam just behind that place stays behind him.
	[Fact]
	public void BlockDropsTheHeroFromTheWallToAFreePlaceEvenInAFrameWithoutPhysicsStep()
	{
		MainCharacterControl hero = SpawnHero();
		Box("wall", new Vector3(0, 30, 3), new Vector3(10, 60, 1), "Climbable");
		EngineHost.SetAxis("Vertical", 1f);
		Frames(20);
		EngineHost.Press("Jump");
		Frames(10);
		EngineHost.Release("Jump");
		Frames(60);
		EngineHost.SetAxis("Vertical", 0f);
		Frames(10);
		Assert.Equal(MainCharacterControl.State.Climb, hero.GetState());
		// Centred 0.85 behind the hero and 1 deep, the beam spans z -1.35..-0.35 relative to him,
		// and y 3.5..8.5.
		Box("beam", new Vector3(0, 6, hero.transform.position.z - 0.85f), new Vector3(10, 5, 1));
		// A fixed step of 1 s means this frame runs no physics step. It is restored right after so
		// the following frames step normally.
		Time.fixedDeltaTime = 1f;
		Press("Block");
		Time.fixedDeltaTime = 0.02f;
		Frames(40);
		Assert.NotEqual(MainCharacterControl.State.Climb, hero.GetState());
		// Still in front of the beam, and out from the wall.
		Assert.True(hero.transform.position.z > 2f);
	}

	// A spawn point beside a ledge, the hero's sphere just grazing the ledge's edge: he still appears there.
	[Fact]
	public void HeroSpawnedBesideALedgeAppearsThere()
	{
		MainCharacterControl hero = SpawnHero(() => {
			// The ledge spans x -10..10 with its top at y 1. The spawn at x 10.3 sits 0.3 past its
			// edge.
			Box("ledge", new Vector3(0, 0.5f, 0), new Vector3(20, 1, 20));
			GameObject.Find("spawn").transform.position = new Vector3(10.3f, 1, 0);
		});
		Assert.Equal(10.3f, hero.transform.position.x, 1);
	}

	[Fact]
	public void HeroRidesAMovingPlatform()
	{
		MainCharacterControl hero = SpawnHero();
		Object.Destroy(GameObject.Find("floor"));
		GameObject platform = Box("platform", new Vector3(0, -0.5f, 0), new Vector3(4, 1, 4), "MovingPlatform");
		for (int i = 0; i < 60; i++) {
			// 60 steps of 0.05 move the platform 3 along x, which the hero must follow.
			platform.transform.position += new Vector3(0.05f, 0, 0);
			Frames(1);
		}
		Assert.Equal(3f, hero.transform.position.x, 0);
		Assert.Equal(0f, hero.transform.position.y, 1);
	}
}
