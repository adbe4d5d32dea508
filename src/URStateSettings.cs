/*
 * Settings screen drawn over the menu: while on top it spins a demo of the chosen vehicle, offers
 * difficulty presets that write track and analyzer values into URConfig, and opens one of two
 * modal windows for resolution or quality. Each dialog keeps its pending choice in resolutionIndex
 * or qualityIndex; Accept stores it in URConfig and applies it, Cancel restores the stored value.
 * The rect returned by GUI.Window is kept in windowRect and sizes the dialog contents. BACK
 * removes the state, whose finish resumes the one below and destroys the demo car.
 */
using UnityEngine;
using System.Threading;

public class URStateSettings : URStateBasic
{
	//0 - relaxed, 1 - normal, 2 - hard, 3 - apocalyptic
	private string[] difficultyPresets = { "Relaxed", "Normal", "Hard", "Apocalyptic" };

	public int yOffsetDifficulty;

	public int yOffsetSkyboxSelection;

	//restart warning window
	private bool showRestartWindow = false;

	//resolution setting window
	private bool showResolutionDialog = false;

	//quality setting window
	private bool showQualityDialog = false;

	//car demo
    private GameObject carDemo;

	public Vector3 carDemoPosition;

	//resolution setting
	private int resolutionIndex;
	private string[] resolutions;

	private Vector2 resScroll;

	//quality setting
	private int qualityIndex;
	private string[] qualities;

	private Texture2D backgroundTexture;
	private Texture2D popupBackgroundTexture;

	private Rect windowRect;

	// Use this for initialization
	void Start()
	{
		_name = "Pause";
		Screen.lockCursor = false;

		//make ze gameobject
		loadCarDemo();

		
		//prepare resolution dialog
		resolutionIndex =  URConfig.instance().resolution_index;

		// One label per entry of Screen.resolutions, in the same order, so a grid index doubles as
		// an index into Screen.resolutions; a label reads like "1920*1080".
		resolutions = new string[Screen.resolutions.Length];
		for(int i = 0; i < resolutions.Length; ++i)
		{
			string res = "" + 
				Screen.resolutions[i].width + 
						  "*" +
				Screen.resolutions[i].height;
			
			resolutions[i] = res;
		}

		//prepare quality dialog
		qualityIndex = URConfig.instance().quality_level;
		// Named in QualityLevel's order, which the dialog's Accept maps the index to.
		qualities = System.Enum.GetNames(typeof(QualityLevel));

		backgroundTexture = Resources.Load("textures/GUI/menuscreen_blank") as Texture2D;
		popupBackgroundTexture = Resources.Load("textures/GUI/menuscreen_popup") as Texture2D;
		Debug.Log("popupTexture: " + popupBackgroundTexture);
	}

	void loadCarDemo()
	{
		// The vehicle prefab is loaded by the name at car_index, and its VehicleMover is disabled
		// so it stays put instead of following a track.
		carDemo = Instantiate(Resources.Load("prefabs/" + Globals.Instance.getVehicleNames()[URConfig.instance().car_index])) as GameObject;
		carDemo.transform.position = carDemoPosition;

		VehicleMover mover = carDemo.GetComponent<VehicleMover>();
		mover.enabled = false;
	}

	// Update is called once per frame
	void Update()
	{
		if (this != URStateManager.instance().top())
		    return;

		//instead of letting the vehicle follow the track, we just rotate it arround
		carDemo.transform.RotateAround(Vector3.up, 0.05f);
		// Reset after each rotation so the car stays pinned at carDemoPosition.
		carDemo.transform.position = carDemoPosition;
	}

