using System.Linq;
using UnityEngine;
using Xunit;

public class J13HeroActionTests : GameTest
{
	static Door PlaceDoor(string name)
	{
		// A 2×3×2 trigger at the origin, so the spawned hero stands inside it.
		GameObject door = J11HeroMoveTests.Box(name, Vector3.zero, new Vector3(2, 3, 2), "Door", true);
		// Positioned before parenting, so the mesh keeps its world place at z 1.5.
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
		// A single switch is enough to make the door refuse Fire1 and play a dialog instead.
		locked.switches.Add(new GameObject("switch"));
		Frames(5);
		Assert.Equal(Action.OpenDoor, hero.action);
		Press("Fire1");
		Assert.False(locked.IsOpened());
		Assert.True(MasterManager.GetDialogPlayer().IsPlaying());
	}

	[Fact]
	public void Fire1NearASavePointOpensTheSaveMenuAndNearATextPlaysItsDialog()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		GameObject savePoint = J11HeroMoveTests.Box("savePoint", Vector3.zero, new Vector3(2, 2, 2), "SavePoint", true);
		Frames(3);
		Press("Fire1");
		Assert.Equal(MenuManager.MenuState.Save, MenuManager.Get().state);
		Assert.NotNull(Camera.main.GetComponent<MouseCameraControl>().screenShot);
		Frames(2);
		// A fresh save shows five empty slots.
		Assert.Equal(5, EngineHost.GuiTexts.Count(t => t == "Empty slot"));
		Press("Start");
		Object.Destroy(savePoint);

		GameObject sign = new GameObject("sign");
		sign.AddComponent<Text>().key = "constructionPanel";
		// The trigger is a child of the sign, while the Text with its key sits on the parent.
		J11HeroMoveTests.Box("trigger", Vector3.zero, new Vector3(2, 2, 2), "Text", true).transform.parent = sign.transform;
		Frames(3);
		Assert.Equal(Action.Look, hero.action);
		Press("Fire1");
		Assert.True(MasterManager.GetDialogPlayer().IsPlaying());
		Assert.Equal(GameManager.InGameState.Dialog, GameManager.GetInGameState());
	}

	// An energy source left without a key in the inspector (an empty string) switches on and off, taking nothing.
	[Fact]
	public void Fire1SwitchesAnEnergySourceWithoutKeyOnAndOff()
	{
		J11HeroMoveTests.SpawnHero();
		GameObject es = J11HeroMoveTests.Box("energySource", Vector3.zero, new Vector3(2, 2, 2), "EnergySource", true);
		GameObject capsule = new GameObject("capsule");
		capsule.transform.parent = es.transform;
		capsule.AddComponent<SkinnedMeshRenderer>();
		capsule.AddComponent<ParticleSystem>();
		EnergySource source = es.AddComponent<EnergySource>();
		source.inventoryKey = "";
		Frames(3);
		Press("Fire1");
		Assert.True(source.isOn);
		// A second press toggles the source back off.
		Press("Fire1");
		Assert.False(source.isOn);
		Assert.False(SaveData.inventory.ContainsKey(""));
	}
}
