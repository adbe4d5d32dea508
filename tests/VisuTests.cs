/*
 * Checks the spectrum visuals against a WAV of six sine tones whose per-band loudness is known in
 * advance. Each test plays that file through the race, through the next song, or through a
 * VisuTest object, then reads back what was drawn. It compares the textures pixel by pixel with
 * the band levels, and compares car and particle colours within a small tolerance. Two further
 * tests check WASDControl movement under set input axes and race scoring for coloured hits.
 */
using System;
using UnityEngine;
using Xunit;

public class VisuTests {
	// One tone per spectrum band, each on a whole FFT bin so that every 512-sample buffer has the
	// same spectrum: at Levels of full loudness up to buffer 240, at full loudness after it.
	static readonly int[] Bins = { 1, 4, 10, 20, 60, 150 };
	static readonly float[] Levels = { 0.9f, 0.6f, 0.3f, 0.8f, 0.45f, 0.15f };
	const int LoudFrom = 240;

	static string WriteTones(string name, float[] levels) {
		// The file holds 300 buffers of 512 samples. A tone on bin k runs exactly k cycles per
		// buffer, so no buffer catches a partial cycle.
		float[] samples = new float[300 * 512];
		for (int i = 0; i < samples.Length; i++) {
			for (int b = 0; b < Bins.Length; b++) {
				// Scaling each tone by 0.1 keeps the sum of all six within ±0.6 even when every
				// band is at full level.
				samples[i] += (i < LoudFrom * 512 ? levels[b] : 1) * 0.1f * (float)Math.Sin(2 * Math.PI * Bins[b] * i / 512);
			}
		}
		return TestGame.WriteWav(name, samples, 0);
	}

	/// <summary>Band b's bar is its colour from the top row down to levels[b] of the height, bands right to left.</summary>
	static void AssertBars(Texture2D tex, Color[] colors, float[] levels) {
		// The column width rounds up. For a 100-pixel texture and 6 colours it is 17, so the last
		// column is only 15 pixels wide.
		int size = tex.height, width = (tex.width + colors.Length - 1) / colors.Length;
		for (int x = 0; x < tex.width; x++) {
			// Column 0 (x 0 to 16 in that example) holds the last band, so band 0 ends up at the
			// right edge.
			int band = colors.Length - 1 - x / width;
			for (int y = 0; y < size; y++) {
				// GetPixel counts rows from the bottom, so each bar hangs from the top. With a
				// height of 64 and a level of 0.3, (int)19.2 is 19 and rows 45 to 63 carry the
				// colour.
				Assert.Equal(y >= size - (int)(levels[band] * size) ? colors[band] : Color.clear, tex.GetPixel(x, y));
			}
		}
	}

	static void AssertNear(float r, float g, float b, float a, Color c) {
		// The summed absolute error over all four channels must stay under 0.01. The message
		// prints both colours.
		Assert.True(Math.Abs(c.r - r) + Math.Abs(c.g - g) + Math.Abs(c.b - b) + Math.Abs(c.a - a) < 0.01f, c + " for " + new Color(r, g, b, a));
	}

	static bool Playing() { return AudioPlayer.Instance.IsPlaying(); }

	[Fact]
	public void TrackBorderAuraAndParticlesShowTheSpectrumDuringARace() {
		TestGame.Start();
		WriteTones("tones.wav", Levels);
		TestGame.PlaySong("tones.wav");
		Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame" && Playing(), 10), TestGame.Top);
		Host.RunFor(1);
		// A buffer position below LoudFrom proves the visuals still reflect the quieter Levels and
		// not the full-loudness tail.
		Assert.InRange(AudioPlayer.Instance.GetBufferPosition(), 50, LoudFrom - 1);

		VisuTrackBorder border = GameObject.Find("URMain").GetComponent<VisuTrackBorder>();
		AssertBars((Texture2D)GameObject.Find("borderLeft0").renderer.sharedMaterial.mainTexture, border.colors, Levels);

		GameObject car = GameObject.Find(GameScene.CarName + "(Clone)");
		foreach (Color c in ((Texture2D)car.renderer.sharedMaterial.mainTexture).GetPixels()) {
			// Every car pixel takes bands 0, 1 and 2 as red, green and blue, at full alpha.
			AssertNear(Levels[0], Levels[1], Levels[2], 1, c);
		}
		// From black, each colour has gone the same share (its alpha) of the way to its bands.
		Color[] particles = car.GetComponent<ParticleAnimator>().colorAnimation;
		// Particle colours 0 to 2 start at their own band index, and colour 3 wraps back to bands
		// 0 to 2.
		int[] firstBand = { 0, 1, 2, 0 };
		for (int i = 0; i < 4; i++) {
			float a = particles[i].a;
			int b = firstBand[i];
			Assert.InRange(a, 0.3f, 0.99f);
			AssertNear(Levels[b] * a, Levels[b + 1] * a, Levels[b + 2] * a, a, particles[i]);
		}
	}

