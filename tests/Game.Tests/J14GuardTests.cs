using UnityEngine;
using Xunit;

public class J14GuardTests : GameTest
{
	// The level as the story loads it (PathFindingManager loads its graph): a floor, a wall and the hero's spawn point.
	static MainCharacterControl StartLevel(Vector3 spawn)
	{
		// Fills only "pirateWarehouse". The wall stands between the spawn used by the patrol tests
		// and the patrol, and the hero steps out along +x.
		EngineHost.SceneLoading = scene => {
			if (scene != "pirateWarehouse") return;
			Box("floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
			Box("wall", new Vector3(28, 1.5f, 13), new Vector3(4, 3, 1));
			GameObject point = new GameObject("spawn");
			point.tag = "PlayerSpawn";
			point.transform.position = spawn;
		};
		Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		// These frames let the master manager come up before StoryManager.Get() is used.
		Frames(2);
		StoryManager.Get().LoadLevel("pirateWarehouse");
		Frames(150);
		return GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>();
	}

	/// <summary>
	/// A plain solid box with no tag or trigger flag.
	/// </summary>
	static void Box(string name, Vector3 position, Vector3 size)
	{
		GameObject box = new GameObject(name);
		box.AddComponent<BoxCollider>().size = size;
		box.transform.position = position;
	}

	// Path points as a scene holds them: the parent is the first point, each point a small trigger tagged Path.
	static GameObject Path(params Vector3[] points)
	{
		GameObject path = null;
		foreach (Vector3 p in points) {
			GameObject point = new GameObject("point");
			point.tag = "Path";
			point.AddComponent<SphereCollider>().isTrigger = true;
			point.transform.position = p;
			// The first point becomes the parent and later points its children. With no points the
			// result is null.
			if (path) point.transform.parent = path.transform; else path = point;
		}
		return path;
	}

	// A pirate guard as a scene holds one: body, Seeker, Speaker, bones, and Animator states for taking the anchor, striking and shooting.
	static Ia Guard(Vector3 position, GameObject path)
	{
		GameObject g = new GameObject("guard");
		g.tag = "Guard";
		g.layer = 11;
		g.AddComponent<Rigidbody>();
		CapsuleCollider c = g.AddComponent<CapsuleCollider>();
		c.radius = 0.35f; c.height = 2f; c.center = new Vector3(0, 1, 0);
		g.AddComponent<Seeker>();
		g.AddComponent<Speaker>().bubble = (GameObject)Resources.Load("Prefabs/Utils/speechBubble");
		GameObject body = new GameObject("pirate");
		body.transform.parent = g.transform;
		// The robot test rewrites the "0.5-0.6:AttackHitR" part of this string, so that text must
		// stay as it is.
		body.AddComponent<Animator>().states = "getAnchor GetWeaponNb=1 0.4 0.3-9:GetWeapon; getBackAnchor GetBackWeaponNb=1 0.4 0.3-9:GetWeapon=-1; "
			+ "attack AttackNumber=1 0.8 0.3-0.5:AttackHitR 0.3-0.5:@hand_r/handWeapon=(-0.5,0,1.5) 0.6-9:AttackEnd; shoot IsShooting=1 1 0.5-0.6:AttackHitR loop";
		foreach (string b in new[] { "head", "backWeapon", "hand_r", "hand_r/handWeapon" }) {
			// "hand_r/handWeapon" goes under hand_r. Find relies on hand_r coming before it in the
			// array.
			Transform parent = b == "hand_r/handWeapon" ? body.transform.Find("hand_r") : body.transform;
			GameObject bone = new GameObject(b.Replace("hand_r/", ""));
			bone.transform.parent = parent;
			// The hand weapon has no offset, so it sits at the hand.
			bone.transform.localPosition = b == "head" ? new Vector3(0, 1.8f, 0) : b == "hand_r" ? new Vector3(0.5f, 1.2f, 0) : b == "backWeapon" ? new Vector3(0, 1.2f, -0.3f) : Vector3.zero;
		}
		g.transform.position = position;
		Ia ia = g.AddComponent<Ia>();
		ia.path = path;
		ia.enableDrop = false;
		return ia;
	}

	[Fact]
	public void GuardPatrolsSeesTheHeroAndShootsHim()
	{
		MainCharacterControl hero = StartLevel(new Vector3(28, 0, 12));
		Assert.NotNull(AstarPath.active.astarData.data);
		Ia guard = Guard(new Vector3(20, 0, 20), Path(new Vector3(20, 0, 20), new Vector3(24, 0, 20), new Vector3(24, 0, 24)));
		Frames(120);
		Assert.Equal(Ia.State.Normal, guard.GetState());
		// The patrol has carried the guard from x 20 towards the point at x 24.
		Assert.True(guard.transform.position.x > 21.5f);
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(60);
		EngineHost.SetAxis("Horizontal", 0f);
		Frames(120);
		Assert.True(guard.IsAlerted());
		Assert.True(hero.GetLife() < SaveData.hero.lifeMax);
	}

	[Fact]
	public void GuardFightsTheHeroAtCloseRange()
	{
		// The hero spawns 1.8 in front of the guard.
		MainCharacterControl hero = StartLevel(new Vector3(20, 0, 21.8f));
		Ia guard = Guard(new Vector3(20, 0, 20), null);
		// With no ammo the guard can only fight in melee.
		guard.ammo = 0;
		Frames(60);
		Assert.True(guard.IsAlerted());
		Frames(600);
		Assert.True(hero.GetLife() < SaveData.hero.lifeMax);
	}

	[Fact]
	public void HeroKnocksAGuardOutWithTheBo()
	{
		// The hero spawns 1.5 short of the guard, within reach of the bo.
		MainCharacterControl hero = StartLevel(new Vector3(60, 0, 58.5f));
		SaveData.hero.EnableItem(ItemName.Bo);
		Ia guard = Guard(new Vector3(60, 0, 60), null);
		Press("Fire1");
		Frames(20);
		Assert.Equal(Ia.State.Stunned, guard.GetState());
		// After the first stun, four more hits knock the guard out.
		for (int i = 0; i < 4; i++) {
			Press("Fire1");
			Frames(20);
		}
		Assert.True(guard.IsKO());
	}

	[Fact]
	public void HitsStunAGuardUntilItIsKnockedOutUnlessItBlocks()
	{
		StartLevel(new Vector3(0, 0, 0));
		Ia guard = Guard(new Vector3(60, 0, 60), null), blocker = Guard(new Vector3(60, 0, 40), null);
		Frames(2);
		// One point of damage stuns the guard, and 60 frames later the stun is over. A further 4
		// knocks it out.
		guard.SetDamage(1, new Vector3(3, 0, 0));
		Assert.Equal(Ia.State.Stunned, guard.GetState());
		Frames(60);
		Assert.NotEqual(Ia.State.Stunned, guard.GetState());
		guard.SetDamage(4, new Vector3(3, 0, 0));
		Assert.True(guard.IsKO());
		// The watcher takes the KO guard's x and stands 6 short of it on z, in sight of the fallen
		// guard.
		Ia watcher = Guard(new Vector3(guard.transform.position.x, 0, 54), null);
		Frames(120);
		Assert.Equal(Ia.State.Wonder, watcher.GetState());
		// While blocking, even 10 damage only stuns.
		blocker.SetBlockState();
		blocker.SetDamage(10, new Vector3(3, 0, 0));
		Assert.Equal(Ia.State.Stunned, blocker.GetState());
		Assert.False(blocker.IsKO());
	}

	[Fact]
	public void GuardsWonderAtAStoneSleepAtTheFluteAndStayAsleepWhenKeptCalm()
	{
		StartLevel(new Vector3(0, 0, 0));
		Ia guard = Guard(new Vector3(60, 0, 60), null), sleeper = Guard(new Vector3(64, 0, 60), null);
		Frames(2);
		// Put to sleep before the stone lands about 2–3 from both guards.
		sleeper.SetSleepState(Vector3.zero);
		GameObject stone = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Items/slingStoneRoot"), new Vector3(62, 2, 63), Quaternion.identity);
		// Dropped straight down from 2 up at 10 per second.
		stone.GetComponent<Projectile>().v0 = new Vector3(0, -10, 0);
		Frames(30);
		Assert.Equal(Ia.State.Wonder, guard.GetState());
		Assert.Equal(Ia.State.Sleep, sleeper.GetState());
		Ia listener = Guard(new Vector3(60, 0, 20), null);
		Frames(2);
		// The echo sounds 2 from the listener.
		Object.Instantiate(Resources.Load("Prefabs/Utils/musicEcho"), new Vector3(62, 0, 20), Quaternion.identity);
		Frames(5);
		Assert.Equal(Ia.State.Sleep, listener.GetState());
		// keepCalm must not wake a guard that is already asleep.
		listener.keepCalm = true;
		Frames(2);
		Assert.Equal(Ia.State.Sleep, listener.GetState());
	}

	// No cimetar is ever made for a guard: one that prefers it fights with its fists.
	[Fact]
	public void GuardPreferringTheCimetarFightsBareHanded()
	{
		MainCharacterControl hero = StartLevel(new Vector3(20, 0, 21.8f));
		Ia guard = Guard(new Vector3(20, 0, 20), null);
		guard.ammo = 0;
		guard.meleePref = Ia.WeaponType.Cimetar;
		Frames(600);
		Assert.True(hero.GetLife() < SaveData.hero.lifeMax);
	}

	// A robot's laser on its left arm: what it shoots are laser bolts, with no arrow beside them.
	[Fact]
	public void RobotGuardShootsLaserBoltsOnly()
	{
		MainCharacterControl hero = StartLevel(new Vector3(28, 0, 12));
		Ia guard = Guard(new Vector3(20, 0, 20), Path(new Vector3(20, 0, 20), new Vector3(24, 0, 20), new Vector3(24, 0, 24)));
		guard.rangePref = Ia.WeaponType.RobotLaser;
		Animator anim = guard.GetComponentInChildren<Animator>();
		anim.states = anim.states.Replace("0.5-0.6:AttackHitR", "0.5-0.6:AttackHitL");
		Transform arm = new GameObject("arm_l").transform;
		arm.parent = anim.transform;
		// Mirrors hand_r at (0.5, 1.2, 0) on the left side, where AttackHitL now fires.
		arm.localPosition = new Vector3(-0.5f, 1.2f, 0);
		Frames(120);
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(60);
		EngineHost.SetAxis("Horizontal", 0f);
		Frames(240);
		Assert.True(hero.GetLife() < SaveData.hero.lifeMax);
		// Projectiles named after the arrow prefab must not appear beside the bolts.
		Assert.DoesNotContain(Object.FindObjectsOfType<Projectile>(), p => p.name.StartsWith("arrowRoot"));
	}

	[Fact]
	public void PauseFreezesAGuardAndUnpauseGivesItsVelocityBack()
	{
		StartLevel(new Vector3(0, 0, 0));
		Ia guard = Guard(new Vector3(60, 0, 60), Path(new Vector3(60, 0, 60), new Vector3(60, 0, 70)));
		Frames(60);
		// Taken after 60 frames of walking towards the point at z 70.
		Vector3 velocity = guard.rigidbody.velocity, at = guard.transform.position;
		MasterManager.Get().pause = true;
		Frames(30);
		Assert.True(guard.rigidbody.isKinematic);
		Assert.Equal(at.z, guard.transform.position.z, 2);
		MasterManager.Get().pause = false;
		Frames(1);
		// One frame after unpausing, the stored velocity is back, to two decimals.
		Assert.Equal(velocity.z, guard.rigidbody.velocity.z, 2);
		Frames(30);
		Assert.True(guard.transform.position.z > at.z + 0.3f);
	}

	[Fact]
	public void GuardWithoutPathTakesTheNearestPathPointWithinFiveMetres()
	{
		StartLevel(new Vector3(0, 0, 0));
		// The first point lies √(2² + 3²) ≈ 3.6 from the guard, inside five metres.
		Path(new Vector3(62, 0, 63), new Vector3(70, 0, 63));
		Ia guard = Guard(new Vector3(60, 0, 60), null);
		Frames(1);
		Assert.True(Vector3.Distance(new Vector3(62, 0, 63), guard.transform.position) < 0.1f);
	}
}
