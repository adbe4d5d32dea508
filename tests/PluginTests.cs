/*
 * Runs AudioAnalyzer and AudioPlayer on generated wav files and checks their results: beat
 * buffers, band spectra, segments and pan, reuse of a written analysis file, and playback position
 * under pause, rewind and speed changes. Host.RunFor advances the clock that playback follows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PluginTests {
	/// <summary>
	/// Waits up to 10 s for the analysis and fails if it has not finished by then.
	/// </summary>
	static AudioAnalyzer Analyze(string song) {
		AudioAnalyzer a = AudioAnalyzer.Instance;
		a.Analyze(song, 0.5f);
		Assert.True(TestGame.Until(() => a.isReady, 10));
		return a;
	}

	[Fact]
	public void AnalysisFindsTheClicksBandsSegmentsAndPan() {
		TestGame.Start();
		AudioAnalyzer a = Analyze(TestGame.WriteSong("right.wav", 4, 0.8f, 0.5f, 1.5f, 2.5f, 3.5f));
		// Clicks at 0.5, 1.5, 2.5 and 3.5 s are expected at buffers 43, 129, 215 and 301, which is
		// 86 buffers per second; the 4 s song spans 345 buffers.
		Assert.Equal(new[] { 43, 129, 215, 301 }, a.getBeatIndices().Cast<int>().ToArray());
		Assert.Equal(345, a.lengthInBuffers);
		Assert.Equal(5, a.numOfSegments);
		Assert.Equal(6, a.numOfFreqBands);
		Assert.Equal(345, a.Spectrum[5].Length);
		Assert.True(a.Spectrum[1][43] > a.Spectrum[1][30]);
		Assert.True(a.GetPanAt(0) > 0.5f);
		Assert.Equal(1f, a.GetStatus().percentage);

		// Starting a new analysis clears isReady until the 10 s song is done.
		a.Analyze(TestGame.WriteSong("next.wav", 10, 0), 0.5f);
		Assert.False(a.isReady);
		Assert.True(TestGame.Until(() => a.isReady, 10));
		Assert.Equal(862, a.lengthInBuffers);
	}

	[Fact]
	public void BeatsFromTheWrittenAnalysisFileEqualThePlugins() {
		TestGame.Start();
		string song = TestGame.WriteSong("left.wav", 5, -0.5f, 0.4f, 1.1f, 1.3f, 2.9f, 4.2f);
		AudioAnalyzer a = AudioAnalyzer.Instance;
		a.useAnalysisFile = true;
		Analyze(song);
		int[] beats = a.getBeatIndices().Cast<int>().ToArray();
		float[] traffic = Enumerable.Range(0, a.numOfSegments).Select(a.GetBeatTrafficAt).ToArray();
		float[] pan = Enumerable.Range(0, a.numOfSegments).Select(a.GetPanAt).ToArray();
		Assert.True(System.IO.File.Exists(song + ".anal"));

		Analyze(song);
		// Opening the file with FileShare.None only succeeds if the second analysis left no handle
		// to it open.
		using (new System.IO.FileStream(song + ".anal", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None)) {
		}
		Assert.InRange(beats.Length, 3, 5);
		Assert.Equal(beats, a.getBeatIndices().Cast<int>().ToArray());
		Assert.Equal(traffic, Enumerable.Range(0, a.numOfSegments).Select(a.GetBeatTrafficAt).ToArray());
		Assert.Equal(pan, Enumerable.Range(0, a.numOfSegments).Select(a.GetPanAt).ToArray());
		Assert.True(pan[0] < 0);
	}

	[Fact]
	public void PlayerRunsOnTheClock() {
		TestGame.Start();
		AudioPlayer p = AudioPlayer.Instance;
		p.Load(TestGame.WriteSong("song.wav", 2, 0));
		p.Play();
		Host.RunFor(0.3f);
		Assert.True(p.IsPlaying());
		Assert.InRange(p.GetPosition(), 0.2f * 44100, 0.5f * 44100);

		p.Pause();
		int paused = p.GetPosition();
		Host.RunFor(0.2f);
		Assert.Equal(paused, p.GetPosition());
		Assert.False(p.IsPlaying() || p.isFinished());
		p.Resume();
		Host.RunFor(0.1f);
		Assert.True(p.GetPosition() > paused);

		p.Rewind();
		Assert.InRange(p.GetBufferPosition(), 0, 10);
		Assert.True(p.IsPlaying());
		// At four times speed, 0.25 s covers about one second of samples, and the 2 s song then
		// stops at exactly 2 × 44100.
		p.SetSpeed(4);
		Host.RunFor(0.25f);
		Assert.InRange(p.GetPosition(), 0.8f * 44100, 1.3f * 44100);
		Assert.True(TestGame.Until(() => p.isFinished(), 1));
		Assert.Equal(2 * 44100, p.GetPosition());
		p.SetSpeed(1);
	}
}
