// Stand-in for Unity's Time (see README): game time advanced 1/60 s a frame, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameLength = 1f / 60f;
		internal static bool inFixed;
		internal static float fixedPending;
		static float delta;
		static double now, realtime;
		static int frames;

		public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } }
		public static float time { get { return (float)now; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get { return frames; } }
		public static int renderedFrameCount { get { return frames; } }
		public static float realtimeSinceStartup { get { return (float)realtime; } }

		internal static void Advance()
		{
			frames++;
			// Unlike Unity's wall-clock value, this counts 1/60 s for each simulated frame.
			realtime += FrameLength;
			delta = FrameLength * timeScale;
			now += delta;
			fixedPending += delta;
		}

		internal static void Reset()
		{
			inFixed = false;
			fixedPending = delta = 0f;
			now = realtime = 0;
			frames = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
