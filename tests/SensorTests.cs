/*
 * Tests the two sensor inputs against real outside processes. One is a bridge program whose typed
 * lines steer the car through the socket receiver. The other is WiringReader reading
 * comma-separated values from a socat pseudo-terminal pair. Reflection reaches private fields and
 * quit handlers so shutdown can be checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class SensorTests {
	static readonly string Bin = Path.GetDirectoryName(typeof(SensorTests).Assembly.Location);

	/// <summary>
	/// The optional preload becomes LD_PRELOAD in the child's environment, and stdin and stdout are
	/// redirected so the test can feed and read the process.
	/// </summary>
	static Process Run(string file, string args, string preload = null) {
		ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
		if (preload != null) {
			info.EnvironmentVariables["LD_PRELOAD"] = preload;
		}
		return Process.Start(info);
	}

	static string Line(Process p) {
		Task<string> line = p.StandardOutput.ReadLineAsync();
		// Waits at most 5 s for a line and returns a marker otherwise, so a silent process fails
		// the assertion instead of blocking the run.
		return line.Wait(5000) ? line.Result : "(nothing)";
	}

	static T Field<T>(object o, string name) {
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
	}

	[Fact]
	public void BridgePairsSteerTheCarAndQuitStopsTheReceiver() {
		Process bridge = Run(Path.Combine(Bin, "sensorbridge"), "");
		try {
			Assert.StartsWith("waiting", Line(bridge));
			// The bridge reports the game's announcement once the prefs enable skate control.
			TestGame.Start("skate_control=1\n");
			Assert.StartsWith("announcement received", Line(bridge));
			TestGame.WriteSong("song.wav", 20, 0, TestGame.Beats(20));
			TestGame.PlaySong("song.wav");
			Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame"), TestGame.Top);
			VehicleMover car = GameObject.Find(GameScene.CarName + "(Clone)").GetComponent<VehicleMover>();
			WiringTracker tracker = WiringTracker.Instance;
			Func<string> state = () => "xPos " + car.xPos + ", receiving " + Field<Thread>(tracker, "receiveThread").IsAlive;

			// Each line is a pair of sensor values; this pair steers to the right edge and the
			// reversed pair steers to the left.
			bridge.StandardInput.WriteLine("100 600");
			Assert.True(TestGame.Until(() => car.xPos > 0.9f, 3), state());
			bridge.StandardInput.WriteLine("600 100");
			Assert.True(TestGame.Until(() => car.xPos < 0.1f, 3), state());

			Host.Quit();
			// Quitting must end the receive thread within 3 s and dispose the socket, which makes
			// reading Available throw.
			Assert.True(Field<Thread>(tracker, "receiveThread").Join(3000));
			Assert.Throws<ObjectDisposedException>(() => Field<Socket>(tracker, "socket").Available);
			// Closing the bridge's input lets it exit on its own; the finally block kills it only
			// if it is still running.
			bridge.StandardInput.Close();
			Assert.True(bridge.WaitForExit(5000));
		} finally {
			if (!bridge.HasExited) {
				bridge.Kill();
			}
		}
	}

	// LD_PRELOAD only takes effect when a process starts, so the test runs itself again in a child
	// test run with the shim preloaded; the child opens the pty pair and plays the board.
	[Fact]
	public void WiringReaderReadsCommaSeparatedValuesOverAPty() {
		string shim = Path.Combine(Bin, "libptyshim.so");
		// LD_PRELOAD already naming the shim marks the child run, which goes straight to the pty
		// test.
		if (Environment.GetEnvironmentVariable("LD_PRELOAD") != shim) {
			string dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
			Process child = Run(dotnet, "vstest \"" + typeof(SensorTests).Assembly.Location + "\" --TestCaseFilter:FullyQualifiedName=SensorTests." + nameof(WiringReaderReadsCommaSeparatedValuesOverAPty), shim);
			bool done = child.WaitForExit(60000);
			if (!done) {
				child.Kill();
			}
			string output = child.StandardOutput.ReadToEnd();
			// The child's output becomes the failure message, and a run killed after 60 s counts
			// as failed.
			Assert.True(done && child.ExitCode == 0, output);
			return;
		}
		string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		string game = Path.Combine(folder, "game"), board = Path.Combine(folder, "board");
		Process socat = Run("socat", "pty,raw,echo=0,link=" + game + " pty,raw,echo=0,link=" + board);
		try {
			Assert.True(SpinWait.SpinUntil(() => File.Exists(game) && File.Exists(board), 5000));
			WiringReader reader = new WiringReader { portName = game, numSensors = 4 };
			reader.Start();
			using (SerialPort port = new SerialPort(board, 9600)) {
				port.Open();
				// The board says hello with newlines (the reader skips them) until it hears "10".
				string heard = "";
				// Makes up to 100 tries 50 ms apart, about 5 s in all, and stops once two
				// characters have been heard.
				for (int i = 0; i < 100 && heard.Length < 2; i++) {
					port.Write("\n");
					Thread.Sleep(50);
					heard += port.BytesToRead > 0 ? port.ReadExisting() : "";
				}
				Assert.Equal("10", heard);
				port.Write("12,34,56,78,");
				Assert.True(SpinWait.SpinUntil(() => reader.intValues.SequenceEqual(new[] { 12, 34, 56, 78 }), 5000), string.Join(",", reader.intValues));
			}
			typeof(WiringReader).GetMethod("OnApplicationQuit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(reader, null);
		} finally {
			socat.Kill();
		}
	}
}
