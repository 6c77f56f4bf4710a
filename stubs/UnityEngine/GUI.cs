// Stand-in for Unity's IMGUI (see README): nothing is drawn; each frame records label/button texts and drawn textures with rects. Skin file (.guiskin): one style a line, `label|button|toggle|box|style <name> [fontSize=N] [alignment=MiddleCenter] [textColor=(r,g,b,a)]`, `#` starts a comment, custom styles in file order.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Seven of Unity's nine anchors; UpperRight and LowerCenter are absent, so
	/// alignment=UpperRight in a skin file makes Enum.Parse throw.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerRight }

	/// <summary>
	/// Only ScaleToFit exists, and DrawTexture ignores it anyway; Unity also has StretchToFill and
	/// ScaleAndCrop.
	/// </summary>
	public enum ScaleMode { ScaleToFit }

	public class GUIStyleState
	{
		public Color textColor = new Color(1f, 1f, 1f, 1f);
	}

	public class GUIStyle
	{
		public string name = "";
		public int fontSize;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
		public GUIStyle toggle = new GUIStyle { name = "toggle" };
		public GUIStyle box = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUISkin() { }

		/// <summary>
		/// An unknown name adds a new default style to customStyles and returns it, whereas Unity
		/// warns that the style is missing and adds nothing.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { label, button, toggle, box })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			foreach (GUIStyle s in customStyles)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			GUIStyle added = new GUIStyle { name = styleName };
			List<GUIStyle> all = new List<GUIStyle>(customStyles);
			all.Add(added);
			customStyles = all.ToArray();
			return added;
		}

		internal void LoadText(string text)
		{
			List<GUIStyle> custom = new List<GUIStyle>();
			foreach (string raw in (text ?? "").Split('\n'))
			{
				string line = raw.Trim();
				int hash = line.IndexOf('#');
				if (hash >= 0)
					line = line.Substring(0, hash).Trim();
				if (line.Length == 0)
					continue;
				string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				GUIStyle style;
				int first = 1;
				switch (words[0])
				{
					case "label": style = label; break;
					case "button": style = button; break;
					case "toggle": style = toggle; break;
					case "box": style = box; break;
					case "style":
						style = new GUIStyle { name = words.Length > 1 ? words[1] : "" };
						custom.Add(style);
						first = 2;
						break;
					default: continue;
				}
				for (int i = first; i < words.Length; i++)
				{
					int eq = words[i].IndexOf('=');
					if (eq < 0)
						continue;
					string key = words[i].Substring(0, eq), value = words[i].Substring(eq + 1);
					if (key == "fontSize")
						style.fontSize = int.Parse(value, CultureInfo.InvariantCulture);
					else if (key == "alignment")
						style.alignment = (TextAnchor)Enum.Parse(typeof(TextAnchor), value, true);
					else if (key == "textColor")
					{
						string[] c = value.Trim('(', ')').Split(',');
						float[] f = { 1f, 1f, 1f, 1f };
						for (int k = 0; k < c.Length && k < 4; k++)
							f[k] = float.Parse(c[k], CultureInfo.InvariantCulture);
						style.normal.textColor = new Color(f[0], f[1], f[2], f[3]);
					}
				}
			}
			customStyles = custom.ToArray();
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static class GUI
	{
		internal struct Control
		{
			public string text;
			public Rect rect;
			public bool clickable;
			public string texture;
			public Color color;
		}

		static GUISkin current;
		static List<Control> frame = new List<Control>();
		static List<Control> last = new List<Control>();
		static Vector2? pendingClick;
		static Vector2? click;

		public static Color color = new Color(1f, 1f, 1f, 1f);
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static GUISkin skin
		{
			get { return current ? current : (current = new GUISkin { name = "default" }); }
			set { current = value; }
		}

		internal static List<Control> LastFrame { get { return last; } }

		internal static void ClickAt(Vector2 point) { pendingClick = point; }

		internal static void BeginFrame()
		{
			frame = new List<Control>();
			click = pendingClick;
			pendingClick = null;
			current = null;
			matrix = Matrix4x4.identity;
		}

		internal static void EndFrame()
		{
			last = frame;
			frame = new List<Control>();
			click = null;
		}

		internal static void ResetAll()
		{
			frame = new List<Control>();
			last = new List<Control>();
			pendingClick = null;
			click = null;
			current = null;
			color = new Color(1f, 1f, 1f, 1f);
			depth = 0;
			matrix = Matrix4x4.identity;
		}

		static Vector2 Apply(float x, float y)
		{
			return new Vector2(matrix.m00 * x + matrix.m01 * y + matrix.m03, matrix.m10 * x + matrix.m11 * y + matrix.m13);
		}

		static bool Record(Rect position, string text, bool clickable, Texture image = null)
		{
			Vector2 a = Apply(position.x, position.y), b = Apply(position.x + position.width, position.y + position.height);
			Rect r = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
			frame.Add(new Control { text = text ?? "", rect = r, clickable = clickable, texture = image ? image.name : null, color = color });
			if (!clickable || click == null)
				return false;
			Vector2 p = click.Value;
			return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
		}

		public static void Label(Rect position, string text) { Record(position, text, false); }

		/// <summary>
		/// The style is ignored and only text and rect are recorded, while Unity draws with the
		/// style.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Record(position, text, false); }

		public static bool Button(Rect position, string text) { return Record(position, text, true); }

		public static bool Button(Rect position, string text, GUIStyle style) { return Record(position, text, true); }

		/// <summary>
		/// The image is neither drawn nor recorded (the control's texture stays null), here and in
		/// the overload below, while Unity shows the image on the button.
		/// </summary>
		public static bool Button(Rect position, Texture image) { return Record(position, "", true); }

		public static bool Button(Rect position, Texture image, GUIStyle style) { return Record(position, "", true); }

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return Record(position, text, true) ? !value : value; }

		public static void DrawTexture(Rect position, Texture image) { Record(position, "", false, image); }

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record(position, "", false, image); }
	}
}
