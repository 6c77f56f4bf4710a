/*
 * One test drives the lava guardian fight from level start to its end cutscene. StartMines builds
 * the "mines" level through the animal tests' StartLevel and stores the guardian and the platform
 * in static fields, which the callback sets while the level loads. Until steps frames until a
 * condition holds and fails the test otherwise.
 */
using System;
using UnityEngine;
using Xunit;

public class J22LavaGuardianTests : GameTest
{
	static GameObject Place(string name, Vector3 pos, Transform parent) { return J21AnimalTests.Place(name, pos, parent); }

	/// <summary>
	/// Shared statics, overwritten on each StartMines call.
	/// </summary>
	static LavaGuardian guardian;
	static GameObject platform;

	// The mines as their scene holds them: lava with the guardian in it, wave frames, the hero's frame and a platform that waits for the fall.
	static GameObject StartMines()
	{
		GameObject hero = J21AnimalTests.StartLevel(mines => {
			// Wave frames sit at x -4, 0 and 4 (i * 4 - 8 for i = 1 to 3), all at z 15.
			for (int i = 1; i <= 3; i++) Place("frame_wave" + i, new Vector3(i * 4 - 8, 0, 15), mines);
			Place("frame_playerBoss", new Vector3(0, 0, -1), mines);
			Place("sleepingLava", new Vector3(0, 0, 12), mines);
			// The guardian goes under its own "minesGenerated" root and is renamed, so the path
			// "minesGenerated/lavaGuardian/..." used for aiming resolves.
			guardian = J21AnimalTests.Spawn("Prefabs/Bosses/lavaGuardian", new Vector3(0, 0, 12), Place("minesGenerated", Vector3.zero, null).transform).GetComponent<LavaGuardian>();
			guardian.name = "lavaGuardian";
			platform = Place("movingPlatform_lava", new Vector3(-10, 0, 0), Place("minesColliders", Vector3.zero, null).transform);
			GameObject path = Place("platformPath", new Vector3(-10, 0, 0), mines);
			path.tag = "Path";
			Place("end", new Vector3(-10, 0, 10), path.transform);
			// The platform is inactive while MovingPlatform is added and given the path, so its
			// startup runs with the switch already listed.
			platform.SetActive(false);
			platform.AddComponent<MovingPlatform>().switches.Add(path);
			platform.SetActive(true);
		}, "mines");
		return hero;
	}

	static void Until(Func<bool> done, int frames)
	{
		// The loop stops as soon as done is true or after frames frames. Done is checked once more
		// afterwards, so a condition that is never met fails the test.
		for (int i = 0; i < frames && !done(); i++) Frames(1);
		Assert.True(done());
	}

	[Fact]
	public void TheGuardianRisesFightsWithLavaAndFallsAfterThreeFruits()
	{
		GameObject hero = StartMines();
		// Right after loading, the presentation cutscene must be playing and its story key must be
		// recorded.
		Assert.True(CutSceneManager.Get().IsPlaying() && SaveData.story.ContainsKey("scene050_lavaGuardianPresentationSeen"));
		// Limits are written as seconds times 60 frames: 35 * 60 here.
		Until(() => GameManager.GetInGameState() == GameManager.InGameState.Play, 35 * 60);
		Assert.Equal(LavaGuardian.State.Hide, guardian.GetState());
		Assert.Equal("MainCamera", Utils.GetActiveCamera().tag);
		// After F5 and 60 frames, a Rock must exist.
		Press("F5");
		Frames(60);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(Rock)));
		Until(() => guardian.GetState() == LavaGuardian.State.Fight, 10 * 60);
		Until(() => UnityEngine.Object.FindObjectOfType(typeof(LavaWave)) != null, 15 * 60);
		Until(() => SaveData.hero.life < 100, 5 * 60);
		// Each of the three hits waits for Fight, then throws a fruit at speed 30 from one unit
		// above the hero straight at the guardian's damage bone. The state must then leave Fight
		// within 60 frames.
		for (int hit = 1; hit <= 3; hit++) {
			Until(() => guardian.GetState() == LavaGuardian.State.Fight, 15 * 60);
			Vector3 from = hero.transform.position + Vector3.up;
			GameObject fruit = J21AnimalTests.Spawn("Prefabs/Items/regenFruitProjectile", from, null);
			fruit.GetComponent<Projectile>().v0 = (GameObject.Find("minesGenerated/lavaGuardian/lavaGuardian/Armature/root/damage").transform.position - from).normalized * 30;
			fruit.GetComponent<Projectile>().range = 30;
			fruit.GetComponent<Projectile>().origin = hero;
			Until(() => guardian.GetState() != LavaGuardian.State.Fight, 60);
		}
		Assert.Equal(LavaGuardian.State.Happy, guardian.GetState());
		Assert.True(CutSceneManager.Get().IsPlaying());
		// At the start of the end cutscene the platform has not yet left z 0. 600 frames later the
		// cutscene is over, play has resumed, the platform is at its path end near z 10 and the
		// tattoo power is near zero.
		Assert.True(platform.transform.position.z < 0.1f);
		Frames(10 * 60);
		Assert.False(CutSceneManager.Get().IsPlaying());
		Assert.Equal(GameManager.InGameState.Play, GameManager.GetInGameState());
		Assert.True(platform.transform.position.z > 9.9f);
		Assert.True(guardian.GetComponentInChildren<SkinnedMeshRenderer>().materials[1].GetFloat("_TattooPower") < 0.01f);
	}
}
