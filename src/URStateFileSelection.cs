using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System;
using UnityEngine;

public class URStateFileSelection : URStateBasic
{
	private const string UP = "..";
	
	/// <summary>
	/// Seconds of keyboard inactivity before the typed folder prefix is cleared.
	/// </summary>
	private const float keyboardTimeout = 3f;
	
	private string[] _drives;
	private DirectoryInfo[] _dirs;
	private string[] _dirNames;
	private string[] _fileNames;
	private List<FileInfo> _files = new List<FileInfo> ();
	
	private string drive;
	private string file;
	
	private int selectedDrive;
	private int selectedDir;
	private int selectedFile;
	
	private Vector2 fileScroll = Vector2.zero;
	private Vector2 dirScroll = Vector2.zero; // scroll positions for scroll views
	private Vector2 pathScroll = Vector2.zero; // scroll positions for scroll views
	
	DirectoryInfo di;
	int numDirs;
	int numFiles;
	
	private string keyBuffer;
	private float keyboardTimer;
	
	Texture2D backgroundTexture;
	
	/// <summary>
	/// Search patterns passed to GetFiles; each one adds its own matches to the file list.
	/// </summary>
	private string[] allowedFiles = { "*.mp3", "*.ogg", "*.wav", "*.flac" };
	
	public URStateFileSelection () { }
	
	void Start ()
	{
		_name = "FileSelection";
		
		keyBuffer = "";
		
		Screen.lockCursor = false;
		_drives = Environment.GetLogicalDrives ();
		// get rid of floppy drives as it tends to take a lot of time to try to access the floppy drive if nothing is inside
		_drives = removeFloppyDrives(_drives);
		changeDir ();
		
		// Picks the drive whose letter matches the first character of the configured path, falling
		// back to index 0.
		selectedDrive = getSelectedDrive(URConfig.instance().path);
		
		backgroundTexture = Resources.Load("textures/GUI/menuscreen_blank") as Texture2D;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (URStateManager.instance().top() != this)
			return;
	}
	
