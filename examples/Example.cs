using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the parts that no scene of the game carries, doing their caller's and their scene's part:
/// "wiring PORT NUMSENSORS" starts a WiringReader and prints its values as they change;
/// "visutest SONG [SPEED]" runs VisuTest and WASDControl on one object and prints its bars and position.
/// Both end when standard input ends.
/// </summary>
public static class Example {
	public static int Main(string[] args) {
		if (args.Length >= 3 && args[0] == "wiring") {
			Wiring(args[1], int.Parse(args[2]));
		} else if (args.Length >= 2 && args[0] == "visutest") {
			VisuTestScene(args[1], args.Length > 2 ? Program.Number(args[2]) : 1);
		} else {
			Console.Error.WriteLine("usage: Example.exe wiring PORT NUMSENSORS | visutest SONG [SPEED]");
			return 1;
		}
		return 0;
	}

	static void Wiring(string portName, int numSensors) {
		WiringReader reader = new WiringReader { portName = portName, numSensors = numSensors };
		reader.Start();
		Program.ReadCommands();
		string shown = "";
		while (!Program.commands.IsCompleted) {
			string state = reader.IsRunning + ": " + string.Join(", ", reader.intValues);
			if (state != shown) {
				Console.WriteLine(state);
				shown = state;
			}
			Thread.Sleep(50);
		}
		// WiringReader is no component, so its owner calls its OnApplicationQuit, which ends the reading thread.
		typeof(WiringReader).GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(reader, null);
	}

	static void VisuTestScene(string song, float speed) {
		GameObject main = new GameObject("URMain");
		main.AddComponent<AudioSource>();
		main.AddComponent<AudioPlayer>();
		GameObject screen = new GameObject("screen");
		screen.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		VisuTest visu = screen.AddComponent<VisuTest>();
		visu.path = song;
		screen.AddComponent<WASDControl>()._speed = speed;
		Program.ReadCommands();

		float lastPrint = 0;
		int lastPosition = 0;
		Host.RunUntil(() => {
			string line;
			while (Program.commands.TryTake(out line)) {
				Program.Run(line);
			}
			Texture2D tex = (Texture2D)screen.renderer.sharedMaterial.mainTexture;
			if (tex != null && Time.time - lastPrint >= 0.5f) {
				lastPrint = Time.time;
				Console.WriteLine("bars " + string.Join(" ", Enumerable.Range(0, visu.colors.Length).Select(b => Height(tex, visu.colors.Length, b)).ToArray())
					+ "  position " + screen.transform.position);
			}
			// VisuTest plays the song again once it has ended, from the start.
			int position = AudioPlayer.Instance.GetPosition();
			bool ended = position < lastPosition;
			lastPosition = position;
			return ended || Program.commands.IsCompleted;
		}, float.MaxValue);
		Host.Quit();
	}

	/// <summary>The height in pixels of band b's bar, counted in its first column; bands are drawn right to left.</summary>
	static int Height(Texture2D tex, int bands, int b) {
		int width = (tex.width + bands - 1) / bands, x = (bands - 1 - b) * width;
		return Enumerable.Range(0, tex.height).Count(y => tex.GetPixel(x, y).a > 0);
	}
}
