using UnityEngine;
using Xunit;

public class J18MusicTests : GameTest
{
	[Fact]
	public void MusicZonePlaysItsThemeWhileTheHeroIsInside()
	{
		J17DayNightTests.EnterLevel("zephyrIsland");
		AudioSource audio = MusicManager.Get().audio;
		Frames(150);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.isPlaying);
		Assert.Equal(0.4f, audio.volume, 2);

		GameObject zone = new GameObject("musicZone");
		zone.AddComponent<BoxCollider>().isTrigger = true;
		zone.transform.localScale = new Vector3(20f, 20f, 20f);
		MusicZone music = zone.AddComponent<MusicZone>();
		music.music = (AudioClip)Resources.Load("Musics/bossTheme");
		GameObject hero = J17DayNightTests.Hero(new Vector3(100f, 0f, 0f));
		Frames(5);
		Assert.Equal("oceanTheme", audio.clip.name);

		hero.transform.position = Vector3.zero;
		Frames(30);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.volume < 0.2f);
		Frames(30);
		Assert.Equal("bossTheme", audio.clip.name);
		Frames(120);
		Assert.Equal(0.4f, audio.volume, 2);

		hero.transform.position = new Vector3(100f, 0f, 0f);
		Frames(120);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.isPlaying);
	}
}
