using UnityEngine;

/// <summary>
/// Shows a progress bar while TrackGenerator builds the track in a coroutine, then hands over to
/// the intro.
/// </summary>
public class URStateTrackGeneration : URStateBasic 
{
	private GameObject camera;
	private Vector3 originalCameraPos;
	
	public URStateTrackGeneration()
	{ 
	}
	
	void Start () 
	{
		_name = "Track Generation";
		Screen.lockCursor = true;

		//Load Song 
		AudioPlayer audioPlayer = GameObject.Find("URMain").GetComponent<AudioPlayer>();
		// The song is loaded before generation starts, alongside the analyzer data that supplies
		// the segment count.
		audioPlayer.Load(URConfig.instance().GetFullSongPath());

		// Load Song informations
		URConfig urConfig = URConfig.instance();
		AudioAnalyzer aa = AudioAnalyzer.Instance;
		
		//Start Generation
		TrackGenerator.instance().clear();
		
		camera = GameObject.Find("Main Camera");
		originalCameraPos = camera.transform.position;
		// The camera is pulled up and back to overlook the track as it is built; the start
		// position is kept for finish().
		camera.transform.position += new Vector3(0,10,-40);
		camera.transform.LookAt (Vector3.up*10);

        StartCoroutine(TrackGenerator.instance().Generate(aa.numOfSegments, urConfig.num_hquads, AudioAnalyzer.numOfLinesInSegment, urConfig.quad_width, urConfig.quad_length));
	}

	void Update () 
	{
		
     if(this != URStateManager.instance().top())	return;
    }
	
    void OnGUI()
	{ 
        if(this != URStateManager.instance().top())	return;
        GUI.skin = GUISkins.instance().defaultSkin;
		// The state pops itself once generation is ready; finish() then pushes the intro.
		if(TrackGenerator.instance().isReady)
		{
            // if generation process is finished, we can do next state
    		URStateManager.instance().removeTop();
			return;
		}

        Status status = TrackGenerator.instance().getStatus();
        GUIWidgets.ProgressBarCrop(Screen.width / 2, Screen.height / 2, status.percentage);
        GUI.skin = GUISkins.instance().defaultSkin;
        Rect trackGeneratingRLPos = new Rect(Screen.width / 2 - 60, Screen.height / 2 + 5, 440, 70);
        GUI.Label(trackGeneratingRLPos, "Generating Track");
        GUI.skin = GUISkins.instance().defaultMediumSkin;
    }

	public override void finish()
	{
		// The camera is placed relative to where it was before generation, not relative to the
		// overview position.
		camera.transform.position = originalCameraPos + new Vector3(0,15,-10);
		URStateManager.instance().pushState(gameObject.AddComponent<URStateIntro>());
	}
}