	void OnGUI ()
	{
		if (URStateManager.instance().top() != this)
			return;
		
		// Sleeps the main thread 10 ms on every OnGUI call, which runs several times per frame.
		Thread.Sleep(10);
		
		// KEYBOARD INPUT FOR FOLDER SEARCHING
		if(keyBuffer != "" && Event.current.type == EventType.Repaint)
			keyboardTimer += Time.deltaTime;
		if(keyboardTimer >= keyboardTimeout)
			ResetKeyboardBuffer();		
		
		if(Input.GetKeyUp(KeyCode.Backspace) || Input.GetKeyUp(KeyCode.Delete) || Input.GetKeyUp(KeyCode.Return))
			ResetKeyboardBuffer();
		
		if(Input.anyKeyDown)
		{
			if (Event.current.isKey && Event.current.keyCode != KeyCode.None)
			{
				string input_str = Event.current.keyCode.ToString();
				// Only single-character key names such as "A" or "7" are buffered; names like
				// "Space" are skipped.
				if(input_str.Length == 1) // input of main keypad only ...
				{
					KeyboardInput(input_str);
				}
					
			}
		}
			
		// Now follows the correct menu section ...
			
		
		// defines the standard border size
		float Border = 0.02f * Screen.width;
		float ControlsOffsetY = 0.02f * Screen.width;

		Rect rRect = new Rect();
		rRect.width = Screen.width;
		float aspectRatio = (float)backgroundTexture.width / backgroundTexture.height;
		rRect.height = rRect.width / aspectRatio;
		GUI.DrawTexture (rRect, backgroundTexture);
		
		rRect = new Rect()	;
		rRect.x = 0.06f * Screen.width;
		rRect.y = 0.30f * Screen.height;
		rRect.width = 0.1f * Screen.height;
		rRect.height = 0.1f * Screen.height;
		
		
		// DRIVE grid
		GUI.skin = GUISkins.instance().defaultMediumSkin;
		int size = (int)GUI.skin.button.CalcSize(new GUIContent("P:")).y;
		size = (int)GUI.skin.button.CalcSize(new GUIContent("H:\\")).x; // use a Drive's length instead
		rRect.width = (size*3);
		// Two drives per row, each row 2*size high; e.g. 5 drives give 3 rows.
		int driveViewHeight = (_drives.Length % 2 != 0) ? (_drives.Length / 2 + 1) * (size*2) : (_drives.Length / 2) * (size*2);
		rRect.height = driveViewHeight + 2*size;
		// The drive grid is hidden when only one drive exists.
		if (_drives.Length > 1)
		{
			selectedDrive = GUIWidgets.selectionGrid(rRect, "Drive", _drives, selectedDrive, 2);
		}
		
		// If the drive changed: re-initialize & scan selected drive by calling ChangeDir()
		if (GUI.changed)
		{
			drive = _drives[selectedDrive];
			URConfig.instance().path = drive;
			file = "";
			changeDir ();
			return;
		}
		
		GUI.skin = GUISkins.instance().defaultMediumSkin;
		int viewWidth = (int)(0.4f * Screen.width);  // width of the scroll view
		int viewHeight = (int)(0.5f * Screen.height); // height of the scroll view
		
		rRect.x += rRect.width + Border;
		rRect.width = viewWidth;
		rRect.height = viewHeight;
		GUI.Box(rRect, "Folders");
		
		GUI.skin = GUISkins.instance().defaultSmallSkin;
		
		GUI.skin.font.material.color = new Color(0.0f,0.5f,0.0f);
		size = (int)GUI.skin.button.CalcSize(new GUIContent("Wyg")).y;
		Rect keyBufferRect = new Rect(rRect.x, rRect.y, rRect.width/3.0f, size);
		GUI.Label(keyBufferRect, keyBuffer);
			
		// folder selection grid
		GUI.skin.font.material.color = new Color(0.7f,0.7f,0.7f);
		rRect.height -= size;
		rRect.y += size;
		Rect selectGridRect = rRect;
		// Content height is 1.2 rows per folder, so the view scrolls once the list outgrows it.
		selectGridRect.height = numDirs * size * 1.2f;
		
		dirScroll = GUI.BeginScrollView(rRect, dirScroll, selectGridRect);
		if (numDirs > 0)
			selectedDir = GUI.SelectionGrid(selectGridRect, selectedDir, _dirNames, 1);
		GUI.EndScrollView();
		
		// Any folder click enters that folder right away, and changeDir sets selectedDir back to
		// -1.
		if (numDirs > 0 && selectedDir != -1)
		{
			URConfig.instance().path = _dirs[selectedDir].FullName;
			changeDir();
			return;
		}
		
		GUI.skin = GUISkins.instance().defaultMediumSkin;
		rRect.height += size;
		rRect.y -= size;
		
		// file selection grid
		rRect.x += rRect.width + Border;
		GUI.Box(rRect, "Files");
		
		GUI.skin = GUISkins.instance().defaultSmallSkin;
		rRect.height -= size;
		rRect.y += size;
		selectGridRect = rRect;
		selectGridRect.height = size * numFiles * 1.2f;
			
		fileScroll = GUI.BeginScrollView(rRect, fileScroll, selectGridRect);
		if (numFiles > 0)
			selectedFile = GUI.SelectionGrid(selectGridRect, selectedFile, _fileNames, 1);
		GUI.EndScrollView();
		
		// GUI.changed also covers earlier controls, so the selectedFile != -1 check guards the
		// index.
		if (numFiles > 0 && GUI.changed && selectedFile != -1)
		{
			Debug.Log("Clicked filename: " + _files[selectedFile].Name);
			file = _files[selectedFile].Name;
			return;
		}
		
		// upper 'UP' button
		// size of the UP button
		size = (int)GUI.skin.label.CalcSize(new GUIContent("WHAT?")).y;
		rRect.x -= (Border + rRect.width);
		rRect.height = 2 * size;
		rRect.width = rRect.height;
		rRect.y -= rRect.height + size;

		// The UP button is not drawn at a drive root, where Parent is null.
		if (di != null && di.Parent != null && GUI.Button(rRect, "UP"))
		{
			URConfig.instance().path = di.Parent.FullName;
			changeDir();
			return;
		}
		
		GUIContent fileLabel = new GUIContent(URConfig.instance().path + Path.DirectorySeparatorChar + file);
		rRect.x += rRect.width + Border;
		rRect.width = 0.8f * Screen.width - rRect.width;
		GUI.Label(rRect, fileLabel);

		GUI.skin = GUISkins.instance().defaultSkin;
		rRect.x = 0.14f * Screen.width;
		rRect.y += rRect.height + viewHeight + ControlsOffsetY;
		rRect.width = viewWidth;
		if (GUI.Button(rRect, "BACK"))
			URStateManager.instance().removeTop();
		
		rRect.x += rRect.width + Border;
		// only display play button when a file is selected
		if (file != "")
		{
			GUI.skin = GUISkins.instance().defaultSkin;
			if (GUI.Button(rRect, "PLAY!"))
			{
				URConfig.instance().file = file;
				Debug.Log("Selected filename: " + file);
				
				
				// will trigger next state to be auio analysis	
				URStateManager.instance().pushState(gameObject.AddComponent<URStateAudioAnalysis>());
			}
		}
	}
	
