/*
 * Keeps the game's settings in one shared object that is created on first use, reading each value
 * from Unity PlayerPrefs and replacing missing or out-of-range values with defaults. Loading ends
 * by writing every value straight back, so stored keys always reflect the fields after correction.
 * Callers get the object through instance(), change its public fields, and call save() to store
 * them. Booleans are stored as 0/1 ints and the game mode as a display name, so load, save and
 * getGameModeName must keep the same spellings. GetFullSongPath joins the chosen folder and file
 * for the audio player.
 */
using System;
using UnityEngine;

/**
 * Singleton
 */
internal sealed class URConfig
{
	/// <summary>
	/// Stays null until the first call to instance(), which builds the object and so runs load().
	/// </summary>
	private static URConfig _instance = null;
	/// <summary>
	/// Lock object used only by instance() while creating the object.
	/// </summary>
	private static object syncRoot = new object();

	/// <summary>
	/// The enum numbers are points=0, catch_all=1, hold_speed=2, but PlayerPrefs stores the mode by
	/// display name, so renaming a name string breaks reading of saved settings.
	/// </summary>
	public enum GameMode {
		points = 0,
		catch_all, hold_speed
	}

	// Constants
	public string default_path = Application.platform == RuntimePlatform.WindowsPlayer ? "c:/" : "~/";
	/// <summary>
	/// Each ranged setting has a default, a min and a max that load passes to checkBoundsFloat or
	/// checkBoundsInt. A value outside the range is replaced by the default, not clamped: a stored
	/// analyzer_sensitivity of 1.3 becomes 0.5, not 1.
	/// </summary>
	public const float default_analyzer_sensitivity = 0.5f;
	public const float min_analyzer_sensitvity = 0f;
	public const float max_analyzer_sensitvity = 1f;

	public const float default_song_volume = 0.95f;
	public const float min_song_volume = 0f;
	public const float max_song_volume = 1f;

	public const float default_effect_volume = 0.55f;
	public const float min_effect_volume = 0f;
	public const float max_effect_volume = 1f;

	public const int default_num_hquads = 12;
	public const int min_num_hquads = 2;
	public const int max_num_hquads = 64;

	public const float default_quad_width = 2.0f;
	public const float min_quad_width = 0.1f;
	public const float max_quad_width = 8.0f;

	public const float default_quad_length = 1.5f;
	public const float min_quad_length = 0.5f;
	public const float max_quad_length = 3.0f;

	public const float default_curve = 100.0f;
	public const float min_curve = 0.0f;
	public const float max_curve = 300.0f;
	public const float curve_scale = 100f;

	public const float default_slope = 60.0f;
	public const float min_slope = 0.0f;
	public const float max_slope = 120.0f;
	public const float slope_scale = 100f;

	public const float default_concave = 3.0f;
	public const float min_concave = 0.0f;
	public const float max_concave = 8.0f;

	/// <summary>
	/// Range check only, e.g. a stored 2048 becomes 512 while 300 is kept as is.
	/// </summary>
	public const int default_samples = 512;
	public const int min_samples = 128;
	public const int max_samples = 1024;

	public const int default_num_lanes = 4;
	public const int min_num_lanes = 1;
	public const int max_num_lanes = 8;

	/// <summary>
	/// These index settings have no min/max pair; load checks only an upper limit for each (skybox
	/// below 2, car below 1, difficulty below 4).
	/// </summary>
	public const int default_skybox_index = 0;
	public const int default_car_index = 0;
	public const int default_difficulty_index = 1;

	public const GameMode default_game_mode = GameMode.catch_all;

	public const string default_file = "";
	public const bool default_drift = false;
	public const bool default_gravity = false;
	public const bool default_easy_blocks = true;
	public const bool default_skate_control = false;
	public const bool default_shadows = true;
	public const bool default_glow = true;

