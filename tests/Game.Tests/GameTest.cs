using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh engine, the example's scene list, and a temporary working folder.
public abstract class GameTest : IDisposable
{
	readonly string folder = Path.Combine(Path.GetTempPath(), "wot-tests-" + Guid.NewGuid().ToString("N"));
	readonly string previousFolder = Directory.GetCurrentDirectory();

	protected GameTest()
	{
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder);
		EngineHost.Reset();
		EngineHost.SetScenes(Program.Scenes);
		EngineHost.SceneLoading = Program.FillScene;
		SaveData.Clear();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.SetCurrentDirectory(previousFolder);
		Directory.Delete(folder, true);
	}

	protected static void Frames(int n) { EngineHost.Step(n); }

	protected static void Press(string name) { EngineHost.Press(name); EngineHost.Step(); EngineHost.Release(name); EngineHost.Step(); }
}
