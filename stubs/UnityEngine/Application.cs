// Stand-in for Unity's Application (see README): scene loading from the host's scene list, quit, URL and screenshot logs.
namespace UnityEngine
{
	public enum ThreadPriority { Low = 0, Normal = 2 }

	public static class Application
	{
		internal static string[] scenes = new string[0];
		static int level;
		static string levelName = "";

		public static int loadedLevel { get { return level; } }
		public static string loadedLevelName { get { return levelName; } }
		/// <summary>
		/// Always false here, while Unity reports true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

		internal static void Reset()
		{
			level = 0;
			levelName = "";
			targetFrameRate = -1;
			backgroundLoadingPriority = ThreadPriority.Normal;
		}

		public static void LoadLevel(int index) { Request(index, false, null); }
		public static void LoadLevel(string name) { Request(System.Array.IndexOf(scenes, name), false, null, name); }
		public static void LoadLevelAdditive(string name) { Request(System.Array.IndexOf(scenes, name), true, null, name); }

		/// <summary>
		/// The operation is marked done when the load runs, not spread over later frames as in
		/// Unity.
		/// </summary>
		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			Request(System.Array.IndexOf(scenes, name), true, op, name);
			return op;
		}

		static void Request(int index, bool additive, AsyncOperation op, string name = null)
		{
			if (index < 0 || index >= scenes.Length) {
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				if (op != null) op.isDone = true;
				return;
			}
			if (Loop.inFrame) Loop.loads.Add(() => Load(index, additive, op));
			else Load(index, additive, op);
		}

		static void Load(int index, bool additive, AsyncOperation op)
		{
			if (!additive) {
				foreach (GameObject g in Object.SceneObjects.ToArray())
					if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) Object.DestroyNow(g);
				level = index;
				levelName = scenes[index];
			}
			if (EngineHost.SceneLoading != null) {
				try { EngineHost.SceneLoading(scenes[index]); } catch (System.Exception e) { Debug.LogException(e); }
			}
			if (op != null) op.isDone = true;
			if (!additive) Loop.SendToAll("OnLevelWasLoaded", index);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineHost.QuitRequested = true;
		}

		/// <summary>
		/// Only logs the URL, whereas Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 0); }

		/// <summary>
		/// Only logs, and no image is written, unlike Unity.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize) { Debug.Log("Application.CaptureScreenshot: " + filename); }
	}
}
