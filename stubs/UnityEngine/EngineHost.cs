// Host-only controls of the stand-in (see README), core part: reset, scene list, scene filling, frame stepping, quit.
using System;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static Action<string> SceneLoading;
		public static bool QuitRequested { get; internal set; }
		public static int Frame { get; private set; }

		public static void Reset()
		{
			Loop.Reset();
			Time.Reset();
			Application.Reset();
			Resources.Reset();
			GUI.ResetAll();
			Input.ResetAll();
			Physics.ResetAll();
			QuitRequested = false;
			Frame = 0;
		}

		public static void SetScenes(params string[] names) { Application.scenes = names ?? new string[0]; }

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++) {
				Frame++;
				Loop.Frame();
			}
		}
	}
}
