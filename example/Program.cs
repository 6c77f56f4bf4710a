// The start: plays the Unity player's part (scene list, first scene, frames, devices from standard input).
using System;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// The position in this array is the level index once SetScenes hands it over, so LoadLevel(0)
	/// opens "title".
	/// </summary>
	public static readonly string[] Scenes = {
		"title", "titleMenu", "credits", "creditsDemo", "loadingZones", "linkMenu",
		"thiefGuild", "thiefGuildTutorial000", "thiefGuildTutorial001", "thiefGuildTutorial002", "thiefGuildTutorial003",
		"thiefGuildTutorial004", "thiefGuildTutorial005", "thiefGuildTutorialBo", "thiefGuildTutorialSlingshot",
		"thiefGuildDefault", "thiefGuildDefaultNoMaster", "guildYard", "earthShipPost", "home",
		"zephyrIsland", "zephyrIsland0", "zephyrIsland1", "zephyrIsland2", "eagleIsland", "eagleIsland0",
		"pirateWarehouse", "aqualums", "aqualums0", "mines"
	};

	// What each scene holds: the title screen, the main menu's master manager; levels are empty here.
	public static void FillScene(string scene)
	{
		// Names are compared exactly, so a scene listed in Scenes but not matched here loads with
		// no objects.
		if (scene == "title") {
			TitleMenuManager title = new GameObject("titleMenuManager").AddComponent<TitleMenuManager>();
			title.skin = (GUISkin)Resources.Load("GUISkins/basicTheme", typeof(GUISkin));
		} else if (scene == "titleMenu") {
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/Managers/masterManager"));
		} else if (scene == "credits") {
			UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utils/mainCamera"));
		}
	}

	public static void Main()
	{
		EngineHost.SetScenes(Scenes);
		EngineHost.SceneLoading = FillScene;
		Application.LoadLevel(0);
		EngineHost.Step();
		string line;
		// Reads one command per line until input ends, "quit" returns, or the engine reports
		// QuitRequested.
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null) {
			// Splits only once: "click New Game" gives the command "click" and the argument "New
			// Game", spaces kept.
			string[] words = line.Trim().Split(' ', 2);
			string arg = words.Length > 1 ? words[1] : string.Empty;
			switch (words[0]) {
			// A missing or non-numeric count falls to the usage text and no frame runs.
			case "wait": int frames; if (!int.TryParse(arg, out frames)) goto default; EngineHost.Step(frames); break;
			case "press": EngineHost.Press(arg); EngineHost.Step(); break;
			case "release": EngineHost.Release(arg); EngineHost.Step(); break;
			case "axis":
				string[] axis = arg.Split(' ');
				float value;
				// Invariant culture parses "axis Horizontal -0.5" the same on any locale; a
				// missing or bad value prints the usage text.
				if (axis.Length < 2 || !float.TryParse(axis[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)) goto default;
				EngineHost.SetAxis(axis[0], value);
				EngineHost.Step();
				break;
			case "click":
				// Two frames run after a click whether or not a control matched.
				if (!EngineHost.Click(arg)) Console.WriteLine("no control shows \"" + arg + "\"");
				EngineHost.Step(2);
				break;
			// Prints the last GUI frame's texts without running a frame.
			case "screen": Console.WriteLine(EngineHost.Screen()); break;
			case "quit": return;
			case "": break;
			default: Console.WriteLine("commands: wait N, press NAME, release NAME, axis NAME VALUE, click TEXT, screen, quit"); break;
			}
		}
	}
}
