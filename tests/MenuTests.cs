/*
 * Drives the menus through TestGame clicks and keys and checks what they change: the config
 * applied at start, the mode saved on quit, the state stack, the settings screen with its presets,
 * demo car and accept-or-cancel dialogs, and the song browser. Each test starts a fresh game with
 * its own prefs file and song folder. TestGame.Shows compares whole drawn controls as text, where
 * a grid lists its entries split by bars and brackets the selected one.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests {
	[Fact]
	public void StartAppliesTheConfigAndShowsTheMainMenu() {
		TestGame.Start("skybox_index=1\nresolution_index=1\nshadows=0\nglow=0\ngame_mode=Hold Speed\n");
		Assert.Equal("URStateMainMenu", TestGame.Top);
		Assert.Equal("skybox_nebula", RenderSettings.skybox.name);
		Assert.Equal(800, Screen.width);
		Assert.Equal(LightShadows.None, GameObject.Find("The Light").GetComponent<Light>().shadows);
		Assert.False(GameObject.Find("Main Camera").GetComponent<GlowEffect>().enabled);
		foreach (string control in new[] { "grid Catch All | Points | [Hold Speed]", "button Select Song", "button Settings", "button QUIT", "label v. 1.0.1" }) {
			Assert.True(TestGame.Shows(control), control);
		}
	}

	[Fact]
	public void QuitSavesTheChosenModeForTheNextStartAndCleansUp() {
		TestGame.Start();
		// Two seconds of centred noise with clicks at 0.5, 1 and 1.5 s; the generated track and
		// the playing song give QUIT something to tear down.
		string song = TestGame.WriteSong("song.wav", 2, 0, 0.5f, 1f, 1.5f);
		AudioAnalyzer.Instance.Analyze(song, 0.5f);
		TestGame.Until(() => AudioAnalyzer.Instance.isReady);
		TrackGenerator track = TrackGenerator.instance();
		track.StartCoroutine(track.Generate(AudioAnalyzer.Instance.numOfSegments, 12, 86, 2, 1.5f));
		TestGame.Until(() => track.isReady);
		AudioPlayer.Instance.Load(song);
		AudioPlayer.Instance.Play();

		TestGame.Click("Points");
		Assert.True(TestGame.Shows("grid Catch All | [Points] | Hold Speed"));
		TestGame.Click("QUIT");
		Assert.True(Host.Ended);
		Assert.True(track.getGroup() == null);
		Assert.False(AudioPlayer.Instance.IsPlaying());
		string saved = File.ReadAllText(TestGame.PrefsFile);
		// The prefs file stores the mode by its display name, the same form the start prefs use.
		Assert.Contains("game_mode=Points", saved);

		TestGame.Start(saved);
		Assert.True(TestGame.Shows("grid Catch All | [Points] | Hold Speed"));
	}

	[Fact]
	public void PoppingAStatePushedTwiceTakesItsTopEntry() {
		TestGame.Start();
		URStateManager states = URStateManager.instance();
		URStateBasic menu = states.top();
		URStateBasic settings = GameObject.Find("URMain").AddComponent<URStateSettings>();
		// The menu goes onto the stack twice, once below settings and once above it, so popping
		// must remove the upper entry and leave settings on top.
		states.pushState(settings);
		states.pushState(menu);
		Assert.Same(menu, states.popState());
		Assert.Same(settings, states.top());
		Assert.False(states.empty());
	}

	[Fact]
	public void SettingsPresetsDemoCarAndDialogs() {
		TestGame.Start();
		TestGame.Click("Settings");
		Assert.Equal("URStateSettings", TestGame.Top);
		GameObject car = GameObject.Find(GameScene.CarName + "(Clone)");
		Quaternion turned = car.transform.rotation;
		// The demo car is expected to keep turning, so its rotation differs after 0.2 s.
		Host.RunFor(0.2f);
		Assert.NotEqual(turned.y, car.transform.rotation.y);

		TestGame.Click("Hard");
		Assert.Equal(1.9f, URConfig.instance().quad_length);
		Assert.Equal(6, URConfig.instance().num_lanes);

		TestGame.Click("Set Resolution");
		Assert.True(TestGame.Shows("grid 640*480 | 800*600 | 1024*768 | 1280*720 | 1280*1024 | [1920*1080]"));
		TestGame.Click("640*480");
		// Cancel must discard the picked resolution and keep the default 1920 width; only Accept
		// applies 800*600 and stores index 1.
		TestGame.Click("Cancel");
		Assert.Equal(1920, Screen.width);
		TestGame.Click("Set Resolution");
		TestGame.Click("800*600");
		TestGame.Click("Accept");
		Assert.Equal(800, Screen.width);
		Assert.Equal(1, URConfig.instance().resolution_index);

		TestGame.Click("Set Quality Level");
		TestGame.Click("Fast");
		TestGame.Click("Accept");
		Assert.Equal(QualityLevel.Fast, QualitySettings.currentLevel);
		TestGame.Click("Set Quality Level");
		TestGame.Click("Fantastic");
		TestGame.Click("Cancel");
		Assert.Equal(QualityLevel.Fast, QualitySettings.currentLevel);
		// Fast is stored as quality level 1, and the cancelled Fantastic pick leaves both the
		// setting and the stored level alone.
		Assert.Equal(1, URConfig.instance().quality_level);

		TestGame.Click("BACK");
		Assert.Equal("URStateMainMenu", TestGame.Top);
		Assert.True(car == null);
	}

	[Fact]
	public void SongSelectionBrowsesFoldersAndSongs() {
		TestGame.Start();
		foreach (string dir in new[] { "Alpha", "Beta", "Gamma" }) {
			Directory.CreateDirectory(Path.Combine(TestGame.Folder, dir));
		}
		// e.txt is the one file left out of the song grid, while all three folders are listed.
		foreach (string file in new[] { "a.mp3", "b.ogg", "c.wav", "d.flac", "e.txt" }) {
			File.WriteAllText(Path.Combine(TestGame.Folder, file), "");
		}
		TestGame.Click("Select Song");
		Assert.True(TestGame.Shows("grid Alpha | Beta | Gamma"));
		Assert.True(TestGame.Shows("grid a.mp3 | b.ogg | c.wav | d.flac"));
		Assert.False(TestGame.Shows("button PLAY!"));

		// G is expected to move the scroll view away from its 0,0 start.
		TestGame.Key(KeyCode.G);
		Assert.NotEqual("0,0", Host.Drawn.Find(c => c.kind == "scroll").value);
		TestGame.Click("Beta");
		Assert.Equal(Path.Combine(TestGame.Folder, "Beta"), URConfig.instance().path);
		TestGame.Click("UP");
		Assert.Equal(TestGame.Folder, URConfig.instance().path);

		TestGame.Click("c.wav");
		Assert.True(TestGame.Shows("button PLAY!"));
		TestGame.Click("BACK");
		Assert.Equal("URStateMainMenu", TestGame.Top);
	}
}
