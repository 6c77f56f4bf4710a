// Stand-in for Unity's Input (see README): buttons, keys, axes and mouse set by the host; Down/Up last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> pressed = new HashSet<string>();
		static HashSet<string> released = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>();
		static HashSet<string> up = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetButton(string name) { return held.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name); }
		public static bool GetButtonUp(string name) { return up.Contains(name); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }

		/// <summary>
		/// An axis never set gives 0, where Unity throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string name)
		{
			float v;
			return axes.TryGetValue(name, out v) ? v : 0f;
		}

		/// <summary>
		/// No smoothing is applied anywhere, so unlike Unity this always equals GetAxis.
		/// </summary>
		public static float GetAxisRaw(string name) { return GetAxis(name); }

		internal static string KeyName(string name)
		{
			KeyCode k;
			if (name.Length > 0 && !char.IsDigit(name[0]) && name[0] != '-' && Enum.TryParse(name, true, out k))
				return k.ToString();
			return name;
		}

		internal static void Press(string name)
		{
			name = KeyName(name);
			if (held.Add(name))
				pressed.Add(name);
		}

		internal static void Release(string name)
		{
			name = KeyName(name);
			if (held.Remove(name))
				released.Add(name);
		}

		internal static void SetAxis(string name, float value) { axes[name] = value; }

		internal static void NextFrame()
		{
			HashSet<string> t = down;
			down = pressed;
			pressed = t;
			pressed.Clear();
			t = up;
			up = released;
			released = t;
			released.Clear();
		}

		internal static void ResetAll()
		{
			held.Clear();
			pressed.Clear();
			released.Clear();
			down.Clear();
			up.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
			Screen.lockCursor = false;
			Random.Reseed();
			PlayerPrefs.Forget();
		}
	}
}