	void OnGUI()
	{
		if (this != URStateManager.instance().top())
		    return;

		//shitty way of forcing the gui redraws when dragging left mouse button and still keeping fucking frame times
		Thread.Sleep(10);

		// Dialog area: 80% by 75% of the screen, centred horizontally, 20% down; on 1000 by 800 it
		// is 800 by 600 at (100, 160).
		Rect layoutRect = new Rect();
		layoutRect.width = 0.8f * Screen.width;
		layoutRect.height = 0.75f * Screen.height;
		layoutRect.y = 0.2f * Screen.height;
		layoutRect.x = (Screen.width / 2) - (layoutRect.width / 2);
		GUI.skin = GUISkins.instance().defaultSkin;
		// Windows are drawn above the ordinary controls whatever the call order, so the dialogs
		// can be opened before the background is painted.
		if (showResolutionDialog)
		{
			windowRect = GUI.Window(0, layoutRect, ResolutionDialog, "");
		}

		if (showQualityDialog)
		{
			windowRect = GUI.Window(1, layoutRect, QualityDialog, "");
		}


		Rect backgroundRectangle = new Rect();
		backgroundRectangle.width = Screen.width;
		// The background spans the screen width with its height kept to the texture's aspect.
		float aspectRat = (backgroundTexture.width / (float)backgroundTexture.height);
		backgroundRectangle.height = backgroundRectangle.width / aspectRat;

		GUI.DrawTexture(backgroundRectangle, backgroundTexture);

		//difficulty settings
		layoutRect.y = 0.3f * Screen.height;
		layoutRect.width = 0.3f * Screen.width;
		layoutRect.height = 0.2f * Screen.height;
		layoutRect.x = (Screen.width / 2) - (layoutRect.width / 2);

		float deltaY = (Screen.height * 0.02f);

		GUI.skin = GUISkins.instance().defaultSkin;
		URConfig.instance().difficulty_index = GUIWidgets.selectionGrid(layoutRect, "Difficulty Presets", difficultyPresets, URConfig.instance().difficulty_index, 2);

		// Returns once a preset is chosen so the rest of this pass does not act on the same
		// GUI.changed.
		if (GUI.changed)
		{
			SetDifficultyPreset(URConfig.instance().difficulty_index);
			return;
		}


		//show dialogs
		layoutRect.y += layoutRect.height + deltaY + 20;
		layoutRect.width = Screen.width - 20;
		layoutRect.height = 0.1f * Screen.height;
		layoutRect.x = 10;

		GUI.Box(layoutRect, "Display Settings");
		float deltaX = 0.02f * layoutRect.width;

		// Two buttons, each a third of the screen wide, starting a sixth across; on a 1200 wide
		// screen they sit at 198 and about 622.
		layoutRect.x = (Screen.width / 6) - 2;
		layoutRect.y += layoutRect.height + deltaY;
		layoutRect.height *= 1.5f;
		layoutRect.width = (Screen.width / 3);
		if (GUI.Button(layoutRect, "Set Resolution"))
		{
			// Opening one dialog closes the other, so at most one window is shown.
			showResolutionDialog = true;
			showQualityDialog = false;
		}

		layoutRect.x += deltaX + layoutRect.width;
		if (GUI.Button(layoutRect, "Set Quality Level"))
		{
			showQualityDialog = true;
			showResolutionDialog = false;
		}

		layoutRect.y += layoutRect.height + deltaY;

		// BACK reuses the button width and is centred below them.
		layoutRect.x = (Screen.width / 2) - (layoutRect.width / 2);

		if (GUI.Button(layoutRect, "BACK"))
		{
			URStateManager.instance().removeTop();
		}
	}

	void RestartWindowFunction(int windowID_, Rect pos)
	{
		if (GUI.Button(pos, "OK"))
			showRestartWindow = false;
	}

	//resolution setting dialog
	void ResolutionDialog(int windowID)
	{
		//resolution selection area
		//move the resolution area provided by the popup window to make 
		//its a smaller amount of relative movements to reach the desired option
		Rect resSelectionArea = windowRect;
		// Coordinates here are relative to the window, so only its width and height are used.
		resSelectionArea.x = windowRect.width * 0.075f;
		resSelectionArea.y = windowRect.height * 0.15f;
		resSelectionArea.width *= 0.85f;

		// Integer division: 10 resolutions give 4 rows, and 9 also give 4.
		int rows = 1 + resolutions.Length / 3;

		float deltaY = windowRect.height * 0.1f;
		float deltaX = windowRect.width * 0.1f;

		int rowSize = (int)GUI.skin.button.CalcSize(new GUIContent(" ")).y;

		//create a smaller area within the selection window and provide scroll bars for that 
		Rect resScrollWindow = resSelectionArea;
		// Scroll content is twice rows times the height of a one-space button; 4 rows of 30 px
		// give 240 px.
		resSelectionArea.height = resScrollWindow.height = rows * rowSize * 2;
		resScrollWindow.width *= 0.8f;

        GUIStyle noBackBox = GUISkins.instance().defaultSkin.GetStyle("NoBackgroundBox");

        Rect resolutionScrollPos = resSelectionArea;
        // Only half the window's height is visible; resScroll keeps the scroll offset between
        // frames.
        resolutionScrollPos.height = windowRect.height*0.5f;
        resScroll = GUI.BeginScrollView(resolutionScrollPos, resScroll, resScrollWindow, false, false);
        
        resSelectionArea.height = rows * rowSize * 2;
		resolutionIndex = GUIWidgets.selectionGrid(resSelectionArea, "", resolutions, resolutionIndex, 3, noBackBox);

        GUI.EndScrollView();

        //resolution screen control buttons

        //accept
        resSelectionArea.width = windowRect.width * 0.2f;
		resSelectionArea.x = windowRect.width * 0.25f;
        // The buttons sit one gap below the visible scroll area, not below its full content.
        resSelectionArea.y += resolutionScrollPos.height + deltaY;
		resSelectionArea.height =  windowRect.height * 0.1f;

		if (GUI.Button(resSelectionArea, "Accept"))
		{
			URConfig.instance().resolution_index = resolutionIndex;
			// Applies the pick full screen; the index refers to Screen.resolutions because the
			// labels were built in its order.
			Screen.SetResolution(Screen.resolutions[resolutionIndex].width,
					Screen.resolutions[resolutionIndex].height,
					true);
			showResolutionDialog = false;
		}
		//cancel
		resSelectionArea.x += resSelectionArea.width + deltaX;

		if (GUI.Button(resSelectionArea, "Cancel"))
		{
			resolutionIndex = URConfig.instance().resolution_index;
			showResolutionDialog = false;
		}
        
        //keep the dialog in focus
		if (Event.current.type != EventType.Repaint && Event.current.type != EventType.Layout)
		    Event.current.Use();
	}