	[Fact]
	public void TrackBorderShowsTheNextSongsSpectrum() {
		TestGame.Start();
		WriteTones("first.wav", Levels);
		// Reversing the levels makes the second song's bars differ from the first song's, so a
		// stale spectrum would fail the check.
		float[] reversed = (float[])Levels.Clone();
		Array.Reverse(reversed);
		WriteTones("second.wav", reversed);
		TestGame.PlaySong("first.wav");
		// The first song must play out to the stats screen before the menu can start the second.
		Assert.True(TestGame.Until(() => TestGame.Top == "URStateStats", 15), TestGame.Top);
		TestGame.Click("Main Menu");
		TestGame.PlaySong("second.wav");
		Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame" && Playing(), 10), TestGame.Top);
		Host.RunFor(1);
		VisuTrackBorder border = GameObject.Find("URMain").GetComponent<VisuTrackBorder>();
		AssertBars((Texture2D)GameObject.Find("borderLeft0").renderer.sharedMaterial.mainTexture, border.colors, reversed);
	}

	[Fact]
	public void VisuTestAnalysesPlaysAndDrawsBandBarsOnItsSharedMaterial() {
		TestGame.Start();
		GameObject screen = new GameObject("screen");
		screen.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		VisuTest visu = screen.AddComponent<VisuTest>();
		visu.path = WriteTones("tones.wav", Levels);
		// Polling waits until VisuTest has analysed the file and assigned a texture to the shared
		// material.
		Assert.True(TestGame.Until(() => screen.renderer.sharedMaterial.mainTexture != null));
		Assert.True(Playing());
		Assert.InRange(AudioPlayer.Instance.GetBufferPosition(), 0, LoudFrom - 1);
		AssertBars((Texture2D)screen.renderer.sharedMaterial.mainTexture, visu.colors, Levels);
	}

	[Fact]
	public void WASDControlMovesAlongItsForwardAndRightByTheAxes() {
		TestGame.Start();
		GameObject walker = new GameObject("walker");
		walker.transform.position = new Vector3(1, 2, 3);
		walker.transform.rotation = Quaternion.Euler(0, 90, 0);
		// WASDControl is found by name in VisuTest's assembly, and its _speed field is set through
		// reflection.
		Component control = walker.AddComponent(typeof(VisuTest).Assembly.GetType("WASDControl"));
		control.GetType().GetField("_speed").SetValue(control, 4f);
		Host.Axis("Vertical", 1);
		Host.Axis("Horizontal", -0.5f);
		float start = Time.time;
		Host.RunFor(0.5f);
		// Forward is +x and right is -z once turned 90 degrees about y.
		Vector3 expected = new Vector3(1, 2, 3) + new Vector3(1, 0, 0.5f) * 4 * (Time.time - start);
		Assert.True(Vector3.Distance(expected, walker.transform.position) < 1e-3f, walker.transform.position + " for " + expected);
		// Half a second at speed 4 moves x by about 2, from 1 to about 3, which shows the walker
		// actually moved.
		Assert.True(walker.transform.position.x > 2);
	}

	[Fact]
	public void RaceModeCountsGreenAndBlueHitsWithoutMultiplier() {
		TestGame.Start();
		AudioAnalyzer.Instance.Analyze(WriteTones("tones.wav", Levels), 0.5f);
		// The race is created only after the analysis has finished.
		Assert.True(TestGame.Until(() => AudioAnalyzer.Instance.isReady));
		URRace race = new URRace();
		for (int i = 0; i < 12; i++) {
			race.notifyHit(Obstacle.GREEN);
		}
		race.notifyHit(Obstacle.BLUE);
		race.notifyHit(Obstacle.RED);
		race.notifyHit(Obstacle.BLUE);
		Assert.Equal(12, race.stats.greenHits);
		Assert.Equal(2, race.stats.blueHits);
		// Greens score 5 each and blues 15 each, giving 60 + 30 = 90. The red hit adds nothing,
		// and twelve greens in a row raise no multiplier.
		Assert.Equal(12 * 5 + 2 * 15, race.stats.points);
	}
}