	/// <summary>
	/// Used only when no quality_level key exists; a stored value is taken unchecked.
	/// </summary>
	public const int default_quality_level = 4;

	public const float default_mouse_sensitivity = 8f;
	public const float min_mouse_sensitivity = 0f;
	public const float max_mouse_sensitivity = 16f;

	// Member
	public float analyzer_sensitivity;
	public float song_volume;
	public float effect_volume;

	public int num_hquads;
	public float quad_width;
	public float quad_length;
	public float curve;
	public float slope;
	public float concave;
	public int samples;
	public int num_lanes;

	public int skybox_index;
	public int car_index;
	public int difficulty_index;

	/// <summary>
	/// Read from the text under the "game_mode" key, not from an int.
	/// </summary>
	public GameMode game_mode;

	/// <summary>
	/// Empty when the "path" key is absent.
	/// </summary>
	public string path;
	/// <summary>
	/// Neither load nor save touches this, so it holds only what callers assign during the session.
	/// </summary>
	public string file;

	public bool drift;
	public bool gravity;
	public bool easy_blocks;
	public bool skate_control;
	public bool shadows;
	public bool glow;

	public int resolution_index;
	public int quality_level;

	/// <summary>
	/// The last entry of Screen.resolutions; if that list is empty this gives -1.
	/// </summary>
	public int default_resolution_index = Screen.resolutions.Length - 1;

	public float mouse_sensitivity;

	/// <summary>
	/// Returns "" when no file is set; otherwise joins folder and file. DirectorySeparatorChar is
	/// '\\' on Windows and '/' elsewhere, and web mode always uses '/': path "c:/music" and file
	/// "a.ogg" give "c:/music\\a.ogg" on a Windows desktop and "c:/music/a.ogg" in web mode.
	/// </summary>
	public string GetFullSongPath() {
		if(file != "") {
			if(!AudioPlayer.Instance.IsWebMode) {
				return path+System.IO.Path.DirectorySeparatorChar+file;
			} else {
				return path+"/"+file;
			}
		} else {
			return "";
		}
	}


	/// <summary>
	/// Private, so instance() is the only way to get an object.
	/// </summary>
	private URConfig(){
		// load() ends by calling save(), so values reset to defaults are written straight back.
		load();
	}

