/*
 * Checks the day–night cycle and the sky. DayManager's normalized time drives sun, moon, fog,
 * ambient light, skybox, clouds and lanterns. Sky zones blend a local preset by the hero's
 * distance, indoor levels hold the night values, and the cloud generator places clouds around the
 * camera. StartDay loads only the title menu for tests that need the day manager without a hero.
 * EnterLevel builds a full level and is also used by the music and map tests.
 */
using UnityEngine;
using Xunit;

public class J17DayNightTests : GameTest
{
	static DayManager StartDay()
	{
		Application.LoadLevel("titleMenu");
		Frames(1);
		return DayManager.Get();
	}

	/// <summary>
	/// Steps one frame at a time, so time can pass t by up to one frame's step when the loop ends.
	/// </summary>
	static void RunUntil(DayManager day, float t)
	{
		while (day.normalizedTime < t) Frames(1);
	}

	static void Near(Color expected, Color actual)
	{
		// Sums the absolute differences of r, g and b only, so alpha is never compared.
		Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.001f, expected + " != " + actual);
	}

	static Light SunLight(DayManager day) { return day.transform.Find("sun").GetComponent<Light>(); }
	static Light MoonLight(DayManager day) { return day.transform.Find("moon").GetComponent<Light>(); }

	// Enters a level through the story manager; the level holds a ground and a spawn point, where the hero is put.
	internal static GameObject EnterLevel(string level, System.Action<GameObject> fill = null)
	{
		// The ground object takes the level's name, which the map tests find with GameObject.Find.
		// It is tagged Level, 4000×4000 with its top at y = 0, and the hero spawns at (300, 0, 0).
		EngineHost.SceneLoading = scene => {
			Program.FillScene(scene);
			if (scene != level) return;
			GameObject ground = new GameObject(level);
			ground.tag = "Level";
			ground.AddComponent<BoxCollider>().size = new Vector3(4000f, 1f, 4000f);
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			GameObject spawn = new GameObject("spawn");
			spawn.tag = "PlayerSpawn";
			spawn.transform.parent = ground.transform;
			spawn.transform.position = new Vector3(300f, 0f, 0f);
			if (fill != null) fill(ground);
		};
		Application.LoadLevel("titleMenu");
		Frames(1);
		// After the load the loop waits for the Running state, then one more frame, before the
		// hero is looked up by its Player tag.
		StoryManager.Get().LoadLevel(level);
		while (GameManager.GetGameState() != GameManager.GameState.Running) Frames(1);
		Frames(1);
		return GameObject.FindGameObjectWithTag("Player");
	}

	[Fact]
	public void ADayPassesThroughDawnNoonDuskAndNight()
	{
		DayManager day = StartDay();
		GameObject lantern = new GameObject("lantern");
		GameObject light = new GameObject("light");
		light.AddComponent<Light>();
		light.transform.parent = lantern.transform;
		GameObject fireflies = new GameObject("particles");
		fireflies.AddComponent<ParticleSystem>();
		fireflies.transform.parent = lantern.transform;
		lantern.AddComponent<Lantern>();
		// A shorter period keeps the runs to 0.25 (dawn), 0.5 (noon), 0.75 (dusk) and 0.95 (night)
		// brief.
		day.period = 12f;

		RunUntil(day, 0.25f);
		Assert.Equal(1f, day.GetDawnFactor(), 2);
		Assert.Equal(0.5f, day.GetNightFactor(), 1);

		RunUntil(day, 0.5f);
		Assert.Equal(1f, day.GetDayFactor());
		Assert.Equal(0f, day.GetDawnFactor(), 4);
		Assert.Equal(1f, SunLight(day).intensity);
		Assert.Equal(0f, MoonLight(day).intensity);
		// At noon the lantern's light and fireflies are off. At 0.95 they must be at intensity 1
		// and emission 3.
		Assert.Equal(0f, light.light.intensity);
		Assert.Equal(0f, fireflies.particleSystem.emissionRate);
		Near(new Color(0.4f, 0.4f, 0.4f, 1f), RenderSettings.ambientLight);
		Near(new Color(0.7f, 0.8f, 0.9f, 1f), RenderSettings.fogColor);
		Assert.Equal(0f, day.skyboxMaterial.GetFloat("_Blend"));
		Near(Color.white, day.globalLightMaterial[0].color);
		// At noon the sun and moon stand opposite, at y = 700 and y = -700.
		Assert.Equal(700f, day.transform.Find("sun").position.y, 0);
		Assert.Equal(-700f, day.transform.Find("moon").position.y, 0);

		RunUntil(day, 0.75f);
		Assert.Equal(1f, day.GetDuskFactor(), 2);

		RunUntil(day, 0.95f);
		Assert.Equal(1f, day.GetNightFactor());
		Assert.Equal(0f, day.GetDuskFactor(), 4);
		Assert.Equal(0f, SunLight(day).intensity);
		Assert.Equal(0.3f, MoonLight(day).intensity, 4);
		Assert.Equal(1f, light.light.intensity);
		Assert.Equal(3f, fireflies.particleSystem.emissionRate);
		Near(new Color(0.1f, 0.1f, 0.2f, 1f), RenderSettings.ambientLight);
		Assert.Equal(1f, day.cloudMaterial.GetFloat("_Blend"));
	}

	[Fact]
	public void SkyZoneBlendsItsPresetAsTheHeroNearsItsCentre()
	{
		// A unit-radius sphere scaled by 100 gives a trigger of radius 100 around the origin. Its
		// preset sets red day fog and a sun intensity of 3.
		GameObject hero = EnterLevel("zephyrIsland", level => {
			SkyPreset preset = new GameObject("localSky").AddComponent<SkyPreset>();
			preset.fogDay = Color.red;
			preset.sunMaxIntensity = 3f;
			GameObject zone = new GameObject("skyZone");
			zone.AddComponent<SphereCollider>().isTrigger = true;
			zone.GetComponent<SphereCollider>().radius = 1f;
			zone.transform.localScale = new Vector3(100f, 100f, 100f);
			zone.AddComponent<SkyZone>().skyPresetGameObject = preset.gameObject;
			preset.transform.parent = zone.transform.parent = level.transform;
		});
		DayManager day = DayManager.Get();
		// Noon is forced, and the hero at spawn x = 300 is outside the zone. So the blend is 0 and
		// the fog keeps the default day colour.
		day.normalizedTime = 0.5f;
		Frames(5);
		Assert.Equal(0f, day.localSkyBlend);
		Near(new Color(0.7f, 0.8f, 0.9f, 1f), RenderSettings.fogColor);

		hero.transform.position = new Vector3(75f, 0f, 0f);
		Frames(5);
		// A blend of 0.5 puts the sun halfway from the default 1 to the preset's 3: 1 + 0.5 × 2 =
		// 2.
		Assert.Equal(0.5f, day.localSkyBlend, 3);
		Assert.Equal(2f, SunLight(day).intensity, 3);

		hero.transform.position = Vector3.zero;
		Frames(5);
		Assert.Equal(1f, day.localSkyBlend);
		Near(Color.red, RenderSettings.fogColor);
		Assert.Equal(3f, SunLight(day).intensity);

		hero.transform.position = new Vector3(300f, 0f, 0f);
		Frames(5);
		Assert.Equal(0f, day.localSkyBlend);
		Assert.Equal(1f, SunLight(day).intensity);
	}

	[Fact]
	public void IndoorsTheDayHoldsItsNightValues()
	{
		EnterLevel("home", level => new GameObject("noBackgroundLoad").transform.parent = level.transform);
		DayManager day = DayManager.Get();
		Assert.False(day.outside);
		day.normalizedTime = 0.5f;
		Frames(60);
		// The forced noon is undone: after 60 frames the time is 0.1, night factor 1, the sun
		// hidden and fog black.
		Assert.Equal(0.1f, day.normalizedTime);
		Assert.Equal(1f, day.GetNightFactor());
		Assert.False(day.transform.Find("sun").gameObject.activeSelf);
		Near(Color.black, RenderSettings.fogColor);
		// Leaving home for zephyrIsland turns outside and the sun back on in the same DayManager.
		StoryManager.Get().LoadLevel("zephyrIsland");
		while (GameManager.GetGameState() != GameManager.GameState.Running) Frames(1);
		Assert.True(day.outside);
		Assert.True(day.transform.Find("sun").gameObject.activeSelf);
	}

	[Fact]
	public void CloudsCircleTheCameraAtTheirGeneratorsHeight()
	{
		DayManager day = StartDay();
		GameObject generator = new GameObject("clouds");
		generator.transform.position = new Vector3(0f, 300f, 0f);
		GameObject cloud = new GameObject("cloud");
		cloud.AddComponent<CloudControl>();
		// The template cloud holds a CloudControl and a child mesh and is itself a generator
		// child. So after 3 clouds are made the generator has 4 children.
		new GameObject("mesh").AddComponent<MeshRenderer>().transform.parent = cloud.transform;
		cloud.transform.parent = generator.transform;
		CloudGenerator clouds = generator.AddComponent<CloudGenerator>();
		clouds.cloud = cloud;
		clouds.nbClouds = 3;
		Frames(2);
		Assert.Equal(4, generator.transform.childCount);
		Vector3 camera = Camera.main.transform.position;
		foreach (Transform c in generator.transform) {
			Assert.Equal(300f, c.position.y, 2);
			// Every child, the template included, must sit at the generator's height of 300 and
			// 2000 from the camera horizontally. Its mesh material name must start with clouds.
			Assert.Equal(2000f, new Vector2(c.position.x - camera.x, c.position.z - camera.z).magnitude, 1);
			Assert.StartsWith("clouds", c.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
		}
	}
}
