using UnityEngine;

/// <summary>
/// Countdown before a race; the car moves from spawn to start while the timer runs.
/// </summary>
public class URStatePreRoll:URStateBasic
{
	private float _countDownTime = 3f;
	private float _timer;

	private GameObject car;

	private Vector3 carSpawnPosition;
	private Vector3 carStartPosition;

	/// <summary>
	/// The car glides from where it stands to where VehicleMover puts it at buffer 0 in the middle of
	/// the track.
	/// </summary>
	void Start()
	{
		_name = "PreRoll";
		_timer = 0;
		car = GameObject.Find("URMain").GetComponent<URStateIngame>().car;
		carSpawnPosition = car.transform.position;
		float height = car.GetComponent<VehicleMover>().height;
		carStartPosition = TrackGenerator.instance().getPosAt(0, 0.5f) + height * TrackGenerator.instance().getNormalAt(0, 0.5f);
	}

	// Update is called once per frame
	void Update () 
	{
		if (this != URStateManager.instance().top())
		    return;

		_timer += Time.deltaTime;
		// Uses one second less than the countdown, so the car reaches its start after 2 of 3
		// seconds and Lerp clamps it there.
		car.transform.position = Vector3.Lerp(carSpawnPosition, carStartPosition, _timer / (_countDownTime - 1f));
		
	}

	void OnGUI()
	{
		if (this != URStateManager.instance().top())
		    return;

		GUI.skin = GUISkins.instance().defaultSkin;
 	
		//center the number in the center of the screen
		Rect countDownPosition = new Rect((Screen.width / 2) - 125, (Screen.height / 2) - 45, 250, 90);
		GUI.Label(countDownPosition, string.Format("{0:F1}", 
													(_countDownTime - _timer)));
		
		// Popping here makes finish resume the state below, which begins the race.
		if(_timer >= _countDownTime)
			URStateManager.instance().removeTop();
		
	}

	public override void finish()
	{
		URStateManager.instance().top().resume();
        Debug.Log("preroll finished");
	}
}
