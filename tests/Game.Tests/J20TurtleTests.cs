/*
 * Tests turtles at sea, using the hero and sea setup of the hero-movement tests. The hero rides a
 * conch-called turtle, the turtle smashes a floating crate, and a cured wild turtle sinks away.
 */
using UnityEngine;
using Xunit;

public class J20TurtleTests : GameTest
{
	// The hero swims out to sea and calls a turtle with the conch.
	static TurtleControl RideATurtle(MainCharacterControl hero)
	{
		// Swimming and the conch are granted, and 150 forward frames take the hero out to sea. 30
		// still frames follow before the Turtle action must be offered. Once riding, the hero sits
		// under the turtle, which is found at his root.
		J11HeroMoveTests.Sea();
		SaveData.hero.swimEnabled = true;
		SaveData.hero.EnableItem(ItemName.Conch);
		EngineHost.SetAxis("Vertical", 1f);
		Frames(150);
		EngineHost.SetAxis("Vertical", 0f);
		Frames(30);
		Assert.Equal(Action.Turtle, hero.action);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Turtle, hero.GetState());
		return hero.transform.root.GetComponent<TurtleControl>();
	}

	[Fact]
	public void TheConchCallsATurtleThatTheHeroRidesAmongWildTurtlesAndLeaves()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		TurtleControl turtle = RideATurtle(hero);
		Assert.NotNull(turtle);
		float z = turtle.transform.position.z;
		EngineHost.SetAxis("Vertical", 1f);
		Frames(120);
		Assert.True(turtle.transform.position.z > z + 10f);
		// The hero moves with his turtle: their z values must agree to whole units.
		Assert.Equal(turtle.transform.position.z, hero.transform.position.z, 0);
		EngineHost.SetAxis("Vertical", 0f);
		// After 600 idle frames more than one turtle exists. Fire1 then makes the hero jump off
		// with no parent, and the ridden turtle is gone within 300 frames.
		Frames(600);
		Assert.True(Object.FindObjectsOfType<TurtleControl>().Length > 1);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Jump, hero.GetState());
		Assert.Null(hero.transform.parent);
		Frames(300);
		Assert.False(turtle);
	}

	[Fact]
	public void TheRiddenTurtleSmashesAFloatingCrateAndItsRiderGetsAMagnetite()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
		TurtleControl turtle = RideATurtle(hero);
		// A crate tagged MovingPlatform is placed 8 ahead of the turtle. One second of riding
		// forward must destroy it, add one money and carry the turtle past the crate's z.
		GameObject crate = J11HeroMoveTests.Box("floatingCrate", turtle.transform.position + new Vector3(0, 0, 8), new Vector3(2, 2, 2), "MovingPlatform");
		float crateZ = crate.transform.position.z;
		int money = SaveData.hero.money;
		EngineHost.SetAxis("Vertical", 1f);
		Frames(60);
		Assert.False(crate);
		Assert.Equal(money + 1, SaveData.hero.money);
		Assert.True(turtle.transform.position.z > crateZ);
	}

	[Fact]
	public void ACuredWildTurtleGoesDownAndIsGone()
	{
		J11HeroMoveTests.SpawnHero();
		GameObject wild = new GameObject("wildTurtle");
		wild.AddComponent<AudioSource>();
		wild.AddComponent<WildTurtleControl>();
		new GameObject("mesh").AddComponent<SkinnedMeshRenderer>().transform.parent = wild.transform;
		IllAnimal ill = wild.AddComponent<IllAnimal>();
		ill.isIll = true;
		ill.animalName = "turtle";
		// Two frames let the wild turtle start before SetCured. It is still at y = 0 after 110
		// frames, below -0.3 after 60 more, and destroyed within a further 240.
		Frames(2);
		ill.SetCured();
		Frames(110);
		Assert.Equal(0f, wild.transform.position.y);
		Frames(60);
		Assert.True(wild.transform.position.y < -0.3f);
		Frames(240);
		Assert.False(wild);
	}
}
