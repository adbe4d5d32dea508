/*
 * Writes a prefs file of bad values and checks that URConfig replaces the out-of-range ones with
 * defaults while keeping values it does not bound. It then saves some changes and restarts from
 * the written file to see that they survive.
 */
using System.IO;
using Xunit;

public class ConfigTests {
	[Fact]
	public void LoadFallsBackOutOfBoundsAndSaveReloads() {
		TestGame.Start("song_volume=NaN\nsamples=2000\nquad_width=0.05\nnum_lanes=0\nskybox_index=5\ncar_index=3\ndifficulty_index=4\nresolution_index=9\ngame_mode=Racing\nquality_level=99\nconcave=8\n");
		URConfig c = URConfig.instance();
		Assert.Equal(URConfig.default_song_volume, c.song_volume);
		Assert.Equal(URConfig.default_samples, c.samples);
		Assert.Equal(URConfig.default_quad_width, c.quad_width);
		Assert.Equal(URConfig.default_num_lanes, c.num_lanes);
		Assert.Equal(0, c.skybox_index);
		Assert.Equal(0, c.car_index);
		Assert.Equal(1, c.difficulty_index);
		// An index of 9 falls back to 5, which the settings grid lists as 1920*1080. Quality level
		// 99 and concave 8 are expected to be kept as given.
		Assert.Equal(5, c.resolution_index);
		Assert.Equal(URConfig.GameMode.catch_all, c.game_mode);
		Assert.Equal(99, c.quality_level);
		Assert.Equal(8f, c.concave);

		c.game_mode = URConfig.GameMode.hold_speed;
		c.mouse_sensitivity = 3.5f;
		c.easy_blocks = false;
		c.save();
		UnityEngine.PlayerPrefs.Save();
		TestGame.Start(File.ReadAllText(TestGame.PrefsFile));
		c = URConfig.instance();
		Assert.Equal(URConfig.GameMode.hold_speed, c.game_mode);
		Assert.Equal(3.5f, c.mouse_sensitivity);
		Assert.False(c.easy_blocks);
	}
}
