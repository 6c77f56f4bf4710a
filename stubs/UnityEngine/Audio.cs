// Stand-in for Unity's audio (see README): sources keep their settings and play for the clip's length, no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip()
		{
		}

		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public float time;
		bool playing;
		bool awoke;
		int playFrame;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			awoke = true;
			if (clip == null) return;
			playing = true;
			time = 0f;
			playFrame = EngineHost.Frame;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			time = 0f;
		}

		/// <summary>
		/// A playOnAwake source starts on its first engine frame here, not at Awake as in Unity.
		/// </summary>
		internal override void EngineFrame(float deltaTime)
		{
			if (!awoke)
			{
				awoke = true;
				if (playOnAwake && !playing) Play();
			}
			if (!playing) return;
			float length = clip != null ? clip.length : 0f;
			if (length <= 0f)
			{
				if (!loop && EngineHost.Frame > playFrame) Stop();
				return;
			}
			time += deltaTime * pitch;
			if (time < length) return;
			if (loop) time %= length;
			else Stop();
		}
	}
}
