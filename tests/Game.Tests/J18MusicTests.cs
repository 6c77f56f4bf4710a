/*
 * Exercises MusicManager's single audio source. Music zones swap the level theme with a fade,
 * added musics compete by priority, the pause menu stops playback, and SoundVariation varies a
 * source around its set volume and pitch. The zone and priority tests use EnterLevel on
 * zephyrIsland, where oceanTheme plays at 0.4.
 */
using UnityEngine;
using Xunit;

public class J18MusicTests : GameTest
{
	[Fact]
	public void MusicZonePlaysItsThemeWhileTheHeroIsInside()
	{
		GameObject hero = J17DayNightTests.EnterLevel("zephyrIsland", level => {
			GameObject zone = new GameObject("musicZone");
			zone.AddComponent<BoxCollider>().isTrigger = true;
			// A unit box scaled by 20 covers ±10 around the origin, so the hero at spawn x = 300
			// starts outside it.
			zone.transform.localScale = new Vector3(20f, 20f, 20f);
			zone.AddComponent<MusicZone>().music = (AudioClip)Resources.Load("Musics/bossTheme");
			zone.transform.parent = level.transform;
		});
		AudioSource audio = MusicManager.Get().audio;
		Frames(150);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.isPlaying);
		Assert.Equal(0.4f, audio.volume, 2);

		// On entering, oceanTheme must fade below 0.2 within 30 frames. bossTheme replaces it 30
		// frames later and is back at 0.4 after 120 more.
		hero.transform.position = Vector3.zero;
		Frames(30);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.volume < 0.2f);
		Frames(30);
		Assert.Equal("bossTheme", audio.clip.name);
		Frames(120);
		Assert.Equal(0.4f, audio.volume, 2);

		hero.transform.position = new Vector3(300f, 0f, 0f);
		Frames(120);
		Assert.Equal("oceanTheme", audio.clip.name);
		Assert.True(audio.isPlaying);
	}

	[Fact]
	public void TheHighestPriorityMusicPlaysAndTheMenuPausesIt()
	{
		J17DayNightTests.EnterLevel("zephyrIsland");
		MusicManager manager = MusicManager.Get();
		AudioSource audio = manager.audio;
		// Expected outcome: the clip added at 10 plays. Neither the second bossTheme entry at 20
		// nor the unknown name at 30 takes over.
		manager.AddMusic("bossTheme", 2);
		manager.AddMusic(Resources.Load("Musics/aqualumsContestKidnapping") as AudioClip, 10);
		manager.AddMusic("bossTheme", 20);
		manager.AddMusic("noSuchTheme", 30);
		Frames(150);
		Assert.Equal("aqualumsContestKidnapping", audio.clip.name);

		Press("Start");
		Assert.Equal(GameManager.GameState.Menu, GameManager.GetGameState());
		Assert.False(audio.isPlaying);
		Press("Start");
		Assert.True(audio.isPlaying);

		manager.RemoveMusic("aqualumsContestKidnapping");
		Frames(60);
		Assert.Equal("bossTheme", audio.clip.name);
		// With bossTheme and the level's oceanTheme also removed nothing is left: clip null and
		// volume 0.
		manager.RemoveMusic("bossTheme");
		manager.RemoveMusic("oceanTheme");
		Frames(60);
		Assert.Null(audio.clip);
		Assert.Equal(0f, audio.volume);
	}

	[Fact]
	public void SoundVariationVariesVolumeAndPitchAroundTheirFirstValues()
	{
		GameObject sound = new GameObject("squeak");
		sound.AddComponent<AudioSource>().clip = (AudioClip)Resources.Load("Sounds/punchSound");
		sound.audio.volume = 0.5f;
		sound.audio.playOnAwake = false;
		SoundVariation variation = sound.AddComponent<SoundVariation>();
		variation.playOnStart = true;
		// playOnStart starts the clip on the first frame although playOnAwake is off. Over 20
		// calls each ReInitVolumeAndPitch must give a volume in 0.4..0.5, from the set 0.5, and a
		// pitch in 0.9..1.1.
		Frames(1);
		Assert.True(sound.audio.isPlaying);
		for (int i = 0; i < 20; i++) {
			variation.ReInitVolumeAndPitch();
			Assert.InRange(sound.audio.volume, 0.4f, 0.5f);
			Assert.InRange(sound.audio.pitch, 0.9f, 1.1f);
		}
	}
}