	//quality setting dialog
	void QualityDialog(int windowID)
	{
		//resolution selection area
		//move the resolution area provided by the popup window to make 
		//its a smaller amount of relative movements to reach the desired option
		Rect resSelectionArea = windowRect;
		resSelectionArea.x = windowRect.width * 0.075f;
		resSelectionArea.y = windowRect.height * 0.15f;
		resSelectionArea.width *= 0.85f;
		// A fixed 120 px tall grid of two columns, one cell per QualityLevel name.
		resSelectionArea.height = 120;


		float deltaY = windowRect.height * 0.1f;
		float deltaX = windowRect.width * 0.1f;

		GUIStyle noBackBox = GUISkins.instance().defaultSkin.GetStyle("NoBackgroundBox");

		qualityIndex = GUIWidgets.selectionGrid(resSelectionArea, "", qualities, qualityIndex, 2, noBackBox);


		//resolution screen control buttons

		//accept
		resSelectionArea.y += deltaY + resSelectionArea.height;
		resSelectionArea.height = windowRect.height * 0.1f;
		resSelectionArea.width = windowRect.width * 0.2f;
		resSelectionArea.x = 0.25f * windowRect.width;

		if (GUI.Button(resSelectionArea, "Accept"))
		{
			URConfig.instance().quality_level = qualityIndex;
			// The index follows QualityLevel's order from Fastest (0) to Fantastic (5); anything
			// else falls back to Good.
			switch (qualityIndex)
			{

				case 0:
					QualitySettings.currentLevel = QualityLevel.Fastest;
					break;

				case 1:
					QualitySettings.currentLevel = QualityLevel.Fast;
					break;

				case 2:
					QualitySettings.currentLevel = QualityLevel.Simple;
					break;

				case 3:
					QualitySettings.currentLevel = QualityLevel.Good;
					break;

				case 4:
					QualitySettings.currentLevel = QualityLevel.Beautiful;
					break;

				case 5:
					QualitySettings.currentLevel = QualityLevel.Fantastic;
					break;

				default:
					QualitySettings.currentLevel = QualityLevel.Good;
					break;
			}

			showQualityDialog = false;
		}
		//cancel
		resSelectionArea.x += deltaX + resSelectionArea.width;

		if (GUI.Button(resSelectionArea, "Cancel"))
		{
			qualityIndex = URConfig.instance().quality_level;
			showQualityDialog = false;
		}

		// Brings this window to the front on each pass.
		GUI.FocusWindow(windowID);
		//keep the dialog in focus
		if (Event.current.type != EventType.Repaint && Event.current.type != EventType.Layout)
		    Event.current.Use();
	}

	/// <summary>
	/// Called after the state is off the stack, so top() is the screen beneath, which is resumed.
	/// </summary>
	public override void finish()
	{
		URStateManager.instance().top().resume();
		Destroy(carDemo);
		carDemo = null;
	}

	/// <summary>
	/// Writes seven URConfig values for presets 0 to 3: lanes rise from 3 to 4 to 6, quad_length
	/// and quad_width grow, and curve and slope grow. Any other index changes nothing.
	/// </summary>
	public void SetDifficultyPreset(int selected_)
	{
		switch (selected_)
		{
			case (0):
				URConfig.instance().analyzer_sensitivity = 0.45f;
				URConfig.instance().quad_length = 1.2f;
				URConfig.instance().curve = 80f;
				URConfig.instance().slope = 50f;
				URConfig.instance().concave = 4f;
				URConfig.instance().quad_width = 1.8f;
				URConfig.instance().num_lanes = 3;
				break;

			case (1):
				URConfig.instance().analyzer_sensitivity = 0.5f;
				URConfig.instance().quad_length = 1.5f;
				URConfig.instance().curve = 120;
				URConfig.instance().slope = 75;
				URConfig.instance().concave = 4f;
				URConfig.instance().quad_width = 2f;
				URConfig.instance().num_lanes = 4;
				break;

            case (2):
				URConfig.instance().analyzer_sensitivity = 0.5f;
				URConfig.instance().quad_length = 1.9f;
				URConfig.instance().curve = 180;
				URConfig.instance().slope = 90f;
				URConfig.instance().concave = 4f;
				URConfig.instance().quad_width = 2.5f;
				URConfig.instance().num_lanes = 6;
				break;

			case (3):
                URConfig.instance().analyzer_sensitivity = 0.6f;
				URConfig.instance().quad_length = 2.3f;
				URConfig.instance().curve = 220;
				URConfig.instance().slope = 110;
				URConfig.instance().concave = 4f;
				URConfig.instance().quad_width = 3.5f;
				URConfig.instance().num_lanes = 6;
				break;

		}
	}
}
