using System;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds MainScene on an empty engine with fresh PlayerPrefs, and drives the frame loop.</summary>
public static class Scene
{
	public const float FrameTime = 1f / 30f;

	public static string NewPrefsFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	/// <summary>An empty scene, fresh PlayerPrefs (or the given folder) and a fixed random seed.</summary>
	public static void Empty(string prefsFolder = null, int seed = 1)
	{
		Engine.Reset();
		// The purchase manager keeps its store controller in static fields and initialises only while they are empty.
		foreach (var field in new[] { "m_StoreController", "m_StoreExtensionProvider" })
			typeof(PurchaseManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Application.persistentDataPath = prefsFolder ?? NewPrefsFolder();
		UnityEngine.Random.InitState(seed);
	}

	public static MainScene Start(string prefsFolder = null, int seed = 1)
	{
		Empty(prefsFolder, seed);
		var scene = MainScene.Build();
		Engine.Step(FrameTime);
		return scene;
	}

	public static void Run(float seconds)
	{
		for (float t = 0f; t < seconds - 1e-4f; t += FrameTime) Engine.Step(FrameTime);
	}

	/// <summary>Taps the drawn label or texture and runs the two frames of the press and the release; fails if nothing by that name was drawn.</summary>
	public static void Click(string label)
	{
		if (!Engine.Click(label)) throw new InvalidOperationException("nothing drawn as \"" + label + "\"");
		Engine.Step(FrameTime);
		Engine.Step(FrameTime);
	}
}
