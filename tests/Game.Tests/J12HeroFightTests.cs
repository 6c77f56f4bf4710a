using UnityEngine;
using Xunit;

public class J12HeroFightTests : GameTest
{
	/// <summary>
	/// Reads the attack index from the first Animator under the hero.
	/// </summary>
	static int Attack(MainCharacterControl hero) { return hero.GetComponentInChildren<Animator>().GetInteger("AttackNumber"); }

	[Fact]
	public void Fire1SlashesChainsACombosAndAChargedMegaAttackThenRunsAgain()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		// The bo must be enabled for Fire1 to slash.
		SaveData.hero.EnableItem(ItemName.Bo);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Slash, hero.GetState());
		Assert.Equal(1, Attack(hero));
		Frames(12);
		// A positive AttackNext marks the window in which a further press chains the next attack.
		Assert.True(hero.GetComponentInChildren<Animator>().GetFloat("AttackNext") > 0f);
		Press("Fire1");
		Frames(20);
		Assert.Equal(2, Attack(hero));
		Frames(40);
		Assert.Equal(MainCharacterControl.State.Run, hero.GetState());
		// Holding Fire1 for 70 frames charges the mega attack. Releasing it gives attack number
		// 100.
		EngineHost.Press("Fire1");
		Frames(70);
		EngineHost.Release("Fire1");
		Frames(1);
		Assert.Equal(100, Attack(hero));
		Frames(60);
		Assert.Equal(MainCharacterControl.State.Run, hero.GetState());
	}

	[Fact]
	public void AimingAndFiringAnItemSpawnsItsProjectileAndSpendsAmmo()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		J11HeroMoveTests.Box("target", new Vector3(0, 1, 15), new Vector3(20, 20, 1));
		foreach (ItemName item in new[] { ItemName.Arrow, ItemName.Bomb, ItemName.RegenFruit, ItemName.MagneticArrow }) {
			SaveData.hero.EnableItem(item);
			// Starting from 5, an ammo of 4 afterwards proves exactly one shot was spent.
			SaveData.hero.items[(int)item].ammo = 5;
			SaveData.controls.secondary = item;
			// Counted anew each pass, because projectiles from earlier items may still be around.
			int before = Object.FindObjectsOfType<Projectile>().Length;
			// Fire2 held aims, Fire1 fires, and Fire2 is released only after the shot.
			EngineHost.Press("Fire2");
			Frames(60);
			Press("Fire1");
			EngineHost.Release("Fire2");
			Frames(30);
			Projectile[] projectiles = Object.FindObjectsOfType<Projectile>();
			Assert.Equal(4, SaveData.hero.items[(int)item].ammo);
			Assert.Equal(before + 1, projectiles.Length);
		}
		// The sling, picked on the wheel, throws stones without ammo: one breaks a crate.
		GameObject crate = J11HeroMoveTests.Box("crate", new Vector3(0, 1, 8), new Vector3(2, 2, 1), "Breakable");
		crate.AddComponent<Breakable>();
		SaveData.hero.EnableItem(ItemName.Sling);
		Press("Weapon Menu");
		// This pointer position is the wheel slot that picks the sling, which sets Stones as
		// secondary.
		EngineHost.SetMousePosition(new Vector3(640, 460, 0));
		Press("Fire1");
		Assert.Equal(ItemName.Stones, SaveData.controls.secondary);
		Frames(10);
		EngineHost.Press("Fire2");
		Frames(60);
		Press("Fire1");
		EngineHost.Release("Fire2");
		Frames(30);
		// A destroyed object compares as false under Unity's overloaded bool.
		Assert.False(crate);
		Projectile stone = System.Array.Find(Object.FindObjectsOfType<Projectile>(), p => p.type == Projectile.ProjectileType.Stone);
		Assert.Equal(20f, stone.v0.magnitude, 1);
		Assert.Equal(10f, stone.range);
		Assert.Equal(MainCharacterControl.State.Run, hero.GetState());
	}

	[Fact]
	public void TheGrapplePullsTheHeroOntoAClimbableWallInItsRange()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		J11HeroMoveTests.Box("wall", new Vector3(0, 30, 7), new Vector3(20, 60, 1), "Climbable");
		SaveData.hero.EnableItem(ItemName.Grapple);
		SaveData.controls.secondary = ItemName.Grapple;
		// Raising the aim for 10 frames points the grapple up at the wall.
		EngineHost.SetAxis("Mouse Y", 1f);
		Frames(10);
		EngineHost.SetAxis("Mouse Y", 0f);
		EngineHost.Press("Fire2");
		Frames(60);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Graple, hero.GetState());
		Frames(10);
		Assert.Equal(MainCharacterControl.State.Climb, hero.GetState());
		// The wall's face is at z 6.5. The hero hangs just in front of it.
		Assert.InRange(hero.transform.position.z, 6f, 6.5f);
		Assert.True(hero.transform.position.y > 1.5f);
	}

	[Fact]
	public void TheFluteMovesTheDayOn()
	{
		J11HeroMoveTests.SpawnHero();
		SaveData.controls.secondary = ItemName.Flute;
		float day = DayManager.Get().normalizedTime;
		EngineHost.Press("Fire2");
		Frames(60);
		Assert.True(DayManager.Get().normalizedTime > day + 0.15f);
	}

	[Fact]
	public void DamageStunsAndAtNoLifeLoadsTheTitleMenu()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		SaveData.hero.life = 3;
		hero.Damage(1f, new Vector3(0, 0, -3), 5, "guard");
		Frames(2);
		// 3 - 1 = 2.
		Assert.Equal(2f, SaveData.hero.life);
		Assert.Equal(MainCharacterControl.State.Stunned, hero.GetState());
		// 5 is more than the remaining 2, and life ends at 0, not below.
		hero.Damage(5f, new Vector3(0, 0, -3), 6, "guard");
		Frames(200);
		Assert.Equal(0f, SaveData.hero.life);
		Assert.Equal("titleMenu", Application.loadedLevelName);
	}
}
