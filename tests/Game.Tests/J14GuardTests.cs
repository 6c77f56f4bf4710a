using UnityEngine;
using Xunit;

public class J14GuardTests : GameTest
{
	// The level as the story loads it (PathFindingManager loads its graph): a floor, a wall and the hero's spawn point.
	static MainCharacterControl StartLevel(Vector3 spawn)
	{
		EngineHost.SceneLoading = scene => {
			if (scene != "pirateWarehouse") return;
			Box("floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
			Box("wall", new Vector3(28, 1.5f, 13), new Vector3(4, 3, 1));
			GameObject point = new GameObject("spawn");
			point.tag = "PlayerSpawn";
			point.transform.position = spawn;
		};
		Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		Frames(2);
		StoryManager.Get().LoadLevel("pirateWarehouse");
		Frames(150);
		return GameObject.FindGameObjectWithTag("Player").GetComponent<MainCharacterControl>();
	}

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
		body.AddComponent<Animator>().states = "getAnchor GetWeaponNb=1 0.4 0.3-9:GetWeapon; getBackAnchor GetBackWeaponNb=1 0.4 0.3-9:GetWeapon=-1; "
			+ "attack AttackNumber=1 0.8 0.3-0.5:AttackHitR 0.3-0.5:@hand_r/handWeapon=(-0.5,0,1.5) 0.6-9:AttackEnd; shoot IsShooting=1 1 0.5-0.6:AttackHitR loop";
		foreach (string b in new[] { "head", "backWeapon", "hand_r", "hand_r/handWeapon" }) {
			Transform parent = b == "hand_r/handWeapon" ? body.transform.Find("hand_r") : body.transform;
			GameObject bone = new GameObject(b.Replace("hand_r/", ""));
			bone.transform.parent = parent;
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
		Assert.True(guard.transform.position.x > 21.5f);
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(60);
		EngineHost.SetAxis("Horizontal", 0f);
		Frames(120);
		Assert.True(guard.IsAlerted());
		Assert.True(hero.GetLife() < SaveData.hero.lifeMax);
	}
}
