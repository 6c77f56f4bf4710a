// Stand-in for Unity's Resources, TextAsset and ScriptableObject (see README): files under Resources/ beside the game, chosen by extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object { }

	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];

		public string text { get { using (StreamReader r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return r.ReadToEnd(); } }
		public byte[] bytes { get { return data; } }
	}

	public static class Resources
	{
		static readonly string[] extensions = { ".prefab", ".txt", ".bytes", ".xml", ".json", ".png", ".jpg", ".wav", ".ogg", ".mp3", ".mat", ".guiskin" };
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static Dictionary<string, string> files = new Dictionary<string, string>();

		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static void Reset()
		{
			cache.Clear();
			files.Clear();
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			foreach (string ext in extensions) {
				string file;
				if (!files.TryGetValue(path + ext, out file)) files[path + ext] = file = FindFile(path + ext);
				if (file == null) continue;
				Object o;
				string key = file.ToLowerInvariant();
				if (!cache.TryGetValue(key, out o)) {
					o = LoadFile(file, ext);
					if (o != null) o.name = Path.GetFileNameWithoutExtension(file);
					cache[key] = o;
				}
				if (o is GameObject && typeof(Component).IsAssignableFrom(type)) o = ((GameObject)o).GetComponent(type);
				if (o != null && type.IsInstanceOfType(o)) return o;
			}
			return null;
		}

		static string FindFile(string relative)
		{
			string current = Root;
			foreach (string part in relative.Replace('\\', '/').Split('/')) {
				if (part.Length == 0) continue;
				string next = Path.Combine(current, part);
				if (!File.Exists(next) && !Directory.Exists(next)) {
					next = null;
					if (Directory.Exists(current))
						foreach (string entry in Directory.GetFileSystemEntries(current))
							if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase)) { next = entry; break; }
					if (next == null) return null;
				}
				current = next;
			}
			return File.Exists(current) ? current : null;
		}

		static Object LoadFile(string file, string ext)
		{
			switch (ext) {
			case ".prefab": return Prefab.Parse(File.ReadAllText(file), Path.GetFileNameWithoutExtension(file));
			// Unlike Unity, which decodes the image file, the stub returns a blank 2 by 2 texture
			// and never reads the file; the audio clips and materials below are likewise empty.
			case ".png": case ".jpg": return new Texture2D(2, 2);
			case ".wav": case ".ogg": case ".mp3": return new AudioClip();
			case ".mat": return new Material();
			case ".guiskin":
				GUISkin skin = new GUISkin();
				skin.LoadText(File.ReadAllText(file));
				return skin;
			default: return new TextAsset { data = File.ReadAllBytes(file) };
			}
		}

		/// <summary>
		/// Unity returns every loaded object of the type, scene objects included, but the stub only
		/// searches what Resources.Load has cached.
		/// </summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in cache.Values)
				if (o != null && type.IsInstanceOfType(o)) found.Add(o);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}
	}
}
