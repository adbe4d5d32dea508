using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the scene, runs frames at about 60 a second, takes one command a frame from
/// standard input and prints the screen whenever what is drawn changes. End of input quits.
/// </summary>
public static class Program {
	public static readonly BlockingCollection<string> commands = new BlockingCollection<string>();

	public static int Main(string[] args) {
		GameScene.Build(args.Length == 2 && args[0] == "--web" ? args[1] : null);
		ReadCommands();

		Stopwatch clock = Stopwatch.StartNew();
		double waitUntil = 0, lastPrint = -1;
		string shown = "", shownState = "";
		bool framed = false;
		Host.RunUntil(() => {
			double now = clock.Elapsed.TotalSeconds;
			string screen = Host.ScreenText();
			string state = framed ? URStateManager.instance().top().GetType().Name : "";
			if (framed && screen != shown && (now - lastPrint >= 0.25 || state != shownState || Host.Ended)) {
				Console.WriteLine("== " + state + "\n" + screen);
				shown = screen;
				shownState = state;
				lastPrint = now;
			}
			string command;
			bool ready = framed && !Host.Ended && now >= waitUntil && !Host.InputPending;
			if (ready && commands.TryTake(out command)) {
				waitUntil = now + Run(command);
			} else if (ready && commands.IsCompleted) {
				Host.Quit();
			}
			framed = true;
			return Host.Ended;
		}, float.MaxValue);
		return 0;
	}

	/// <summary>Adds each line of standard input to commands, on a thread; commands is completed when input ends.</summary>
	public static void ReadCommands() {
		new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) {
				commands.Add(line);
			}
			commands.CompleteAdding();
		}) { IsBackground = true }.Start();
	}

	/// <summary>Queues one command; returns the seconds to wait before the next.</summary>
	public static double Run(string line) {
		string[] words = line.Trim().Split(new char[] { ' ' }, 2);
		string rest = words.Length > 1 ? words[1] : "";
		int last = rest.LastIndexOf(' ');
		try {
			switch (words[0]) {
			case "click":
				Host.Click(rest);
				break;
			case "key":
				Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				break;
			case "axis":
				Host.Axis(rest.Substring(0, last), Number(rest.Substring(last + 1)));
				break;
			case "slide":
				Host.Slide(rest.Substring(0, last), Number(rest.Substring(last + 1)));
				break;
			case "scroll":
				Host.Scroll(Number(rest));
				break;
			case "wait":
				return Number(rest);
			case "":
				break;
			default:
				Console.Error.WriteLine("unknown command: " + line);
				break;
			}
		} catch (Exception e) {
			Console.Error.WriteLine("bad command: " + line + " (" + e.Message + ")");
		}
		return 0;
	}

	public static float Number(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
