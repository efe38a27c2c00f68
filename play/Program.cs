/*
 * Parses the options in pairs, builds the scene and steps one frame before reading any input. Each
 * command line then becomes engine input followed by enough 1/30-second frames for its effect to
 * show. Only the "screen" command prints the drawn items, and a failed click prints a message.
 * Reaching end of input runs the same shutdown as "quit", so saved prefs do not depend on how the
 * session ends.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The host: builds MainScene, then steps frames while reading typed commands, one a line.
/// Options: --seed N (random seed), --prefs DIR (PlayerPrefs folder).
/// </summary>
public static class Program
{
	const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		// Options are read two at a time, so a flag with no value after it is ignored, and an
		// unknown flag is skipped together with its value.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
			else if (args[i] == "--prefs") Application.persistentDataPath = args[i + 1];
		}
		MainScene.Build();
		Engine.Step(FrameTime);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			// Joins the words after the command with single spaces, so "click  Play   Game" looks
			// for the label "Play Game". It is empty when only the command word was given.
			string rest = string.Join(" ", words, 1, words.Length - 1);
			switch (words[0])
			{
				// With no argument, a wait lasts one second, which is 30 frames.
				case "wait": Run(words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1f); break;
				case "click":
					if (Engine.Click(rest)) Run(2 * FrameTime);
					else Console.WriteLine("nothing drawn as \"" + rest + "\"");
					break;
				case "tap": Engine.Tap(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture))); Run(2 * FrameTime); break;
				case "drag": Drag(Point(words, 1), Point(words, 3)); break;
				case "key": Engine.Key(Key(rest)); Run(FrameTime); break;
				case "screen": foreach (var item in Engine.Drawn) Console.WriteLine(item); break;
				case "quit": Quit(); return 0;
				default: Console.WriteLine("commands: wait SECONDS, click LABEL, tap X Y, drag X1 Y1 X2 Y2, key NAME, screen, quit"); break;
			}
		}
		Quit();
		return 0;
	}

	static void Run(float seconds)
	{
		// The 1e-4 margin keeps rounding in t from adding an extra frame. For example, Run(2 *
		// FrameTime) steps exactly twice, and Run(1) steps 30 times.
		for (float t = 0f; t < seconds - 1e-4f; t += FrameTime) Engine.Step(FrameTime);
	}

	static Vector2 Point(string[] words, int i)
	{
		return new Vector2(float.Parse(words[i], CultureInfo.InvariantCulture), float.Parse(words[i + 1], CultureInfo.InvariantCulture));
	}

	/// <summary>Presses at one point, moves to the other in the next frame and releases there in the frame after.</summary>
	static void Drag(Vector2 from, Vector2 to)
	{
		Engine.Press(from);
		Engine.Move(to);
		Run(FrameTime);
		Engine.Release(to);
		Run(FrameTime);
	}

	static KeyCode Key(string name)
	{
		switch (name.ToLowerInvariant())
		{
			case "jump": return KeyCode.Space;
			case "back": case "escape": return KeyCode.Escape;
			case "left": return KeyCode.LeftArrow;
			case "right": return KeyCode.RightArrow;
			case "enter": return KeyCode.Return;
			// Any other name is parsed as a KeyCode member name, ignoring case, so "a" gives
			// KeyCode.A. An unknown name makes Enum.Parse throw.
			default: return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}
	}

	static void Quit()
	{
		// Broadcasting before the save means prefs written by quit handlers are included in it.
		Engine.Broadcast("OnApplicationQuit");
		PlayerPrefs.Save();
	}
}
