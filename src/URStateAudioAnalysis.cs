/*
 * Runs the beat analysis of the chosen song and shows its progress. Once the analyzer stops
 * running the state removes itself, and finish marks the analyzer ready and pushes the track
 * generation state.
 */
using UnityEngine;

// Initialize and start audioanalyze engine
public class URStateAudioAnalysis : URStateBasic
{
	
	public URStateAudioAnalysis () { }
	
	void Start ()
	{
		_name = "Audio Analysis";
		Screen.lockCursor = true;
		
		Debug.Log("Starting Audio Analysis");
		
		AudioAnalyzer analyzer = AudioAnalyzer.Instance;
		string path = URConfig.instance().GetFullSongPath();
		// Sensitivity is inverted before it is passed on, so 0.8 in the config becomes 0.2.
		analyzer.Analyze(path, 1 - URConfig.instance().analyzer_sensitivity); //analyze beat
	}
	
	void Update ()
	{
		if (URStateManager.instance().top() != this)
			return;
	}
	
	void OnGUI()
	{
		if (URStateManager.instance().top() != this)
			return;
		
		AudioAnalyzer analyzer = AudioAnalyzer.Instance;
		if(analyzer.isRunning)
		{			
			Status status = analyzer.GetStatus();
			
			GUIWidgets.ProgressBarCrop(Screen.width/2, Screen.height/2, status.percentage);
			
			//compute center of progress bar
			GUI.skin = GUISkins.instance().defaultSkin;
			Rect rRect = new Rect(Screen.width/2-55, Screen.height/2+5, 440, 70);
			GUI.Label(rRect, "Analyzing Audio");
			GUI.skin = GUISkins.instance().defaultMediumSkin;
		}
		else
		{
			// Checked on every GUI call, so the state leaves as soon as isRunning turns false.
			URStateManager.instance().removeTop();
		}
	}
	
	override public void finish ()
	{
		AudioAnalyzer.Instance.isReady = true;
		AudioAnalyzer.Instance.isRunning = false;
		URStateManager.instance().pushState(gameObject.AddComponent<URStateTrackGeneration>());
	}
}