	/// <summary>
	/// Field initializers such as default_resolution_index run before the constructor body, so they
	/// are ready here. Each key follows the same pattern: if present, read and validate; if absent,
	/// use the default.
	/// </summary>
	private void load() {
		if(PlayerPrefs.HasKey("analyzer_sensitivity")) {
			analyzer_sensitivity = PlayerPrefs.GetFloat("analyzer_sensitivity");
			analyzer_sensitivity = checkBoundsFloat(analyzer_sensitivity, min_analyzer_sensitvity, max_analyzer_sensitvity, default_analyzer_sensitivity);
		} else {
			analyzer_sensitivity = default_analyzer_sensitivity;
		}

		if(PlayerPrefs.HasKey("samples")) {
			samples = PlayerPrefs.GetInt("samples");
			samples = checkBoundsInt(samples, min_samples, max_samples, default_samples);
		} else {
			samples = default_samples;
		}

		if(PlayerPrefs.HasKey("num_lanes")) {
			num_lanes = PlayerPrefs.GetInt("num_lanes");
			num_lanes = checkBoundsInt(num_lanes, min_num_lanes, max_num_lanes, default_num_lanes);
		} else {
			num_lanes = default_num_lanes;
		}

		if(PlayerPrefs.HasKey("skybox_index")) {
			skybox_index = PlayerPrefs.GetInt("skybox_index");

			// Only skybox indices 0..1 are accepted; other values fall back to the default.
			// Negative values are not checked.
			if(skybox_index >= 2) {
				skybox_index = default_skybox_index;
			}
		} else {
			skybox_index = default_skybox_index;
		}

		if(PlayerPrefs.HasKey("car_index")) {
			car_index = PlayerPrefs.GetInt("car_index");

			// Only car index 0 is accepted.
			if(car_index >= 1) {
				car_index = default_car_index;
			}
		} else {
			car_index = default_car_index;
		}

		if(PlayerPrefs.HasKey("resolution_index")) {
			resolution_index = PlayerPrefs.GetInt("resolution_index");

			// Only the upper end is checked: with 3 resolutions a stored 5 becomes 2, the last
			// entry, while a negative value is kept.
			if(resolution_index >= Screen.resolutions.Length) {
				resolution_index = default_resolution_index;
			}
		} else {
			resolution_index = default_resolution_index;
		}

		if(PlayerPrefs.HasKey("quality_level")) {
			// quality_level has no range check.
			quality_level = PlayerPrefs.GetInt("quality_level");
		} else {
			quality_level = default_quality_level;
		}

		if(PlayerPrefs.HasKey("difficulty_index")) {
			difficulty_index = PlayerPrefs.GetInt("difficulty_index");

			// Difficulty indices 0..3 are accepted.
			if(difficulty_index >= 4) {
				difficulty_index = default_difficulty_index;
			}
		} else {
			difficulty_index = default_difficulty_index;
		}

		if(PlayerPrefs.HasKey("num_hquads")) {
			num_hquads = PlayerPrefs.GetInt("num_hquads");
			num_hquads = checkBoundsInt(num_hquads, min_num_hquads, max_num_hquads, default_num_hquads);
		} else {
			num_hquads = default_num_hquads;
		}
		
		if(PlayerPrefs.HasKey("song_volume")) {
			song_volume = PlayerPrefs.GetFloat("song_volume");
			song_volume = checkBoundsFloat(song_volume, min_song_volume, max_song_volume, default_song_volume);
		} else {
			song_volume = default_song_volume;
		}

		if(PlayerPrefs.HasKey("effect_volume")) {
			effect_volume = PlayerPrefs.GetFloat("effect_volume");
			effect_volume = checkBoundsFloat(effect_volume, min_effect_volume, max_effect_volume, default_effect_volume);
		} else {
			effect_volume = default_effect_volume;
		}

		if(PlayerPrefs.HasKey("quad_width")) {
			quad_width = PlayerPrefs.GetFloat("quad_width");
			quad_width = checkBoundsFloat(quad_width, min_quad_width, max_quad_width, default_quad_width);
		} else {
			quad_width = default_quad_width;
		}

		if(PlayerPrefs.HasKey("quad_length")) {
			quad_length = PlayerPrefs.GetFloat("quad_length");
			quad_length = checkBoundsFloat(quad_length, min_quad_length, max_quad_length, default_quad_length);
		} else {
			quad_length = default_quad_length;
		}

		if(PlayerPrefs.HasKey("curve")) {
			curve = PlayerPrefs.GetFloat("curve");
			curve = checkBoundsFloat(curve, min_curve, max_curve, default_curve);
		} else {
			curve = default_curve;
		}

		if(PlayerPrefs.HasKey("slope")) {
			slope = PlayerPrefs.GetFloat("slope");
			slope = checkBoundsFloat(slope, min_slope, max_slope, default_slope);
		} else {
			slope = default_slope;
		}

		if(PlayerPrefs.HasKey("concave")) {
			concave = PlayerPrefs.GetFloat("concave");
			concave = checkBoundsFloat(concave, min_concave, max_concave, default_concave);
		} else {
			concave = default_concave;
		}

		if(PlayerPrefs.HasKey("mouse_sensitivity")) {
			mouse_sensitivity = PlayerPrefs.GetFloat("mouse_sensitivity");
			mouse_sensitivity = checkBoundsFloat(mouse_sensitivity, min_mouse_sensitivity, max_mouse_sensitivity, default_mouse_sensitivity);
		} else {
			mouse_sensitivity = default_mouse_sensitivity;
		}

		if(PlayerPrefs.HasKey("game_mode")) {
			// Matching is exact and case-sensitive; any other text, such as "points", falls back
			// to catch_all. These strings must match what save writes.
			string mode = PlayerPrefs.GetString("game_mode");
			switch(mode) {
				case "Catch All":
					game_mode = GameMode.catch_all;
					break;
				case "Points":
					game_mode = GameMode.points;
					break;
				case "Hold Speed":
					game_mode = GameMode.hold_speed;
					break;
				default:
					game_mode = default_game_mode;
					break;
			}
		} else {
			game_mode = default_game_mode;
		}

		if(PlayerPrefs.HasKey("path")) {
			path = PlayerPrefs.GetString("path");
		} else {
			path = "";
		}

		if(PlayerPrefs.HasKey("drift")) {
			// Any nonzero stored int reads as true, matching the 1 that BoolToInt writes.
			drift = IntToBool(PlayerPrefs.GetInt("drift"));
		} else {
			drift = default_drift;
		}

		if(PlayerPrefs.HasKey("shadows")) {
			shadows = IntToBool(PlayerPrefs.GetInt("shadows"));
		} else {
			shadows = default_shadows;
		}

		if(PlayerPrefs.HasKey("glow")) {
			glow = IntToBool(PlayerPrefs.GetInt("glow"));
		} else {
			glow = default_glow;
		}

		if(PlayerPrefs.HasKey("gravity")) {
			gravity = IntToBool(PlayerPrefs.GetInt("gravity"));
		} else {
			gravity = default_gravity;
		}

		if(PlayerPrefs.HasKey("easy_blocks")) {
			easy_blocks = IntToBool(PlayerPrefs.GetInt("easy_blocks"));
		} else {
			easy_blocks = default_easy_blocks;
		}

		if(PlayerPrefs.HasKey("skate_control")) {
			skate_control = IntToBool(PlayerPrefs.GetInt("skate_control"));
		} else {
			skate_control = default_skate_control;
		}

		// Writes every field back, so defaults and corrected values replace bad or missing keys at
		// once.
		save();
	}

