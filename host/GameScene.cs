/*
 * Registers blank assets under the Resources paths the game loads, then creates the named scene
 * objects with their components and inspector values. Build calls RegisterAssets first, because
 * the border material handed to VisuTrackBorder is fetched with Resources.Load and only exists
 * once registered. The skybox, car and track material names live in shared members, so the values
 * put into Globals match the registered paths. Prefabs are made with GameObject.CreatePrefab and
 * handed to Host.AddResource, which renames each asset after the last segment of its path.
 */
using UnityEngine;

/// <summary>
/// Builds what the Unity player loads from the game's scene and resources: the objects that the
/// scripts look up by name, their components and inspector values, and every asset that the
/// scripts load, in its plainest form (blank art).
/// </summary>
public static class GameScene {
	/// <summary>
	/// Each name here is both registered under materials/skyboxes/ and handed to Globals, so the
	/// two cannot drift apart.
	/// </summary>
	public static readonly string[] SkyboxNames = { "skybox_space", "skybox_nebula" };
	public const string CarName = "hovercar";
	public const string TrackMaterial = "track_material_glow";

	/// <summary>
	/// Each path gets a one-pixel texture, which is enough for the game to load and draw it.
	/// </summary>
	static readonly string[] Textures = {
		"textures/musicracer_logo_transparent", "textures/GUI/points", "textures/bright_gui_background",
		"textures/rounded_rect_outer", "textures/rounded_rect_inner", "textures/GUI/loader_off", "textures/GUI/loader_on",
		"textures/GUI/progress_off", "textures/GUI/progress_green", "textures/GUI/progress_blue",
		"textures/GUI/reserve_off", "textures/GUI/reserve_blue_steps"
	};

	/// <summary>Builds the scene; with a page address the game runs as the web player would on that page.</summary>
	public static void Build(string webPage) {
		RegisterAssets();

		new GameObject("The Light").AddComponent<Light>();

		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<SmoothFollow>();
		camera.AddComponent<GlowEffect>().shader = new Shader();
		MotionBlur blur = camera.AddComponent<MotionBlur>();
		blur.shader = new Shader();
		blur.enabled = false;

		GameObject main = new GameObject("URMain");
		Globals globals = main.AddComponent<Globals>();
		globals.SKYBOX_MATERIAL_NAMES = SkyboxNames;
		globals.CAR_NAMES = new string[] { CarName };
		globals.TRACK_MATERIAL = TrackMaterial;
		// These decal materials are handed over directly and never registered, so they keep the
		// names given to Blank.
		globals.TRACK_DECAL_MATERIALS = new Material[] { Blank("decal_lines"), Blank("decal_arrows"), Blank("decal_stars") };
		AudioPlayer player = main.AddComponent<AudioPlayer>();
		main.AddComponent<WiringTracker>();
		main.AddComponent<VisuTrackBorder>().material = (Material)Resources.Load("materials/track_border_material");

		// With a page, the audio player is forced into web mode and Application.srcValue is set,
		// which WWW resolves relative addresses against; with null, neither is touched.
		if (webPage != null) {
			player.forceWebMode = true;
			Application.srcValue = webPage;
		}
	}

	static Material Blank(string name) {
		return new Material(new Shader()) { name = name };
	}

	static void RegisterAssets() {
		foreach (string path in Textures) {
			Host.AddResource(path, new Texture2D(1, 1));
		}
		foreach (string path in new string[] { "textures/GUI/menuscreen", "textures/GUI/menuscreen_blank", "textures/GUI/menuscreen_popup" }) {
			Host.AddResource(path, new Texture2D(2, 1));
		}
		foreach (string name in SkyboxNames) {
			Host.AddResource("materials/skyboxes/" + name, Blank(name));
		}
		foreach (string name in new string[] { TrackMaterial, "track_material_road", "track_border_material" }) {
			Host.AddResource("materials/" + name, Blank(name));
		}

		// Each skin carries exactly the custom styles named here, so GUISkin.GetStyle finds them;
		// any other name logs a warning and gives a fresh default style.
		Host.AddResource("GUISkins/default", Skin("NoBackgroundBox"));
		Host.AddResource("GUISkins/default_small", Skin());
		Host.AddResource("GUISkins/default_medium", Skin());
		Host.AddResource("GUISkins/PointsGUI", Skin("GreenHits", "BlueHits", "Points"));

		GameObject car = GameObject.CreatePrefab(CarName);
		car.AddComponent<VehicleMover>();
		car.AddComponent<EmitOnlyIngame>().emitter = car.GetComponent<ParticleEmitter>();
		car.AddComponent<ParticleAnimator>();
		car.AddComponent<VisuParticles>();
		car.AddComponent<MeshFilter>();
		car.AddComponent<MeshRenderer>().sharedMaterial = Blank("car");
		car.AddComponent<VisuAura>();
		// Host.Triggers fires when the centres are closer than the sum of the radii, each times
		// its object's largest scale: at scale 1 the car (3) meets an obstacle trigger (1) once
		// they are closer than 4 units.
		car.AddComponent<Collider>().radius = 3;
		car.AddComponent<Rigidbody>();
		Host.AddResource("prefabs/" + CarName, car);

		foreach (string name in new string[] { "ObstacleGreen", "ObstacleBlue", "ObstacleRed" }) {
			GameObject block = Prefab(name);
			block.AddComponent<Obstacle>();
			block.AddComponent<AudioSource>();
			Collider trigger = block.AddComponent<Collider>();
			trigger.isTrigger = true;
			trigger.radius = 1;
			GameObject glow = GameObject.CreatePrefab("light");
			glow.AddComponent<Light>();
			glow.transform.parent = block.transform;
			// AddResource renames the prefab after the last path segment, which here equals name.
			Host.AddResource("prefabs/obstacles/" + name, block);
		}
		GameObject explosion = GameObject.CreatePrefab("explosion2");
		explosion.AddComponent<ParticleEmitter>();
		Host.AddResource("prefabs/obstacles/explosion2", explosion);
		GameObject flash = Prefab("PointsFlash");
		flash.AddComponent<TextMesh>();
		Host.AddResource("prefabs/PointsFlash", flash);
		Host.AddResource("prefabs/SpaceGate", Prefab("SpaceGate"));
		Host.AddResource("prefabs/Platform", Prefab("Platform"));
	}

	static GameObject Prefab(string name) {
		GameObject go = GameObject.CreatePrefab(name);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().sharedMaterial = Blank(name);
		return go;
	}

	/// <summary>
	/// With no arguments the skin has an empty customStyles array, so every GetStyle call on it
	/// misses.
	/// </summary>
	static GUISkin Skin(params string[] styles) {
		GUISkin skin = new GUISkin();
		skin.customStyles = new GUIStyle[styles.Length];
		for (int i = 0; i < styles.Length; i++) {
			skin.customStyles[i] = new GUIStyle { name = styles[i] };
		}
		return skin;
	}
}
