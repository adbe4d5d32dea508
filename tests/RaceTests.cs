/*
 * Plays whole races through the real states, from song selection to the results, and checks each
 * stage: the progress screens, the five-second intro, the pre-roll carrying the car to the start,
 * steering and camera, the pause menu and the repeat and back paths. Races use a 3 s song panned
 * to 0.3, and Blocks reads the generator's static block list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests {
	/// <summary>
	/// Every state sits on URMain, so the in-game state, its car and its game mode are found there
	/// even while another state is on top.
	/// </summary>
	static URStateIngame Ingame { get { return GameObject.Find("URMain").GetComponent<URStateIngame>(); } }
	static Obstacle[] Blocks { get { return TrackGenerator._obstacles.Cast<Obstacle>().ToArray(); } }

	static void StartRace(string mode) {
		TestGame.Start("game_mode=" + mode + "\n");
		// Beats(3) gives five clicks, from 0.5 to 2.5 s.
		TestGame.WriteSong("song.wav", 3, 0.3f, TestGame.Beats(3));
		TestGame.PlaySong("song.wav");
	}

	static void RaceToResults() {
		Assert.True(TestGame.Until(() => TestGame.Top == "URStateStats", 15), TestGame.Top);
	}

	[Fact]
	public void AnalysisAndGenerationShowTheirProgressThenTheTrack() {
		TestGame.Start();
		TestGame.WriteSong("song.wav", 30, 0.3f, TestGame.Beats(30));
		TestGame.Click("Select Song");
		TestGame.Click("song.wav");
		List<string> seen = new List<string>();
		Host.Click("PLAY!");
		// Each polled step records the top state together with the drawn controls, so the brief
		// analysis and generation screens are caught before the intro.
		TestGame.Until(() => {
			seen.Add(TestGame.Top + "\n" + Host.ScreenText());
			return TestGame.Top == "URStateIntro";
		});
		Assert.Contains(seen, s => s.StartsWith("URStateAudioAnalysis") && s.Contains("label Analyzing Audio") && s.Contains("group"));
		Assert.Contains(seen, s => s.StartsWith("URStateTrackGeneration") && s.Contains("label Generating Track") && s.Contains("group"));
		Assert.Equal(AudioAnalyzer.Instance.numOfSegments, TrackGenerator.instance()._numSegments);
		foreach (string part in new[] { "TopSegment 3", "BottomSegment 3", "borderLeft3", "borderRight3", "Platform(Clone)", "SpaceGate(Clone)" }) {
			Assert.True(GameObject.Find(part) != null, part);
		}
	}

	[Fact]
	public void IntroLastsFiveSecondsThenAppliesTheTrackMaterial() {
		TestGame.Start();
		TestGame.WriteSong("song.wav", 3, 0, TestGame.Beats(3));
		TestGame.Click("Select Song");
		TestGame.Click("song.wav");
		TestGame.Click("PLAY!");
		Assert.True(TestGame.Until(() => TestGame.Shows("label Press \"ESC\" to skip Intro")));
		Renderer top = GameObject.Find("TopSegment 0").renderer;
		Assert.Equal("track_material_road", top.material.name);
		// At 4.5 s the intro is still on top, and within one more second the pre-roll follows.
		// Only then is the road material replaced by GameScene.TrackMaterial.
		Host.RunFor(4.5f);
		Assert.Equal("URStateIntro", TestGame.Top);
		Assert.True(TestGame.Until(() => TestGame.Top == "URStatePreRoll", 1));
		Assert.Equal(GameScene.TrackMaterial, top.material.name);
	}

	[Theory]
	[InlineData("Catch All")]
	[InlineData("Points")]
	[InlineData("Hold Speed")]
	public void RaceRunsFromThePreRollToTheResults(string mode) {
		StartRace(mode);
		GameObject car = Ingame.car;
		Vector3 spawn = car.transform.position;
		Assert.True(TestGame.Shows("label 3.0"));
		Assert.Equal(AudioAnalyzer.Instance.getBeatIndices().Count, Blocks.Length);
		Assert.False(AudioPlayer.Instance.IsPlaying());
		Host.RunFor(2.5f);
		// The start is 1.5 units along the normal above the track's middle at position 0, and the
		// car must have covered more than 10 units from its spawn to get there.
		Vector3 start = TrackGenerator.instance().getPosAt(0, 0.5f) + 1.5f * TrackGenerator.instance().getNormalAt(0, 0.5f);
		Assert.True(Vector3.Distance(car.transform.position, start) < 0.1f && Vector3.Distance(spawn, start) > 10);

		Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame", 2));
		Host.RunFor(1);
		Assert.True(AudioPlayer.Instance.IsPlaying());
		VehicleMover mover = car.GetComponent<VehicleMover>();
		// After one second of play the mover is past position 40, and the car stays within 3 units
		// of the track point for its pos and xPos.
		Assert.True(mover.pos > 40);
		Assert.True(Vector3.Distance(car.transform.position, TrackGenerator.instance().getPosAt(mover.pos, mover.xPos)) < 3);
		Transform camera = GameObject.Find("Main Camera").transform;
		// The camera must be within 40 units of the car and facing toward it.
		Assert.True(Vector3.Distance(camera.position, car.transform.position) < 40 && Vector3.Dot(camera.forward, car.transform.position - camera.position) > 0);
		Assert.Contains(Blocks, b => b.GetComponentInChildren<Light>().enabled);

		RaceToResults();
		GameStats stats = Ingame.gameMode.stats;
		// At the results every block has left the mode's queue, and at least one green or blue
		// block was caught.
		Assert.True(stats.greenHits + stats.blueHits > 0 && TestGame.Queue(Ingame.gameMode).Count == 0);
		Assert.True(Vector3.Distance(car.transform.position, TrackGenerator.instance().GetLastPosInTrack()) < 30);
		// The results screen shows twice the stats' points as the overall total.
		foreach (string label in new[] { "label Song: song.wav", "label GameMode: " + mode, "label = Overall Points: " + 2 * stats.points,
				"label Collected Blocks: " + (stats.greenHits + stats.blueHits + stats.redHits) + " / " + Blocks.Length,
				"label Green Blocks: " + stats.greenHits + " / " + stats.greenBlocks, "label Blue Blocks: " + stats.blueHits + " / " + stats.blueBlocks }) {
			Assert.True(TestGame.Shows(label), label + "\n" + Host.ScreenText());
		}
	}

	[Fact]
	public void SteeringCameraHeightAndPause() {
		StartRace("Catch All");
		VehicleMover mover = Ingame.car.GetComponent<VehicleMover>();
		Host.Axis("Horizontal", 1);
		Host.RunFor(0.3f);
		// Steered in the pre-roll, the mover takes the track's x over each time it runs, in
		// whichever order with the pre-roll's glide.
		Transform car = mover.transform;
		// Update is private, so reflection runs it twice in a row to check that the car neither
		// jumps between calls nor strays far from the track point.
		MethodInfo update = typeof(VehicleMover).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
		update.Invoke(mover, null);
		float x = car.position.x;
		update.Invoke(mover, null);
		Assert.InRange(car.position.x - x, -0.5f, 0.5f);
		Assert.InRange(x - TrackGenerator.instance().getPosAt(mover.pos, mover.xPos).x, -1.5f, 1.5f);
		Assert.True(TestGame.Until(() => TestGame.Top == "URStateIngame", 5));
		// Holding the axis right during the pre-roll has carried xPos above 0.7 by the time racing
		// starts; the mouse then pulls it below 0.4.
		Assert.True(mover.xPos > 0.7f);
		Host.Axis("Horizontal", 0);
		Host.Axis("Mouse X", -1);
		Host.RunFor(1);
		Assert.True(mover.xPos < 0.4f);
		Host.Axis("Mouse X", 0);
		Assert.True(TestGame.Shows("label " + Ingame.gameMode.stats.points));
		Host.Scroll(2);
		Host.RunFor(0.1f);
		Assert.Equal(20, GameObject.Find("Main Camera").GetComponent<SmoothFollow>().height);

		TestGame.Key(KeyCode.Escape);
		Assert.Equal("URStatePause", TestGame.Top);
		Assert.False(AudioPlayer.Instance.IsPlaying());
		TestGame.Slide("Volume", 0.3f);
		Assert.Equal(0.3f, AudioPlayer.Instance.Volume);
		TestGame.Slide("Effect Volume", 0.2f);
		Assert.All(Blocks, b => Assert.Equal(0.2f, b.audio.volume));
		TestGame.Slide("Control Sensitivity", 0.25f);
		// A slider value of 0.25 is stored as a mouse sensitivity of 4.
		Assert.Equal(4, URConfig.instance().mouse_sensitivity);
		TestGame.Click("Toggle Shadows");
		Assert.Equal(LightShadows.None, GameObject.Find("The Light").GetComponent<Light>().shadows);
		TestGame.Click("Glow");
		Assert.False(GameObject.Find("Main Camera").GetComponent<GlowEffect>().enabled);
		TestGame.Click("Continue");
		Assert.Equal("URStateIngame", TestGame.Top);
		Assert.True(AudioPlayer.Instance.IsPlaying());

		TestGame.Key(KeyCode.Escape);
		TestGame.Click("STOP!");
		Assert.Equal("URStateStats", TestGame.Top);
	}

	[Fact]
	public void RepeatBringsEveryBlockBackAndClearsTheStats() {
		StartRace("Catch All");
		RaceToResults();
		GameStats stats = Ingame.gameMode.stats;
		TestGame.Click("Repeat");
		Assert.Equal("URStatePreRoll", TestGame.Top);
		// Repeat zeroes the same stats object and puts every block back in the queue before the
		// second race.
		Assert.Equal(0, stats.points + stats.greenHits + stats.blueHits);
		Assert.Equal(Blocks.Length, TestGame.Queue(Ingame.gameMode).Count);
		RaceToResults();
		Assert.True(stats.greenHits + stats.blueHits > 0);
	}

	[Fact]
	public void ResultsLeadBackToTheSongsAndTheMenuWithoutTrackOrCar() {
		StartRace("Points");
		RaceToResults();
		GameObject car = Ingame.car;
		TestGame.Click("Select Song");
		Assert.Equal("URStateFileSelection", TestGame.Top);
		Assert.True(car == null && GameObject.Find("track_group") == null && GameObject.Find("TopSegment 0") == null);
		TestGame.Click("BACK");
		Assert.Equal("URStateMainMenu", TestGame.Top);
	}
}