	/// <summary>
	/// Both bounds are inclusive: 0 and 1 pass for song volume, while infinity fails the max test
	/// and returns the default.
	/// </summary>
	private float checkBoundsFloat(float val_, float min_, float max_, float default_) {
		// Written as !(val >= min) so that NaN also returns the default.
		if(!(val_ >= min_) || val_ > max_) {
			return default_;
		} else {
			return val_;
		}
	}

	/// <summary>
	/// Inclusive bounds: with 1..8 lanes, 1 and 8 are kept, 0 and 9 give 4.
	/// </summary>
	private int checkBoundsInt(int val_, int min_, int max_, int default_) {
		if(val_ < min_ || val_ > max_) {
			return default_;
		} else {
			return val_;
		}
	}

	/// <summary>
	/// The first call runs load and save inside the lock; later calls return the same object
	/// without locking.
	/// </summary>
	public static URConfig instance()
	{
		// Double-checked lock; the constructor reads PlayerPrefs and Screen, so the first call has
		// to come from the main thread.
		if(_instance == null)
		{
			lock (syncRoot)
			{
				if(_instance == null)
				{
					_instance = new URConfig();
				}
			}

		}
		return _instance;
	}

	/// <summary>
	/// These throw FormatException on text that cannot be parsed.
	/// </summary>
	public static int StringToInt(string str_) {
		// Convert.ToInt32 returns 0 for null and throws OverflowException for numbers outside the
		// int range.
		return Convert.ToInt32(str_);
	}

	public static float StringToFloat(string str_) {
		return (float)Convert.ToDouble(str_);
	}

	public static bool StringToBool(string str_) {
		// Accepts "True" or "False" in any letter case, with surrounding whitespace; "1" and "0"
		// throw.
		return Convert.ToBoolean(str_);
	}

