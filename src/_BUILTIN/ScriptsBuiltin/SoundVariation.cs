/*
 * Gives the attached AudioSource a random pitch and volume around the values read in Awake, and
 * can play it on Start.
 */
using UnityEngine;

public class SoundVariation : MonoBehaviour {
	
	private float initialVolume;
	private float initialPitch;
	public bool enableVariation = true;
	public float pitchVariation = 0.1f;
	public float volumeVariation = 0.1f;
	public bool playOnStart;

	
	public void ReInitVolumeAndPitch()
	{
		if (enableVariation)
		{
			audio.pitch = Random.Range(initialPitch - pitchVariation, initialPitch + pitchVariation);
			// Volume only varies downward, so 0.8 with a variation of 0.1 gives 0.7 to 0.8; pitch
			// varies both ways.
			audio.volume = Random.Range(initialVolume - volumeVariation, initialVolume);
		}
	}
	
	
	void Awake()
	{
		initialVolume = audio.volume;
		initialPitch = audio.pitch;
		ReInitVolumeAndPitch();
	}
	
	void Start()
	{
		if (playOnStart)
			audio.Play();
	}
}
