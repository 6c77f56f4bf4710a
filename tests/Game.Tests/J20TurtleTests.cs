using UnityEngine;
using Xunit;

public class J20TurtleTests : GameTest
{
	[Fact]
	public void TheConchCallsATurtleThatTheHeroRidesAmongWildTurtlesAndLeaves()
	{
		MainCharacterControl hero = J11HeroMoveTests.SpawnHero();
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
		TurtleControl turtle = hero.transform.root.GetComponent<TurtleControl>();
		Assert.NotNull(turtle);
		float z = turtle.transform.position.z;
		EngineHost.SetAxis("Vertical", 1f);
		Frames(120);
		Assert.True(turtle.transform.position.z > z + 10f);
		Assert.Equal(turtle.transform.position.z, hero.transform.position.z, 0);
		EngineHost.SetAxis("Vertical", 0f);
		Frames(600);
		Assert.True(Object.FindObjectsOfType<TurtleControl>().Length > 1);
		Press("Fire1");
		Assert.Equal(MainCharacterControl.State.Jump, hero.GetState());
		Assert.Null(hero.transform.parent);
	}
}
