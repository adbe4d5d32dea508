/*
 * Shows a skip hint over the intro and counts time; after five seconds, or on Escape, the state
 * removes itself. finish then resets the track group's scale and position, applies the track
 * material and pushes the in-game state.
 */
using UnityEngine;

// Start the intro screen
public class URStateIntro : URStateBasic
{
	const float INTROTIME = 5f;	//in seconds
	float deltaTime;
	
	int step;
	
	public URStateIntro () { }
	
	void Start ()
	{
		_name = "Intro";
		Screen.lockCursor = true;
		step = 0;
		deltaTime = 0;
	}
	
	void Update ()
	{
		if (URStateManager.instance().top() != this)
			return;
		deltaTime  += Time.deltaTime;
		
		// Once more than INTROTIME has passed, step becomes 1 and animate removes this state in
		// the same Update.
		if (deltaTime > INTROTIME) {
			step++;
			deltaTime = 0f;
		
		}
			
		animate ();
	}
	
	void OnGUI ()
	{		
		if (URStateManager.instance().top() != this)
			return;
		
		
		if (Event.current.keyCode == KeyCode.Escape && Event.current.type == EventType.KeyDown)
			URStateManager.instance().removeTop();
		
		GUI.skin = GUISkins.instance().defaultMediumSkin;
		Rect rRect = new Rect(50.0f,50.0f, 350.0f, 90.0f);
		GUI.Label(rRect, "Press \"ESC\" to skip Intro");
	}
	
	void animate ()
	{
		// Step 0 does nothing yet; only step 1 acts.
		switch (step) {
		case 0:
			// start animation ...
			break;
		case 1:
			// we are done
			URStateManager.instance().removeTop();
			break;
		}
	}

	override public void finish ()
	{
		Debug.Log("intro done");
		
		TrackGenerator.instance()._group.transform.localScale = new Vector3(1, 1, 1);
		TrackGenerator.instance()._group.transform.position = Vector3.zero;
		
		
		TrackGenerator.instance().setMaterial((Material) Resources.Load("materials/"+Globals.Instance.TRACK_MATERIAL));
		
		URStateManager.instance().pushState(gameObject.AddComponent<URStateIngame>());
	}
}
