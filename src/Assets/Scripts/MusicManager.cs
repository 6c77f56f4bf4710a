/*
 * Keeps a set of prioritised music clips, keyed by clip name, and plays only the highest-priority
 * one on this object's single AudioSource. Adding or removing a clip recomputes the winner. Each
 * frame, a change of winner fades the current track out in real time and starts the new clip at
 * zero volume. Otherwise the volume eases toward the master music volume times the correction
 * factor. Playback pauses while the game is in the menu state.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour {

    class Music
    {
        public AudioClip clip = null;
        public string name = null;
        public int priority = 0;
        public bool loop = false;
    }

    /// <summary>
    /// Scales MasterManager's music volume into the target volume in Update; with master volume 1.0
    /// the target is 0.4.
    /// </summary>
    public float correctionFactor = 0.4F;

    private Music highestMusic = null;
    private Dictionary<string, Music> musics = new Dictionary<string, Music>();

    /// <summary>
    /// Previous Update's real-time stamp, so fades use unscaled time and still progress when
    /// Time.timeScale is zero.
    /// </summary>
    private float lastTime = 0.0F;

    private void Awake()
    {
        audio.ignoreListenerVolume = true;
        lastTime = Time.realtimeSinceStartup;
        AddMusic("oceanTheme", 0);
    }

    /// <summary>
    /// Strict greater-than keeps the first key visited among equal priorities. Starting at -1 means
    /// a negative priority is never chosen, and an empty set yields null, which fades the music
    /// out.
    /// </summary>
    private void UpdateHighestMusic()
    {
        int priority = -1;
        string max = string.Empty;
        foreach (string name in musics.Keys)
        {
            if (musics[name].priority > priority)
            {
                max = name;
                priority = musics[name].priority;
            }
        }
        if (max != string.Empty)
        {
            highestMusic = musics[max];
        }
        else
        {
            highestMusic = null;
        }
    }

    public void AddMusic(string name, int priority)
    {
        AddMusic(name, priority, true);
    }

    public void AddMusic(string name, int priority, bool loop)
    {
        AudioClip clip = (AudioClip)Resources.Load("Musics/" + name);
        AddMusic(clip, priority, loop);
    }

    public void AddMusic(AudioClip clip, int priority)
    {
        AddMusic(clip, priority, true);
    }

    /// <summary>
    /// A null clip, such as a failed Resources.Load, or an already registered name is ignored, so
    /// the first registration's priority and loop are kept.
    /// </summary>
    public void AddMusic(AudioClip clip, int priority, bool loop)
    {
        if (clip != null && !musics.ContainsKey(clip.name))
        {
            Music m = new Music();
            m.name = clip.name;
            m.priority = priority;
            m.clip = clip;
            m.loop = loop;

            if (m.clip != null)
            {
                musics.Add(clip.name, m);
                Debug.Log("AddMusic " + clip.name);
            }
        }
        UpdateHighestMusic();
    }

    public void RemoveMusic(string name)
    {
        Debug.Log("RemoveMusic " + name);
        if (musics.ContainsKey(name))
        {
            musics.Remove(name);
        }
        UpdateHighestMusic();
    }

    public void RemoveMusic(AudioClip clip)
    {
        RemoveMusic(clip.name);
    }

	void Update ()
    {
        // One unit of volume per two real seconds, so fading from 1.0 to 0 takes two seconds.
        float inverseAttenuationSpeed = 2f;

        float deltaTime = Time.realtimeSinceStartup - lastTime;
        lastTime = Time.realtimeSinceStartup;

        if (GameManager.GetGameState() == GameManager.GameState.Menu)
        {
            if (audio.isPlaying)
            {
                audio.Pause();
            }
        }
        else
        {
            if (!audio.isPlaying)
            {
                audio.Play();
            }
        }

	    if (highestMusic == null)
        {
            audio.volume -= deltaTime / inverseAttenuationSpeed;
            if (audio.volume <= 0.0F)
            {
                audio.volume = 0.0F;
                audio.clip = null;
            }
        }
        else if (audio.clip != highestMusic.clip)
        {
            // The new clip starts only once the old one reaches zero volume; the last branch then
            // fades it in.
            audio.volume -= deltaTime / inverseAttenuationSpeed;
            if (audio.volume <= 0.0F)
            {
                audio.volume = 0.0F;
                audio.clip = highestMusic.clip;
                audio.loop = highestMusic.loop;
                Debug.Log("Play "+highestMusic.name+" "+highestMusic.loop);
                audio.Play();
            }
        }
        else
        {
            // With t = deltaTime * 5, at 60 fps each frame closes about 8% of the remaining gap to
            // the target.
            audio.volume = Mathf.Lerp(audio.volume, (MasterManager.Get().currentMusicVolume * correctionFactor), deltaTime * 5.0F);
        }
	}
    public void Play()
    {
        audio.Play();
    }

    /// <summary>
    /// Instantiates the prefab when no object carries the tag, so later calls find it only if the
    /// prefab has that tag.
    /// </summary>
    public static MusicManager Get()
    {
        GameObject managerObject = GameObject.FindGameObjectWithTag("MusicManager");
        if (managerObject == null)
        {
            managerObject = (GameObject)Instantiate(Resources.Load("Prefabs/Utils/Managers/musicManager"));
        }
        return managerObject.GetComponent<MusicManager>();
    }

    void OnLevelLoaded()
    {}
}
