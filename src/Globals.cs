using UnityEngine;

public class Globals : MonoBehaviour {
	public const string VERSION_STRING = "v. 1.0.1";

	public string[] SKYBOX_MATERIAL_NAMES;	
	public string[] CAR_NAMES;
	
	public string TRACK_MATERIAL;
	public static Material[] skyBoxes;
	public Material[] TRACK_DECAL_MATERIALS;

	private static Globals instance;
	public static Globals Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		// Instance is set in Awake, so other scripts can read it from their Start.
		instance = this;
	}

	void Start() {
		// Load the singleton instance for the state manager.  Do this explicitly in Start() so that it's valid before any of its OnLevelLoaded methods are called.
		URStateManager.instance();

		//Loda Skyboxes
		skyBoxes = new Material[SKYBOX_MATERIAL_NAMES.Length];
		for (int i = 0; i < SKYBOX_MATERIAL_NAMES.Length; i++) {
			skyBoxes[i] = (Material)Resources.Load("materials/skyboxes/" + SKYBOX_MATERIAL_NAMES[i]);
		}
		// Clamp the saved skybox index to this level's skybox list before it is used below.
		if( URConfig.instance().skybox_index >= skyBoxes.Length ) {
			// Hack since the skybox list is local to each level's Globals object - we can't put skybox configs directly in the saved globals object
			URConfig.instance().skybox_index = skyBoxes.Length - 1;
		}

		// Switch to the configured full-screen resolution only when it differs from the current
		// one.
		if(Screen.currentResolution.width != Screen.resolutions[URConfig.instance().resolution_index].width || Screen.currentResolution.height != Screen.resolutions[URConfig.instance().resolution_index].height){
			Screen.SetResolution(Screen.resolutions[URConfig.instance().resolution_index].width, Screen.resolutions[URConfig.instance().resolution_index].height, true);
		}
		RenderSettings.skybox = skyBoxes[URConfig.instance().skybox_index];

		// Both lookups are by name, so the scene must contain objects called "The Light" and "Main
		// Camera".
		Light theLight = GameObject.Find("The Light").GetComponent<Light>();
		theLight.shadows = (URConfig.instance().shadows ? LightShadows.Hard : LightShadows.None);
		GlowEffect glowCam = GameObject.Find("Main Camera").GetComponent<GlowEffect>();
		glowCam.enabled = URConfig.instance().glow;

		if (URConfig.instance().skate_control) {
			WiringTracker.Instance.Run();
		}
	}

	void Update() {
	}

	void OnApplicationQuit() {
		// Clear the generated track when the application exits.
		TrackGenerator.instance().clear();
	}
	
	public string[] getSkyBoxNames() {
		return SKYBOX_MATERIAL_NAMES;
	}
	
	public string[] getVehicleNames() {
		return CAR_NAMES;
	}
}