	/// <summary>
	/// Used by load to turn the stored 0/1 ints back into bools.
	/// </summary>
	public bool IntToBool(int i_) {
		return (i_ == 0) ? false : true;
	}

	/// <summary>
	/// Used by save so each bool is stored as 0 or 1.
	/// </summary>
	public int BoolToInt(bool b_) {
		return (b_) ? 1 : 0;
	}

	/// <summary>
	/// Gives the same names that save writes and load's switch expects; the default branch is
	/// reached only by a value cast from an int outside the three members.
	/// </summary>
	public string getGameModeName() {
		switch(game_mode) {
		case GameMode.catch_all:
			return "Catch All";
		case GameMode.points:
			return "Points";
		case GameMode.hold_speed:
			return "Hold Speed";
		default:
			return "Points";
		}
	}



	/// <summary>
	/// This numbering does not match the enum values: catch_all gives 0 here but has the enum value
	/// 1.
	/// </summary>
	public int getGameMode() {
		// The default branch, like that of getGameModeName, is reached only for values outside the
		// three members.
		switch(game_mode) {
		case GameMode.catch_all:
			return 0;
		case GameMode.points:
			return 1;
		case GameMode.hold_speed:
			return 2;
		default:
			return 1;
		}
	}

	/// <summary>
	/// Only sets keys in PlayerPrefs; Unity writes them to disk on a normal quit or when
	/// PlayerPrefs.Save is called. The order of the Set calls does not matter, since each key is
	/// separate.
	/// </summary>
	public void save() {
		PlayerPrefs.SetFloat("analyzer_sensitivity", analyzer_sensitivity);
		PlayerPrefs.SetInt("samples", samples);
		PlayerPrefs.SetFloat("song_volume", song_volume);
		PlayerPrefs.SetFloat("effect_volume", effect_volume);
		PlayerPrefs.SetInt("num_hquads", num_hquads);
		PlayerPrefs.SetFloat("quad_width", quad_width);
		PlayerPrefs.SetFloat("quad_length", quad_length);
		PlayerPrefs.SetFloat("curve", curve);
		PlayerPrefs.SetFloat("slope", slope);
		PlayerPrefs.SetFloat("concave", concave);
		PlayerPrefs.SetInt("num_lanes", num_lanes);
		PlayerPrefs.SetInt("skybox_index", skybox_index);
		PlayerPrefs.SetInt("car_index", car_index);
		PlayerPrefs.SetInt("difficulty_index", difficulty_index);
		string str_;
		switch(game_mode) {
		case GameMode.catch_all:
			str_ = "Catch All";
			break;
		case GameMode.points:
			str_ = "Points";
			break;
		case GameMode.hold_speed:
			str_ = "Hold Speed";
			break;
		// Unlike load and getGameModeName, this falls back to "Catch All".
		default:
			str_ = "Catch All";
			break;
		}
		// Stored as the display name so that load's switch can read it back.
		PlayerPrefs.SetString("game_mode", str_);
		PlayerPrefs.SetInt("drift", BoolToInt(drift));

		PlayerPrefs.SetInt("gravity", BoolToInt(gravity));
		PlayerPrefs.SetInt("easy_blocks", BoolToInt(easy_blocks));
		PlayerPrefs.SetInt("skate_control", BoolToInt(skate_control));
		PlayerPrefs.SetInt("quality_level", quality_level);
		PlayerPrefs.SetInt("resolution_index", resolution_index);
		PlayerPrefs.SetInt("shadows", BoolToInt(shadows));
		PlayerPrefs.SetInt("glow", BoolToInt(glow));


		// Stored as given, with no check that the folder exists.
		PlayerPrefs.SetString("path", path);

		// Saved last, but load reads it before the game mode, so neither order depends on the
		// other.
		PlayerPrefs.SetFloat("mouse_sensitivity", mouse_sensitivity);
	}

}