	void ResetKeyboardBuffer()
	{
		keyBuffer = "";
		keyboardTimer = 0f;
	}
	
	void KeyboardInput(string input_)
	{
		keyboardTimer = 0f; // too keep the buffer alive
		
		// Typed prefixes are compared in lower case.
		keyBuffer += input_.ToLower();
		
		FindFolderBeginningWith(keyBuffer);
	}
	
	void FindFolderBeginningWith(string str_)
	{
		for(int i = 0; i < _dirNames.Length; i++)
		{
			string dir = _dirNames[i];
			// Scrolls to the first folder whose name starts with the prefix, ignoring case.
			if(dir.Length >= str_.Length && dir.Substring(0,str_.Length).ToLower() == str_)
			{
				// Rows are measured as the folder grid measures them.
				GUI.skin = GUISkins.instance().defaultSmallSkin;
				float height = GUI.skin.button.CalcSize(new GUIContent("Wyg")).y;
				dirScroll.y = (i*height*1.2f);
				break;
			}
		}
	}
	
	string[] removeFloppyDrives(string[] input)
	{
		ArrayList arr = new ArrayList(input);
		// Only the exact strings A:\ and B:\ are removed.
		if(arr.Contains(@"A:\"))
			arr.Remove(@"A:\");
		if(arr.Contains(@"B:\"))
			arr.Remove(@"B:\");
		
		string[] result = new string[arr.Count];
		for(int i = 0; i < result.Length; i++)
			result[i] = (string)arr[i];
		return result;
	}
	
	/// <summary>
	/// Resets the key buffer, scroll, selection and chosen file, then lists folders and files of
	/// the configured path.
	/// </summary>
	void changeDir()
	{
		Debug.Log("change dir to : " + URConfig.instance().path);
		
		/* Reset KeyboardBuffer on change */
		ResetKeyboardBuffer();
		
		// Reset scrollbars
		dirScroll = Vector2.zero;
		fileScroll = Vector2.zero;	
		
		// and selection
		selectedDir = -1;
		selectedFile = -1;		
		
		//Reset the filename
		file = "";	
		_files = new List<FileInfo> ();			
		
		try
		{
			di = new DirectoryInfo(URConfig.instance().path);
			// Lists once here, so that a folder that can't be listed falls back below.
			di.GetDirectories();
		}
		catch (Exception)
		{
			URConfig.instance().path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			di = new DirectoryInfo(URConfig.instance().path);
			Debug.Log("start path changed to : " + URConfig.instance().path);
			// This happens with protected or non-existing dirs.
		}
		
		numDirs = 0;
		numFiles = 0;
		
		// Get all Files & Folders
		if (di != null && di.Exists)  // If the folder exists and all so
		{
			_dirs = di.GetDirectories();					// Get all directorys
			System.Array.Sort(_dirs, (DirectoryInfo d1, DirectoryInfo d2) => { return string.Compare(d1.Name, d2.Name); }); // sort it alphabetically because Windows XP doesn't do it
			
			// get all files
			foreach(string allowedSuffix in allowedFiles)
			{
				_files.AddRange(di.GetFiles(allowedSuffix));	//Get all files
			}
			
			numDirs = _dirs.Length;
			numFiles = _files.Count;
				
			_dirNames = new string[numDirs];
			for (int i = 0; i < numDirs; i++)
				_dirNames[i] = _dirs[i].Name;
			
			_fileNames = new string[numFiles];
			for (int i = 0; i < numFiles; i++)
				_fileNames[i] = _files[i].Name;
		}
	}
	
	int getSelectedDrive(string path_)
	{
		// Throws if the path is empty.
		char c = path_[0];
		for(var i = 0; i < _drives.Length; i++)
		{
			string d = _drives[i];
			char c2 = d[0];
			if(c2 == c)
				return i;
		}
		return 0;
	}

}
