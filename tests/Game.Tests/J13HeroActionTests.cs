using UnityEngine;
using Xunit;

public class J13HeroActionTests : GameTest
{
	static Door PlaceDoor(string name)
	{
		GameObject door = J11HeroMoveTests.Box(name, Vector3.zero, new Vector3(2, 3, 2), "Door", true);
		GameObject mesh = J11HeroMoveTests.Box("mesh", new Vector3(0, 0, 1.5f), new Vector3(2, 3, 0.2f));
		mesh.AddComponent<MeshRenderer>();
		mesh.transform.parent = door.transform;
		return door.AddComponent<Door>();
	}

	[Fact]
	public void NearADoorFire1OpensItUnlessItWaitsForASwitch()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		Door door = PlaceDoor("door");
		Frames(5);
		Assert.Equal(Action.OpenDoor, hero.action);
		Press("Fire1");
		Assert.True(door.IsOpened());
		Frames(2);
		Assert.Equal(Action.None, hero.action);

		Object.Destroy(door.gameObject);
		Door locked = PlaceDoor("lockedDoor");
		locked.switches.Add(new GameObject("switch"));
		Frames(5);
		Assert.Equal(Action.OpenDoor, hero.action);
		Press("Fire1");
		Assert.False(locked.IsOpened());
		Assert.True(MasterManager.GetDialogPlayer().IsPlaying());
	}
}
