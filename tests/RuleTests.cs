/*
 * Checks the game modes' scoring rules outside the race states. Each test generates a track for a
 * 10 s song with 19 half-second clicks, builds a mode's blocks, feeds hits and misses straight to
 * it, and then reads back points, queue, pitch and lives.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests {
	/// <summary>
	/// Subclassing URCatchAll reaches its lane-picking steps, so every beat's lane can be read
	/// without a race.
	/// </summary>
	class Lanes : URCatchAll {
		public int[] All() {
			CalculateSumsAndBorders();
			return AudioAnalyzer.Instance.getBeatIndices().Cast<int>().Select(FindLane).ToArray();
		}
	}

	static string Track(string prefs) {
		TestGame.Start(prefs);
		string song = TestGame.WriteSong("song.wav", 10, 0.3f, TestGame.Beats(10));
		AudioAnalyzer.Instance.Analyze(song, 1 - URConfig.instance().analyzer_sensitivity);
		Assert.True(TestGame.Until(() => AudioAnalyzer.Instance.isReady));
		TrackGenerator t = TrackGenerator.instance();
		t.StartCoroutine(t.Generate(AudioAnalyzer.Instance.numOfSegments, 12, 86, 2, 1.5f));
		Assert.True(TestGame.Until(() => t.isReady));
		return song;
	}

	static T WithBlocks<T>(T mode) where T : URGameMode {
		// Only the first step of the creation enumerator runs, and the tests expect every block to
		// exist after it.
		mode.CreateObstacles().MoveNext();
		return mode;
	}

	static void Hit(URGameMode mode, int type, int times) {
		for (int i = 0; i < times; i++) {
			mode.notifyHit(type);
		}
	}

	[Fact]
	public void EveryModeScoresGreenAndBlueWithTheStreakMultiplier() {
		Track("");
		foreach (URGameMode mode in new URGameMode[] { WithBlocks(new URCatchAll()), WithBlocks(new URPoints()), WithBlocks(new URHoldSpeed()) }) {
			Hit(mode, Obstacle.GREEN, 10);
			// Ten greens give 55, written as 9 × 5 + 2 × 5. One blue then adds 30, but after a
			// miss a blue adds only 15, which shows the streak reset.
			Assert.Equal(9 * 5 + 2 * 5, mode.stats.points);
			Hit(mode, Obstacle.BLUE, 1);
			Assert.Equal(85, mode.stats.points);
			mode.notifyMiss(Obstacle.GREEN);
			Hit(mode, Obstacle.BLUE, 1);
			Assert.Equal(100, mode.stats.points);
			Assert.Equal(12, mode.stats.greenHits + mode.stats.blueHits);
			// The miss does not shorten the queue; only the twelve hits are taken off it.
			Assert.Equal(mode.stats.numBlocks - 12, TestGame.Queue(mode).Count);
		}
		Assert.Equal("+ 5", GameObject.Find("PointsFlash(Clone)").GetComponent<TextMesh>().text);
	}

	[Fact]
	public void PointsRedBlockCostsAndEndsTheStreak() {
		Track("");
		URPoints points = WithBlocks(new URPoints());
		Assert.Equal(points.stats.numBlocks, points.stats.redBlocks + points.stats.greenBlocks + points.stats.blueBlocks);
		Hit(points, Obstacle.GREEN, 10);
		Hit(points, Obstacle.RED, 1);
		Assert.Equal(55 - 25, points.stats.points);
		Assert.Equal(1, points.stats.redHits);
		Hit(points, Obstacle.GREEN, 1);
		Assert.Equal(35, points.stats.points);

		GameObject red = ObstacleFactory.Instance.Create(100, "ObstacleRed", 1);
		GameObject body = new GameObject("body");
		body.AddComponent<Collider>();
		body.AddComponent<Rigidbody>();
		// A physics body placed on a red block should trigger the block within 0.1 s. The block
		// keeps its type and has a particle emitter among its children.
		body.transform.position = red.transform.position;
		Host.RunFor(0.1f);
		Assert.Equal(Obstacle.RED, red.GetComponent<Obstacle>().type);
		Assert.True(red.GetComponentInChildren<ParticleEmitter>());
	}

	[Fact]
	public void HoldSpeedLivesThenPitch() {
		Track("difficulty_index=1\n");
		URHoldSpeed hold = WithBlocks(new URHoldSpeed());
		AudioSource song = GameObject.Find("URMain").GetComponent<AudioSource>();
		hold.notifyMiss(Obstacle.GREEN);
		hold.notifyMiss(Obstacle.GREEN);
		Assert.Equal(0, hold.stats.points);
		Assert.Equal(1f, song.pitch);
		// At difficulty 1 the first two misses cost nothing; the third and fourth cost 20 points
		// together and lower the pitch to 0.93.
		hold.notifyMiss(Obstacle.GREEN);
		hold.notifyMiss(Obstacle.BLUE);
		Assert.Equal(-20, hold.stats.points);
		Assert.Equal(0.93f, song.pitch, 3);
		Hit(hold, Obstacle.BLUE, 1);
		Hit(hold, Obstacle.GREEN, 1);
		Assert.Equal(1f, song.pitch);
		Assert.EndsWith("Lives: 0", hold.getStats());
		Hit(hold, Obstacle.GREEN, 1);
		Assert.EndsWith("Lives: 1", hold.getStats());
		for (int i = 0; i < 20; i++) {
			hold.notifyMiss(Obstacle.BLUE);
		}
		Assert.Equal(0.5f, song.pitch);
	}

	[Fact]
	public void EasyBlocksMoveAtMostOneLane() {
		Track("num_lanes=6\n");
		int[] lanes = new Lanes().All();
		Assert.True(lanes.Distinct().Count() > 1);
		for (int i = 1; i < lanes.Length; i++) {
			// With six lanes, neighbouring beats may differ by at most one lane, while more than
			// one lane must be used.
			Assert.InRange(lanes[i] - lanes[i - 1], -1, 1);
		}
	}

	[Fact]
	public void ABlockTheSongPassesIsMissed() {
		string song = Track("");
		URCatchAll mode = WithBlocks(new URCatchAll());
		Hit(mode, Obstacle.GREEN, 1);
		int first = ((Obstacle)TestGame.Queue(mode)[0]).index;
		AudioPlayer.Instance.Load(song);
		AudioPlayer.Instance.Play();
		mode.update();
		int waiting = TestGame.Queue(mode).Count;
		// Once playback passes four buffers beyond the first queued block, update must drop that
		// block as missed.
		Assert.True(TestGame.Until(() => AudioPlayer.Instance.GetBufferPosition() > first + 4, 5));
		mode.update();
		Assert.Equal(waiting - 1, TestGame.Queue(mode).Count);
		AudioPlayer.Instance.Stop();
	}
}
