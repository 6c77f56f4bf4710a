// Stand-in for Unity's legacy Animation (see README): `clips` = "name length [loop] [time:Method[:arg] ...]; ..."; playing clips advance each frame and send their events.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		internal struct ClipEvent
		{
			public float time;
			public string method;
			public object arg;
		}

		public float length;
		internal bool loop;
		internal List<ClipEvent> events = new List<ClipEvent>();

		public AnimationClip() { }

		internal static AnimationClip Parse(string entry)
		{
			string[] words = entry.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			AnimationClip clip = new AnimationClip { name = words[0] };
			if (words.Length > 1)
				float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out clip.length);
			for (int i = 2; i < words.Length; i++)
			{
				if (words[i] == "loop")
				{
					clip.loop = true;
					continue;
				}
				string[] parts = words[i].Split(':');
				ClipEvent e = new ClipEvent { method = parts.Length > 1 ? parts[1] : "" };
				float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out e.time);
				if (parts.Length > 2)
				{
					float f;
					e.arg = float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (object)f : parts[2];
				}
				if (e.method.Length > 0)
					clip.events.Add(e);
			}
			clip.events.Sort((a, b) => a.time.CompareTo(b.time));
			return clip;
		}
	}

	public class AnimationState
	{
		internal AnimationClip clip;
		internal bool playing;
		internal bool fresh;
		public float speed = 1f;
		public float time;

		public float length { get { return clip.length; } }

		public float normalizedTime
		{
			get { return clip.length > 0f ? time / clip.length : 0f; }
			set { time = value * clip.length; fresh = false; }
		}
	}

	public class Animation : Behaviour
	{
		class Table
		{
			public Animation owner;
			public string source;
			public List<AnimationState> states = new List<AnimationState>();
			public int listed;
		}

		public string clips = "";
		Table table;

		public Animation() { }

		List<AnimationState> States()
		{
			if (table != null && table.owner == this && table.source == clips)
				return table.states;
			Table old = table;
			table = new Table { owner = this, source = clips };
			foreach (string entry in (clips ?? "").Split(';'))
				if (entry.Trim().Length > 0)
					table.states.Add(new AnimationState { clip = AnimationClip.Parse(entry.Trim()) });
			table.listed = table.states.Count;
			if (old != null)
				foreach (AnimationState s in old.states)
					State(s.clip.name).speed = s.speed;
			return table.states;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in States())
				if (s.clip.name == name)
					return s;
			return null;
		}

		AnimationState State(string name)
		{
			AnimationState s = Find(name);
			if (s == null)
			{
				s = new AnimationState { clip = new AnimationClip { name = name ?? "" } };
				table.states.Add(s);
			}
			return s;
		}

		public AnimationState this[string name] { get { return State(name); } }

		public AnimationClip clip
		{
			get
			{
				List<AnimationState> states = States();
				return table.listed > 0 ? states[0].clip : State("").clip;
			}
		}

		public bool isPlaying { get { return States().Exists(s => s.playing); } }

		public bool IsPlaying(string name)
		{
			AnimationState s = Find(name);
			return s != null && s.playing;
		}

		public bool Play()
		{
			States();
			return table.listed > 0 && Play(table.states[0].clip.name);
		}

		/// <summary>
		/// An unknown name gets a new empty state and returns true, whereas Unity returns false
		/// when no clip has that name.
		/// </summary>
		public bool Play(string animation)
		{
			AnimationState target = State(animation);
			foreach (AnimationState s in States())
				if (s != target)
				{
					s.playing = false;
					s.time = 0f;
				}
			Start(target);
			return true;
		}

		/// <summary>
		/// Both overloads cut straight to the clip through Play and ignore fadeLength, while Unity
		/// blends over the fade time.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }

		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		/// <summary>
		/// Starts the state without touching others or any weight, while Unity fades the clip's
		/// weight toward the target.
		/// </summary>
		public void Blend(string animation) { Start(State(animation)); }

		static void Start(AnimationState s)
		{
			if (s.playing)
				return;
			s.playing = true;
			s.time = 0f;
			s.fresh = true;
		}

		public void Stop()
		{
			foreach (AnimationState s in States())
			{
				s.playing = false;
				s.time = 0f;
			}
		}

		/// <summary>
		/// Does nothing here; Unity's Sample applies the current animation state to the object.
		/// </summary>
		public void Sample() { }

		internal override void EngineFrame(float deltaTime)
		{
			List<AnimationClip.ClipEvent> due = new List<AnimationClip.ClipEvent>();
			foreach (AnimationState s in States().ToArray())
				if (s.playing)
					Advance(s, deltaTime, due);
			foreach (AnimationClip.ClipEvent e in due)
				if (gameObject)
					gameObject.SendMessage(e.method, e.arg);
		}

		static void Advance(AnimationState s, float dt, List<AnimationClip.ClipEvent> due)
		{
			float length = s.clip.length, from = s.time, to = s.time + dt * s.speed;
			bool fresh = s.fresh;
			s.fresh = false;
			if (s.clip.loop && length > 0f)
			{
				for (int k = (int)Math.Floor(from / length); k <= (int)Math.Floor(to / length); k++)
					foreach (AnimationClip.ClipEvent e in s.clip.events)
					{
						float t = k * length + e.time;
						if ((t > from || fresh && t == from) && t <= to)
							due.Add(e);
					}
				s.time = to;
				return;
			}
			bool ends = to >= length;
			if (ends)
				to = length;
			foreach (AnimationClip.ClipEvent e in s.clip.events)
				if ((e.time > from || fresh && e.time == from) && e.time <= to)
					due.Add(e);
			if (ends)
			{
				s.playing = false;
				s.time = 0f;
			}
			else
				s.time = to;
		}
	}
}
