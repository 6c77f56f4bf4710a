// Stand-in host controls for Unity's IMGUI (see README): the texts and drawn textures of the last GUI frame and clicks on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static bool Click(string text)
		{
			List<GUI.Control> controls = GUI.LastFrame;
			int found = -1;
			for (int pass = 0; pass < 4 && found < 0; pass++)
				for (int i = 0; i < controls.Count && found < 0; i++)
				{
					GUI.Control c = controls[i];
					bool exact = c.text == text;
					bool match = pass < 2 ? exact : c.text.Contains(text);
					bool wantClickable = pass % 2 == 0;
					if (match && (!wantClickable || c.clickable) && c.text.Length > 0)
						found = i;
				}
			if (found < 0)
				return false;
			Rect r = controls[found].rect;
			GUI.ClickAt(new Vector2(r.x + r.width / 2f, r.y + r.height / 2f));
			return true;
		}

		public static IReadOnlyList<string> GuiTexts
		{
			get
			{
				List<string> texts = new List<string>();
				GUI.Control previous = new GUI.Control { text = "" };
				foreach (GUI.Control c in GUI.LastFrame)
				{
					if (c.text.Length > 0 && !(c.text == previous.text && Near(c.rect, previous.rect)))
						texts.Add(c.text);
					if (c.text.Length > 0)
						previous = c;
				}
				return texts;
			}
		}

		static bool Near(Rect a, Rect b)
		{
			return a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;
		}

		public static List<KeyValuePair<Rect, Color>> GuiTextures(string name)
		{
			List<KeyValuePair<Rect, Color>> drawn = new List<KeyValuePair<Rect, Color>>();
			foreach (GUI.Control c in GUI.LastFrame)
				if (c.texture == name)
					drawn.Add(new KeyValuePair<Rect, Color>(c.rect, c.color));
			return drawn;
		}

		public static string Screen()
		{
			return string.Join("\n", GuiTexts);
		}
	}
}
