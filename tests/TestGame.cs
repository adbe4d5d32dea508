using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the start's own scene method, each time afresh with its own prefs file
/// and song folder, and drives it as a user would.
/// </summary>
public static class TestGame {
	public static string Folder;
	public static string PrefsFile { get { return Path.Combine(Folder, "prefs.txt"); } }
	public static string Top { get { return URStateManager.instance().top().GetType().Name; } }

	/// <summary>Prefs lines as in the prefs file; the song folder is the configured path unless one is given.</summary>
	public static void Start(string prefs = "", string webPage = null) {
		Reset();
		Folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Folder);
		File.WriteAllText(PrefsFile, (prefs.Contains("path=") ? "" : "path=" + Folder + "\n") + prefs);
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", PrefsFile);
		GameScene.Build(webPage);
		Host.RunFor(0.1f);
	}

	/// <summary>Clears what a former start left in the scripts' singletons.</summary>
	static void Reset() {
		typeof(ObstacleFactory).GetField("obstacles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ObstacleFactory.Instance, new Hashtable());
		Host.Reset();
		Assembly game = typeof(Globals).Assembly;
		foreach (string name in new[] { "URStateManager._instance", "URConfig._instance", "GUISkins._instance", "TrackGenerator._instance" }) {
			string[] parts = name.Split('.');
			game.GetType(parts[0]).GetField(parts[1], BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}
		TrackGenerator._obstacles.Clear();
		AudioAnalyzer.Instance.isReady = AudioAnalyzer.Instance.isRunning = AudioAnalyzer.Instance.useAnalysisFile = false;
	}

	public static bool Until(Func<bool> condition, float seconds = 15) { return Host.RunUntil(condition, seconds); }

	public static void Click(string text) { Input(() => Host.Click(text)); }
	public static void Key(KeyCode key) { Input(() => Host.Key(key)); }
	public static void Slide(string label, float value) { Input(() => Host.Slide(label, value)); }

	static void Input(Action queue) {
		queue();
		Until(() => !Host.InputPending, 2);
		Host.Frame();
	}

	/// <summary>The blocks a game mode still waits for.</summary>
	public static ArrayList Queue(URGameMode mode) {
		return (ArrayList)typeof(URGameMode).GetField("obstacles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mode);
	}

	public static bool Shows(string control) { return Host.Drawn.Any(c => c.ToString() == control); }

	/// <summary>A 16-bit stereo wav of quiet noise with loud clicks; pan -1 is left, 1 right.</summary>
	public static string WriteSong(string name, float seconds, float pan, params float[] clicks) {
		int rate = 44100, n = (int)(rate * seconds);
		float[] mono = new float[n];
		System.Random noise = new System.Random(1);
		for (int i = 0; i < n; i++) {
			mono[i] = (float)(noise.NextDouble() - 0.5) * 0.02f;
		}
		for (int c = 0; c < clicks.Length; c++) {
			int start = (int)(clicks[c] * rate);
			float loudness = 0.5f + 0.25f * (c % 3);
			for (int k = 0; k < 2000 && start + k < n; k++) {
				mono[start + k] += loudness * (float)(Math.Sin(2 * Math.PI * 300 * k / rate) * Math.Exp(-k / 400.0));
			}
		}
		return WriteWav(name, mono, pan);
	}

	/// <summary>A 16-bit stereo wav at 44100 Hz of the samples, panned as WriteSong says.</summary>
	public static string WriteWav(string name, float[] samples, float pan) {
		int n = samples.Length;
		string path = Path.Combine(Folder, name);
		using (BinaryWriter w = new BinaryWriter(File.Create(path))) {
			w.Write("RIFF".ToCharArray());
			w.Write(36 + n * 4);
			w.Write("WAVEfmt ".ToCharArray());
			w.Write(16);
			w.Write((short)1);
			w.Write((short)2);
			w.Write(44100);
			w.Write(44100 * 4);
			w.Write((short)4);
			w.Write((short)16);
			w.Write("data".ToCharArray());
			w.Write(n * 4);
			for (int i = 0; i < n; i++) {
				w.Write((short)(Mathf.Clamp(samples[i] * Math.Min(1, 1 - pan), -1, 1) * 32767));
				w.Write((short)(Mathf.Clamp(samples[i] * Math.Min(1, 1 + pan), -1, 1) * 32767));
			}
		}
		return path;
	}

	/// <summary>Clicks every half second from 0.5 s to the end.</summary>
	public static float[] Beats(float seconds) {
		return Enumerable.Range(1, (int)(seconds * 2) - 1).Select(i => i * 0.5f).ToArray();
	}

	/// <summary>From the main menu through song selection, analysis and generation to the skipped intro.</summary>
	public static void PlaySong(string song) {
		Click("Select Song");
		Click(song);
		Click("PLAY!");
		Assert.True(Until(() => Top == "URStateIntro", 30), Top);
		Key(KeyCode.Escape);
		Assert.True(Until(() => Top == "URStatePreRoll"), Top);
	}
}
