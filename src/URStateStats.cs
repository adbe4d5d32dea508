/*
 * Shows the results of the finished run and offers three buttons: repeat it, pick another song, or
 * return to the main menu. Start reads the stats from the in-game state on the URMain object and
 * pauses the audio. OnGUI draws only while this state is on top of the state stack. Each button
 * changes the stack through URStateManager.
 */
using UnityEngine;
using System.Threading;
using System;

public class URStateStats : URStateBasic
{
    private GameStats gs;
    private Vector2 statsScroll;
	private Texture2D brightGUIBackGround;
    public URStateStats()
    { 
    }

	void Start () 
	{
		_name = "Stats";
		Screen.lockCursor = false;

		//Get GameMode Stats
		URStateIngame urs;
		urs = GameObject.Find("URMain").GetComponent<URStateIngame>();
		if(urs == null)
		{
			Debug.Log("Ingame not found");
		}
		else
		{
			gs = urs.gameMode.stats;
		}

		//Init Vars
        statsScroll = Vector2.zero;

		// Control AudioPlayer 
		AudioPlayer ap = GameObject.Find("URMain").GetComponent<AudioPlayer>();
		// If the song is still running it is only paused. Otherwise it is rewound first and then
		// paused, leaving it at its start.
		if(ap.IsPlaying())
		{
			ap.Pause();
		}
		else
		{
			ap.Rewind();
			ap.Pause();
		}
		brightGUIBackGround = (Texture2D)Resources.Load("textures/bright_gui_background");
	}

	void Update () 
	{
     if(this != URStateManager.instance().top())	return;
	
    }
	void OnGUI()
	{
	if(this != URStateManager.instance().top())	return;
    GUI.skin = GUISkins.instance().defaultSkin;
    Thread.Sleep(10);
    GUI.skin = GUISkins.instance().defaultMediumSkin;
    Rect r = new Rect(100,150,Screen.width/2 + 20,500); //Main window for statistics
    Rect win_r = new Rect(0,0,Screen.width/2,600); //Scrollview size
    statsScroll = GUI.BeginScrollView(r,statsScroll, win_r); // Fill window with useful information
      
    // Get Gamestats from the GameMode file
    Rect r1 = new Rect(10,10,Screen.width/2,600);
    GUI.Box(r1,"Your Result");
    
    Rect r2 = new Rect(10,40,Screen.width/2,40);
    GUI.Label(r2,"Song: "+ URConfig.instance().file );
    
    Rect r3 = new Rect(10,80,Screen.width/2,40);
    GUI.Label(r3,"GameMode: "+ URConfig.instance().getGameModeName()  );
	// The seconds become an offset from DateTime's zero value so they can be formatted. For
	// example, 83.25 s shows as 01:23:25. Hours are not shown, so the minutes restart after 59.
	DateTime time = new DateTime();
	double ms = gs.time*1000;
	DateTime time2 = time.AddMilliseconds(ms);
    Rect r4 = new Rect(15,120,Screen.width/2,40);
    GUI.Label(r4,"Time: "+ time2.ToString("mm:ss:ff")  );
    
    // Total hits over the total block count, with red blocks included.
    int collectedBlocks = gs.greenHits+gs.blueHits+gs.redHits;
    Rect r5 = new Rect(10,160,Screen.width/2,40);
    GUI.Label(r5,"Collected Blocks: "+ collectedBlocks +" / "+gs.numBlocks );
    
    Rect r6 = new Rect(10,200,Screen.width/2,40);
    GUI.Label(r6,"Green Blocks: "+ gs.greenHits+" / "+gs.greenBlocks );
    
    Rect r7 = new Rect(10,240,Screen.width/2,40);
    GUI.Label(r7,"Blue Blocks: "+ gs.blueHits+" / "+gs.blueBlocks );
    
    Rect r8 = new Rect(10,280,Screen.width/2,40);
    GUI.Label(r8,"red Blocks: "+ gs.redHits+" / "+gs.redBlocks );
    
    // Calculate percent
	int x = URConfig.instance().difficulty_index+1;
    //a small style modification for the next label
    GUIStyle myBoxStyle = new GUIStyle();
    myBoxStyle.normal.textColor = new Color(0.0f,0.0f,1.0f);
    myBoxStyle.alignment = TextAnchor.MiddleCenter;
	myBoxStyle.normal.background = brightGUIBackGround;
    // Red blocks are left out here. With 30 green and 10 blue hits out of 40 and 20 blocks, this
    // gives 66.67.
    float percent = (float)(gs.greenHits+gs.blueHits)/(gs.blueBlocks+gs.greenBlocks)*100;
    
    Rect r9 = new Rect(10,350,Screen.width/2,40);
    // The factor is the difficulty index plus one, so index 2 shows X3 and turns 150 points into
    // 450.
    GUI.Label(r9,"Difficulty Factor: X"+x,myBoxStyle);

    Rect r10 = new Rect(10,400,Screen.width/2,40);
    GUI.Label(r10,"= Overall Points: "+ (x)*(gs.points),myBoxStyle  );
    
    Rect r11 = new Rect(10,450,Screen.width/2,40);
    GUI.Label(r11,"Percent: "+string.Format("{0:F2}",percent),myBoxStyle );
    
     GUI.EndScrollView();
   //Control Menu
	 GUI.skin = GUISkins.instance().defaultSkin;
	 Rect repeat_rect = new Rect(Screen.width-380,220,350,90);
		 if(GUI.Button(repeat_rect, "Repeat"))
		 { 
			 // Stats are reset, the blocks brought back and the results state is popped before the
			 // pre-roll state is pushed, so the new run starts clean and returns here.
			 gs.reset();
			 GameObject.Find("URMain").GetComponent<URStateIngame>().gameMode.Repeat();
			 URStateManager.instance().removeTop();
			 // The song is rewound and, if still running, paused, so the pre-roll begins from its
			 // start.
			 AudioPlayer ap = GameObject.Find("URMain").GetComponent<AudioPlayer>();
			 ap.Rewind();
			 if(ap.IsPlaying())
			 {
				ap.Pause();
			 }
			// Start new Game
			URStateManager.instance().pushState(gameObject.AddComponent<URStatePreRoll>());
		 }
	 
	 Rect select_rect = new Rect(Screen.width-380,320,350,90);
		 if(GUI.Button(select_rect, "Select Song"))
		 { 
			// To File Selection
			// So first to Main menu and afterwards to File Selection
				 	URStateManager.instance().BackToMainMenu();
					URStateManager.instance().pushState(gameObject.AddComponent<URStateFileSelection>());
					return;
		 }
	 
	 Rect main_rect = new Rect(Screen.width-380,420,350,90);
		 if(GUI.Button(main_rect, "Main Menu"))
		 { 
			 URStateManager.instance().BackToMainMenu();
			 return;
		 }
	}
}
