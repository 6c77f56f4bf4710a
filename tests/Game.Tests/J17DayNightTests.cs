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

	static void RunUntil(DayManager day, float t)
	{
		while (day.normalizedTime < t) Frames(1);
	}

	static void Near(Color expected, Color actual)
	{
		Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.001f, expected + " != " + actual);
	}

	static Light SunLight(DayManager day) { return day.transform.Find("sun").GetComponent<Light>(); }
	static Light MoonLight(DayManager day) { return day.transform.Find("moon").GetComponent<Light>(); }

	internal static void EnterLevel(string level)
	{
		Application.LoadLevel("titleMenu");
		Frames(1);
		StoryManager.Get().LoadLevel(level);
		while (GameManager.GetGameState() != GameManager.GameState.Running) Frames(1);
		Frames(1);
	}

	internal static GameObject Hero(Vector3 position)
	{
		GameObject hero = new GameObject("heroRoot");
		hero.tag = "Player";
		GameObject collider = new GameObject("heroCollider");
		collider.AddComponent<CapsuleCollider>();
		collider.transform.parent = hero.transform;
		hero.transform.position = position;
		return hero;
	}

	[Fact]
	public void ADayPassesThroughDawnNoonDuskAndNight()
	{
		DayManager day = StartDay();
		Assert.Equal(60f, day.period);

		RunUntil(day, 0.25f);
		Assert.Equal(1f, day.GetDawnFactor(), 2);
		Assert.Equal(0.5f, day.GetNightFactor(), 1);

		RunUntil(day, 0.5f);
		Assert.Equal(1f, day.GetDayFactor());
		Assert.Equal(0f, day.GetDawnFactor(), 4);
		Assert.Equal(1f, SunLight(day).intensity);
		Assert.Equal(0f, MoonLight(day).intensity);
		Near(new Color(0.4f, 0.4f, 0.4f, 1f), RenderSettings.ambientLight);
		Near(new Color(0.7f, 0.8f, 0.9f, 1f), RenderSettings.fogColor);

		RunUntil(day, 0.75f);
		Assert.Equal(1f, day.GetDuskFactor(), 2);

		RunUntil(day, 0.95f);
		Assert.Equal(1f, day.GetNightFactor());
		Assert.Equal(0f, day.GetDuskFactor(), 4);
		Assert.Equal(0f, SunLight(day).intensity);
		Assert.Equal(0.3f, MoonLight(day).intensity, 4);
		Near(new Color(0.1f, 0.1f, 0.2f, 1f), RenderSettings.ambientLight);
	}

	[Fact]
	public void SkyZoneBlendsItsPresetAsTheHeroNearsItsCentre()
	{
		DayManager day = StartDay();
		day.normalizedTime = 0.5f;
		GameObject localSky = new GameObject("localSky");
		SkyPreset preset = localSky.AddComponent<SkyPreset>();
		preset.fogDay = Color.red;
		preset.sunMaxIntensity = 3f;
		GameObject zone = new GameObject("skyZone");
		zone.AddComponent<SphereCollider>().isTrigger = true;
		zone.GetComponent<SphereCollider>().radius = 1f;
		zone.transform.localScale = new Vector3(100f, 100f, 100f);
		zone.AddComponent<SkyZone>().skyPresetGameObject = localSky;
		GameObject hero = Hero(new Vector3(300f, 0f, 0f));
		Frames(5);
		Assert.Equal(0f, day.localSkyBlend);
		Near(new Color(0.7f, 0.8f, 0.9f, 1f), RenderSettings.fogColor);

		hero.transform.position = new Vector3(75f, 0f, 0f);
		Frames(5);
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
		DayManager day = StartDay();
		day.normalizedTime = 0.5f;
		day.outside = false;
		Frames(60);
		Assert.Equal(0.1f, day.normalizedTime);
		Assert.Equal(1f, day.GetNightFactor());
		Assert.False(day.transform.Find("sun").gameObject.activeSelf);
		Near(Color.black, RenderSettings.fogColor);
		day.outside = true;
		Frames(1);
		Assert.True(day.transform.Find("sun").gameObject.activeSelf);
	}
}
