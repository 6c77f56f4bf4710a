/*
 * Loads a tab-separated table and returns a key's text in the language saved in PlayerPrefs
 * (English by default). The header row is skipped, column 0 holds the key, and each language has
 * its own column. A missing key or an empty cell returns the key itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Localization
{
	private Dictionary<string, string[]> lines = new Dictionary<string, string[]>();

	public void LoadFromString(string text)
	{
		string[] rows = text.Split('\n');
		for (int i = 1; i < rows.Length; i++) {
			string[] columns = rows[i].TrimEnd('\r').Split('\t');
			string key = columns[0].Trim();
			if (key == string.Empty)
				continue;
			lines[key] = columns;
		}
	}

	public string GetLine(string key)
	{
		string[] columns;
		if (key == null || !lines.TryGetValue(key, out columns))
			return key;
		int column = 1 + (PlayerPrefs.HasKey("Language") ? PlayerPrefs.GetInt("Language") : (int)Utils.Language.English);
		if (column >= columns.Length || columns[column] == string.Empty)
			return key;
		// A literal backslash-n becomes a newline.
		return columns[column].Replace("\\n", "\n");
	}
}
