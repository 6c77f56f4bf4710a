// Stand-in for Unity's PlayerPrefs (see README): "PlayerPrefs.txt" in the working folder, one "key<TAB>value" a line, read on first use after each EngineHost.Reset.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Only int values are kept; Unity's PlayerPrefs also stores floats and strings.
	/// </summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, int> prefs;

		internal static void Forget() { prefs = null; }

		static Dictionary<string, int> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, int>();
					if (File.Exists(FileName))
						foreach (string line in File.ReadAllLines(FileName))
						{
							string[] p = line.Split('\t');
							int v;
							if (p.Length == 2 && int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
								prefs[p[0]] = v;
						}
				}
				return prefs;
			}
		}

		public static void SetInt(string key, int value) { Prefs[key] = value; }

		public static int GetInt(string key)
		{
			int v;
			return Prefs.TryGetValue(key, out v) ? v : 0;
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

		public static void Save()
		{
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, int> p in Prefs)
				b.Append(p.Key).Append('\t').Append(p.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
			File.WriteAllText(FileName, b.ToString());
		}
	}
}
