/*
 * Plays the roll-out after a game: each frame the car advances one track line along its lane,
 * bobbing on the wave, until the last line, then glides over _countDownTime seconds to a resting
 * point past the track end while its up axis levels to world up. When the timer is done it removes
 * itself, and its finish pushes the stats screen.
 */
using UnityEngine;

public class URStatePostRoll : URStateBasic
{
	private float _countDownTime = 1f;
	private float _timer;

	private GameObject car;

	private Vector3 carCurrentPosition;
	private Vector3 carTargetPosition;

	private int currentLineInTrack;
	private int numLinesInTrack;

	// Use this for initialization
	void Start () 
	{
		Screen.lockCursor = true;

		_name = "PostRoll";
		_timer = 0;
		//get the car
		GameObject main = GameObject.Find("URMain");
		URStateIngame state = main.GetComponent<URStateIngame>();
		car = state.car;
		VehicleMover mover = car.GetComponent<VehicleMover>();

		// Line count is segments times vertical quads; with 10 and 20 it is 200, so the car rolls
		// until index 199.
		numLinesInTrack = TrackGenerator.instance()._numSegments * 
						  TrackGenerator.instance()._numVQuads;

		currentLineInTrack = mover.pos;

		carTargetPosition = TrackGenerator.instance().GetLastPosInTrack() + TrackGenerator.instance().GetLastForwardInTrack() + new Vector3(1, 1.5f, 20f);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (this != URStateManager.instance().top())
                return;

		VehicleMover mover = car.GetComponent<VehicleMover>();
		//update waves
        mover.waveTime += Time.deltaTime * mover.waveLength;
        if (mover.waveTime >= 1.0f)
        {
            mover.waveTime = 0;
        }

		//first let the car roll from where it was 
		if(currentLineInTrack < numLinesInTrack - 1)
		{
			
			currentLineInTrack++;

			carCurrentPosition = TrackGenerator.instance().getPosAt(currentLineInTrack, mover.xPos) + (mover.height * TrackGenerator.instance().getNormalAt(currentLineInTrack, mover.xPos));
			carCurrentPosition += TrackGenerator.instance().getNormalAt(currentLineInTrack, mover.xPos) * (Mathf.Sin(mover.waveTime * 360 * Mathf.Deg2Rad) * mover.waveAmplitude);
			car.transform.position = carCurrentPosition;
			//calculate rotation
			car.transform.up = Vector3.Lerp(car.transform.up,
				Vector3.up, currentLineInTrack / (float)numLinesInTrack);
			car.transform.forward = -TrackGenerator.instance().getForwardAt(currentLineInTrack);
		}
		//then let it roll to a "level" resting position
		else
		{
			// _timer only grows here, so the glide starts from the last rolled position; at 0.5 s
			// of a 1 s countdown the car is halfway to the target.
			_timer += Time.deltaTime;
			Vector3 nextPos = Vector3.Lerp(carCurrentPosition, carTargetPosition, _timer / _countDownTime);
			car.transform.position = nextPos + TrackGenerator.instance().getNormalAt(currentLineInTrack, mover.xPos) * (Mathf.Sin(mover.waveTime * 360 * Mathf.Deg2Rad) * mover.waveAmplitude);
			car.transform.up = Vector3.Lerp(car.transform.up,
				Vector3.up, _timer / _countDownTime);
		}

		if (_timer >= _countDownTime)
			URStateManager.instance().removeTop();
	}

	void OnGUI()
	{
		if (this != URStateManager.instance().top())
                return;
	}

	public override void finish()
	{
		URStateManager.instance().pushState(gameObject.AddComponent<URStateStats>());
	}
}
