/*
 * Checks the localization table in two ways. Lookups follow the language stored in PlayerPrefs and
 * fall back to the key itself when it is absent. Every key passed as a literal to GetLine in the
 * game sources, plus every level name, must have both text columns filled.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class J4TextsTests : GameTest
{
	[Fact]
	public void GetLineAnswersInTheLanguageOfPlayerPrefs()
	{
		Application.LoadLevel("titleMenu");
		Frames(1);
		Localization texts = MasterManager.Get().globalLocalization;
		Assert.Equal("Play", texts.GetLine("play"));
		PlayerPrefs.SetInt("Language", (int)Utils.Language.French);
		Assert.Equal("Jouer", texts.GetLine("play"));
		Assert.Equal("Guilde des voleurs", texts.GetLine("thiefGuild"));
		Assert.Equal("noSuchKey", texts.GetLine("noSuchKey"));
	}

	[Fact]
	public void TheTableHoldsEveryKeyTheCodeAsksInFrenchAndEnglish()
	{
		string root = AppContext.BaseDirectory;
		// Climbs from the test binary's folder to the first parent that holds
		// src/Assembly-CSharp.csproj.
		while (!File.Exists(Path.Combine(root, "src", "Assembly-CSharp.csproj")))
			root = Path.GetDirectoryName(root.TrimEnd('/'));
		// The pattern takes only string literals passed directly to GetLine. Keys built at run
		// time are covered only through the level list added after it.
		var asked = Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetLine *\\( *\"([^\"]+)\"").Select(m => m.Groups[1].Value))
			.Concat(Utils.possibleLevels).Distinct().ToList();
		Assert.Contains("godMode", asked);
		// Drops the header row and trailing carriage returns. A key counts only when columns 1 and
		// 2 are both non-empty.
		var table = ((TextAsset)Resources.Load("Texts/globalLocalization")).text.Split('\n').Skip(1)
			.Select(l => l.TrimEnd('\r').Split('\t')).Where(c => c.Length >= 3 && c[1] != "" && c[2] != "")
			.Select(c => c[0]).ToHashSet();
		// Comparing the joined missing keys to an empty string makes a failure print every missing
		// key at once.
		Assert.Equal("", string.Join(" ", asked.Where(k => !table.Contains(k))));
	}
}
