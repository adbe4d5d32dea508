/*
 * Drives a race while it is the top state. Start launches the track decoration and decal
 * coroutines, picks the game mode from the config and starts its obstacle coroutine. init then
 * spawns the car, hooks the camera and starts the song, after which Start pauses the song and
 * pushes the pre-roll state on top. While on top, each frame hands update and GUI work to the game
 * mode, and the song ending or Escape pushes the post-roll or pause state. Hits and misses are
 * forwarded to the game mode.
 */
using UnityEngine;

public class URStateIngame : URStateBasic
{
	
	public GameObject car;
	Quaternion defaultCameraRotation;
	Vector3 defaultCameraPosition;
	float time;
	int fps;
	int frames;
	
	public URStateIngame () { }
	
	void Start ()
	{
		StartCoroutine(TrackGenerator.instance().CreatePostDecoration());
		
		StartCoroutine(TrackGenerator.instance().CreateDecalMeshes());
		
		_name = "InGame";
		Screen.lockCursor = true;
		
		if (gameMode != null)
			gameMode = null;
		
		switch (URConfig.instance().game_mode) {
		case URConfig.GameMode.catch_all:
			gameMode = new URCatchAll ();
			break;
		case URConfig.GameMode.points:
			gameMode = new URPoints ();
			break;
		case URConfig.GameMode.hold_speed:
			gameMode = new URHoldSpeed ();
			break;
		default:
			Debug.Log ("Invalid GameMode. Resetting to \"Catch All\"");
			// Any other value falls back to URPoints.
			gameMode = new URPoints ();
			break;
		}
		
		StartCoroutine(gameMode.CreateObstacles ());
		init ();
		
		time = 0f;
		fps = 0;
		frames = 0;
		
		AudioPlayer audio  = GameObject.Find ("URMain").GetComponent<AudioPlayer>();
		// init has just started the song; it is paused here so playback waits under the pre-roll
		// state.
		if (audio.IsPlaying())
			audio.Pause();
		
		Debug.Log ("push preroll");
		URStateManager.instance().pushState(gameObject.AddComponent<URStatePreRoll>());
	}
	
	
	void Update ()
	{
		
		// Whenever another state covers this one, the car's particles are switched off each frame
		// and nothing else runs.
		if (URStateManager.instance().top() != this) {
			// Stop EmitOnlyIngame Particles, if found
			EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
			if (curPart != null)
				curPart.Toggle (false);
			return;
		}
		
		time += Time.deltaTime;
		// Counts frames over windows of about one second: 60 frames counted before time passes 1
		// gives fps 60, then both counters restart.
		if (time > 1) {
			time = 0;
			fps = frames;
			frames = 0;
		}
		frames++;
		
		gameMode.update();
	}
	
	void OnGUI ()
	{
		if (URStateManager.instance().top() != this)
			return;
		
		AudioPlayer audio = GameObject.Find ("URMain").GetComponent<AudioPlayer> ();
		if (audio.isFinished()) {
			Debug.Log ("ap finished");
			URStateManager.instance().pushState(gameObject.AddComponent<URStatePostRoll>());
			// Stop EmitOnlyIngame Particles, if found
			EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
			if (curPart != null)
				curPart.Toggle (false);
			return;
		}
		
		if (Event.current.keyCode == KeyCode.Escape && Event.current.type == EventType.KeyDown) {
			if (audio && audio.IsPlaying())
				audio.Pause();
			
			// Stop EmitOnlyIngame Particles, if found
			EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
			if (curPart != null)
				curPart.Toggle (false);
			
			URStateManager.instance().pushState(gameObject.AddComponent<URStatePause>());
		}
		
		GUI.skin = GUISkins.instance().defaultSmallSkin;
		gameMode.GUIFunction();

	}
	
	void init ()
	{
		// Runs only when this state is on top; otherwise no car is created.
		if (URStateManager.instance().top() != this) {
			return;
		}
		
		// instantiate car given in config
		car = (GameObject) Instantiate (Resources.Load ("prefabs/" + Globals.Instance.getVehicleNames()[URConfig.instance().car_index]));
		
		// Moves the spawned car 0.5 up and 50 back along world z from its prefab position.
		car.transform.position = car.transform.position + new Vector3(0.0f, 0.5f, -50f);
		
		EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
		if (curPart != null)
			curPart.Toggle (true);
		
		// The camera pose is saved before the follow script takes over, so finish can put it back.
		defaultCameraRotation = GameObject.Find("Main Camera").transform.rotation;
		defaultCameraPosition = GameObject.Find("Main Camera").transform.localPosition;
		
		//don't parent because it's bugged		
		
		GameObject mcGameObject = GameObject.Find("Main Camera");
		SmoothFollow mainCamera = mcGameObject.GetComponent<SmoothFollow>();
		mainCamera.Target = car.transform;
		
		AudioPlayer audio = GameObject.Find ("URMain").GetComponent<AudioPlayer> ();
		Debug.Log ("start audio");
		
		audio.Play();
	}
	
	public override void finish ()
	{
		// revert camera back to original 'behind from top' view
		GameObject.Find("Main Camera").transform.parent = null;
		// Detaches the camera and restores the pose saved in init before the car is destroyed and
		// the follow target cleared.
		GameObject.Find("Main Camera").transform.position = defaultCameraPosition;	
		GameObject.Find("Main Camera").transform.rotation = defaultCameraRotation;
		
		EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
		if (curPart != null)
			curPart.Toggle (false);
		if (car) {
			Destroy (car);
		}
		
		GameObject mcGameObject = GameObject.Find("Main Camera");
		SmoothFollow mainCamera = mcGameObject.GetComponent<SmoothFollow>();
		mainCamera.Target = null;
	}
	
	public override void resume ()
	{
		Screen.lockCursor = true;
		
		AudioPlayer audio;
		// Resumes the song only if it is paused, then turns the particles back on only when
		// playback is actually running.
		if ((audio = GameObject.Find ("URMain").GetComponent<AudioPlayer> ()) != null) {
			if (!audio.IsPlaying ())
				audio.Resume ();
			if (audio.IsPlaying ())
			{
				EmitOnlyIngame curPart = car.GetComponent<EmitOnlyIngame> ();
				if (curPart != null)
					curPart.Toggle (true);
			}
		}
	}
	
	public override void notifyHit(int type_)
	{
		// A red hit also turns on camera motion blur; every hit is passed on to the game mode.
		if(type_ == Obstacle.RED)
		{
			GameObject mcGameObject = GameObject.Find("Main Camera");
			MotionBlur motionblur = mcGameObject.GetComponent<MotionBlur>();
			motionblur.enabled = true;
		}
		gameMode.notifyHit(type_);
	}
	
	public override void notifyMiss(int type_)
	{
		gameMode.notifyMiss(type_);
	}
}
