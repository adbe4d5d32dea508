using UnityEngine;
using System.IO;
using System.Threading;

/// <summary>
/// Menu state at the bottom of the stack; it only reacts to input and draws while it is the top
/// state.
/// </summary>
public class URStateMainMenu : URStateBasic
{
	private const int buttonWidth = 200;
	private const int buttonHeight = 60;


	private Texture2D mainMenuBackgroundTexture;

	//the audio source playing the main menu song
	private AudioSource mainSong;


	private Rect backgroundPos;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public string audiofileName = "Assets/Audio/testOgg2.ogg";

	/// <summary>
	/// Used as the song path on Play in web mode; overwritten by a "songfile" page parameter when
	/// one is present.
	/// </summary>
	public string serverAddress = "http://songs.example/unity";
	public string filename = "vegans.ogg";

	public float threshold = 0.3f;

	public int yOffsetAnalysisFile = 120;
	public int yOffsetAnalyzerSensitivity = 160;
	public int yOffsetGameMode = 160;

	private string[] gameModeNames = { "Catch All", "Points", "Hold Speed" };

	// Use this for initialization
	void Start()
	{
		_name = "MainMenu";
		Screen.lockCursor = false;

		mainSong = GameObject.Find("URMain").GetComponent<AudioSource>();

		// Page parameters come after '?' and are joined by '&', so index 0 of the split is the
		// page address itself.
		if (AudioPlayer.Instance.IsWebMode) { 
			char[] delimiterChars = { '?', '&' };
			char[] subDelimChars = { '=' };
			string[] inputParams = Application.srcValue.Split(delimiterChars);//split input params
														 //start at 1 because the first param is just the website url
			for (int i = 1; i < inputParams.Length; ++i)
			{
				string[] p = inputParams[i].Split(subDelimChars); //split params to name and value
				// A parameter with no '=' gives a one-element array, so the value p[1] is only
				// read for "songfile", and only when it is there.
				switch (p[0])
				{
					case "songfile":
						if (p.Length < 2)
							break;
						// For "songfile=dir/song.ogg" this yields "dir" and "song.ogg", which Play
						// stores in the config path and file.
						serverAddress = Path.GetDirectoryName(p[1]);
						filename = Path.GetFileName(p[1]);
						break;

				}
			}
		}


		mainMenuBackgroundTexture = Resources.Load("textures/GUI/menuscreen") as Texture2D;
	}

	// Update is called once per frame
	void Update()
	{
		// Every state on the stack still gets Update, so lower states must skip their work.
		if (this != URStateManager.instance().top())
			return;

		Screen.lockCursor = false;
	}

	//Draw the gui
	void OnGUI()
	{
		// OnGUI runs on every stacked state; only the top state may draw, or menus overlap.
		if (this != URStateManager.instance().top())
			return;

		//shitty way of forcing the gui redraws when dragging left mouse button and still keeping fucking frame times
		Thread.Sleep(10);

		GUI.skin = GUISkins.instance().defaultSmallSkin;

		if (AudioPlayer.Instance.IsWebMode)
			ShowWebPlayerMainMenu();
		else
			ShowStandaloneMainMenu();
	}

	//simplistic player optimized main menu
	void ShowWebPlayerMainMenu()
	{
		//just 2 buttons: play and settings
		Rect settingsPos = new Rect(Screen.width / 2 - 100, Screen.height / 2 - buttonHeight,
													  buttonWidth, buttonHeight);

		//settings button
		if (GUI.Button(settingsPos, "Settings"))
			URStateManager.instance().pushState(gameObject.AddComponent<URStateSettings>());


		//play button
		Rect playPos = new Rect((Screen.width / 2 - 100),
											 Screen.height / 2,
										  buttonWidth, buttonHeight);
		//play button
		if (GUI.Button(playPos, "Play"))
		{
			Debug.Log("Play!");
			// The web build plays from an analysis file instead of analysing the audio locally.
			AudioAnalyzer.Instance.useAnalysisFile = true;
			URConfig.instance().path = serverAddress;
			URConfig.instance().file = filename;
			// Saved before the analysis state is pushed so that state reads the chosen path and
			// file.
			URConfig.instance().save();
			URStateManager.instance().pushState(gameObject.AddComponent<URStateAudioAnalysis>());
		}
	}
	void ShowStandaloneMainMenu()
	{
		//set background image
		backgroundPos.width = Screen.width;
		// Keeps the texture's aspect: a 1024x512 image on an 800 pixel wide screen is drawn 400
		// high.
		float aspectRat = (mainMenuBackgroundTexture.width / (float)mainMenuBackgroundTexture.height);
		backgroundPos.height = backgroundPos.width / aspectRat;

		GUI.DrawTexture(backgroundPos, mainMenuBackgroundTexture);

		Rect selectionGridPos = new Rect(Screen.width / 2,
				0.3f * Screen.height,
			  Screen.width * 0.4f,
			  Screen.height * 0.2f);
		selectionGridPos.x += 0.05f * Screen.width;

		// The grid returns an index into gameModeNames, so the case order below must match that
		// array.
		int selectedGameMode = GUIWidgets.selectionGrid(selectionGridPos, "Select Game Mode", gameModeNames, URConfig.instance().getGameMode(), 2);

		switch (selectedGameMode)
		{
			case 0:
				URConfig.instance().game_mode = URConfig.GameMode.catch_all;
				break;
			case 1:
				URConfig.instance().game_mode = URConfig.GameMode.points;
				break;
			case 2:
				URConfig.instance().game_mode = URConfig.GameMode.hold_speed;
				break;
			// Any index outside the three names falls back to points mode.
			default:
				URConfig.instance().game_mode = URConfig.GameMode.points;
				break;
		}

		//power! button
		int buttonOffset = (int)(0.02f * Screen.height);

		Rect buttonPos = selectionGridPos;
		buttonPos.y += buttonOffset + buttonPos.height;
		// Scaled by screen width, unlike the other buttons, so this button is taller on wide
		// screens.
		buttonPos.height = 0.1f * Screen.width;

		if (GUI.Button(buttonPos, "Select Song"))
			URStateManager.instance().pushState(gameObject.AddComponent<URStateFileSelection>());


		// Skin is switched after "Select Song" so only that button uses the small skin.
		GUI.skin = GUISkins.instance().defaultSkin;
		//settings button
		buttonPos.y += buttonOffset + buttonPos.height;
		buttonPos.height = 0.1f * Screen.height;

		if (GUI.Button(buttonPos, "Settings"))
			URStateManager.instance().pushState(gameObject.AddComponent<URStateSettings>());

		//quit button
		buttonPos.y += buttonOffset + buttonPos.height;

		if (GUI.Button(buttonPos, "QUIT"))
		{
			Debug.Log("Quit Game");
			// Settings are saved before quitting so changes made in the menus persist.
			URConfig.instance().save();
			Application.Quit();
		}

		Rect labelPos = new Rect(Screen.width - (buttonHeight), Screen.height - 30, 55, 25);

		GUI.Label(labelPos, Globals.VERSION_STRING);
	}
}
