/*
 * Runs the game as the web player against an HttpListener on loopback, which serves files from a
 * folder the test chooses. A listener thread hands each request to the thread pool, so a request
 * held back until Release is set never stalls the others. Tests cover downloading a page's song
 * and its .anal through to the results, staying on the analysis screen after a 404, matching each
 * finished download to its own request, and starting a late-arriving song from its beginning.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The web player's run: the page's songfile and its .anal come from a server on loopback.</summary>
public class WebTests {
	/// <summary>Serves the files under Root; a request for Held waits until Release is set.</summary>
	class Server : IDisposable {
		readonly HttpListener listener = new HttpListener();
		public readonly string Address;
		public string Root, Held;
		public readonly ManualResetEvent Release = new ManualResetEvent(false);

		public Server(string root) {
			Root = root;
			// Binding to port 0 lets the system pick a free port. The probe is then stopped so
			// HttpListener can claim that number.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Address);
			listener.Start();
			new Thread(() => {
				while (listener.IsListening) {
					HttpListenerContext c;
					try {
						c = listener.GetContext();
					} catch (Exception) {
						// GetContext throws once the listener is closed, which ends the accept
						// thread.
						return;
					}
					ThreadPool.QueueUserWorkItem(_ => Answer(c));
				}
			}) { IsBackground = true }.Start();
		}

		void Answer(HttpListenerContext c) {
			string path = c.Request.Url.AbsolutePath;
			if (path == Held) {
				Release.WaitOne();
			}
			// Trimming the leading slash keeps Path.Combine from treating the request path as
			// rooted.
			string file = Path.Combine(Root, path.TrimStart('/'));
			if (File.Exists(file)) {
				byte[] body = File.ReadAllBytes(file);
				c.Response.OutputStream.Write(body, 0, body.Length);
			} else {
				// A missing file gets an empty 404 reply, which the loader reports as its error.
				c.Response.StatusCode = 404;
			}
			// Closing the response sends it and frees the connection.
			c.Response.Close();
		}

		public void Dispose() {
			// Release is set first, so a handler still waiting on Held can finish before the
			// listener closes.
			Release.Set();
			listener.Close();
		}
	}

	/// <summary>A desktop start analyses the song as the plugin does, which writes "songs/NAME.anal" beside it.</summary>
	static string SongWithAnalysis(string name, float seconds) {
		TestGame.Start();
		Directory.CreateDirectory(Path.Combine(TestGame.Folder, "songs"));
		string song = TestGame.WriteSong("songs/" + name, seconds, 0.5f, TestGame.Beats(seconds));
		// With the analysis file enabled, the analyser writes NAME.anal next to the song. The
		// check further down depends on that file.
		AudioAnalyzer.Instance.useAnalysisFile = true;
		AudioAnalyzer.Instance.Analyze(song, 0.5f);
		Assert.True(TestGame.Until(() => AudioAnalyzer.Instance.isReady));
		Assert.True(File.Exists(song + ".anal"));
		// The test folder becomes the server root, so the song and its .anal are both served under
		// /songs/.
		return TestGame.Folder;
	}

	[Fact]
	public void PlayDownloadsAnalysisAndSongAndRacesToTheResults() {
		using (Server server = new Server(SongWithAnalysis("x.wav", 4))) {
			TestGame.Start("", server.Address + "page.html?songfile=" + server.Address + "songs/x.wav");
			TestGame.Click("Settings");
			Assert.Equal("URStateSettings", TestGame.Top);
			TestGame.Click("BACK");
			Assert.True(TestGame.Shows("button Settings") && TestGame.Shows("button Play"));

			TestGame.Click("Play");
			// The stored path is the song's directory as the game keeps it, with the double slash
			// after "http:" collapsed to one.
			Assert.Equal(server.Address.Replace("http://", "http:/") + "songs", PlayerPrefs.GetString("path"));
			Assert.Equal("x.wav", URConfig.instance().file);
			Assert.True(TestGame.Until(() => TestGame.Top == "URStateIntro", 30), TestGame.Top);
			// Escape skips the intro straight to the pre-roll.
			TestGame.Key(KeyCode.Escape);
			Assert.True(TestGame.Until(() => TestGame.Top == "URStatePreRoll"), TestGame.Top);
			Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame"), TestGame.Top);
			AudioSource song = GameObject.Find("URMain").GetComponent<AudioSource>();
			Assert.True(song.isPlaying);
			// The downloaded clip holds 4 seconds at 44100 samples per second.
			Assert.Equal(4 * 44100, song.clip.samples);
			Assert.True(TestGame.Until(() => TestGame.Top == "URStateStats"), TestGame.Top);
		}
	}

	[Fact]
	public void MissingAnalysisKeepsTheAnalysisScreen() {
		using (Server server = new Server(null)) {
			// The songfile is relative and nothing exists under the root, so the .anal request
			// gets a 404.
			TestGame.Start("", server.Address + "page.html?songfile=songs/missing.wav");
			server.Root = TestGame.Folder;
			TestGame.Click("Play");
			Assert.True(TestGame.Until(() => WWWLoader.Instance.Download != null && WWWLoader.Instance.Download.isDone));
			Host.RunFor(0.5f);
			Assert.StartsWith("404", WWWLoader.Instance.Download.error);
			Assert.Equal("URStateAudioAnalysis", TestGame.Top);
			Assert.True(TestGame.Shows("label Analyzing Audio"));
			// After the failed download the game neither moves on nor ends.
			Assert.False(Host.Ended);
		}
	}

	[Fact]
	public void EachDownloadReportsItsOwnRequest() {
		using (Server server = new Server(null)) {
			TestGame.Start();
			server.Root = TestGame.Folder;
			// Holding the second request lets the first one finish alone. The handler must then
			// report the first request's data, not the latest request's.
			server.Held = "/second.anal";
			File.WriteAllText(Path.Combine(TestGame.Folder, "first.anal"), "first");
			WWW finished = null;
			WWWLoader.Instance.OnFinishedLoading += (sender, e) => finished = e.www;
			WWWLoader.Instance.Load(server.Address + "first.anal");
			WWWLoader.Instance.Load(server.Address + "second.anal");
			Assert.True(TestGame.Until(() => finished != null, 5));
			Assert.Equal("first", finished.data);
		}
	}

	[Fact]
	public void SongArrivingLatePlaysFromTheStart() {
		using (Server server = new Server(null)) {
			TestGame.Start("", server.Address + "page.html");
			server.Root = TestGame.Folder;
			server.Held = "/late.wav";
			TestGame.WriteSong("late.wav", 3, 0, 1);
			AudioPlayer.Instance.Load("late.wav");
			AudioPlayer.Instance.Play();
			Host.RunFor(1);
			// While the song is still held, playback reports position 0.
			Assert.Equal(0, AudioPlayer.Instance.GetPosition());

			server.Release.Set();
			Assert.True(TestGame.Until(() => AudioPlayer.Instance.GetPosition() > 0, 5));
			// After release, the position stays under a quarter second (11025 samples), so
			// playback did not skip the time spent waiting.
			Assert.True(AudioPlayer.Instance.GetPosition() < 44100 / 4, AudioPlayer.Instance.GetPosition().ToString());
			Assert.True(TestGame.Until(() => AudioPlayer.Instance.isFinished(), 5));
			// Playback finishes at exactly the clip length of 3 × 44100 samples.
			Assert.Equal(3 * 44100, AudioPlayer.Instance.GetPosition());
		}
	}
}
