/*
 * Each frame places the vehicle on the track at the song's current buffer and at a lateral lane
 * value xPos from 0 to 1. It is steered by the wiring sensors if that tracker was running at
 * Start, and otherwise by the horizontal axis or the mouse. xPos drifts back toward the center,
 * the vehicle bobs along the track normal, and it rolls with the curve and the steering.
 */
using UnityEngine;
public class VehicleMover : MonoBehaviour
{
	
	public float rotSpeed = 45.0f;
	public float rollAmount = 45.0f;
	public float sensorMultiplier = 4.0f;
	public float height = 1.5f;
	public float rollSmoothing = 10;
	public int pos = 0;
	// 0 = Left, 1 = Right, 0.5 = Center
	public float xPos = 0.5f;
	public float reactiveness = 2;
	// How fast the vehicle attenuates towards zero
	public float waveLength = .75f;
	// lower is shorter
	public float waveAmplitude = 1f;
	public float waveTime;
	public float lastRoll;
	public float xVelocity;
	public float gravity = 0.1f;
	WiringTracker wt;
	bool skateControl = false;
	
	// Use this for initialization
	void Start ()
	{
		if (WiringTracker.Instance != null && WiringTracker.Instance.isRunning) {
			wt = WiringTracker.Instance;
			skateControl = true;
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
		// Take care of position
		AudioPlayer ap = GameObject.Find ("URMain").GetComponent<AudioPlayer> ();
		// Outside playback, movement continues only in the PreRoll state.
		if ((!ap.IsPlaying()) && (URStateManager.instance().top()._name != "PreRoll")) {
			return;
		}
		
		float inputX = 0;
		
		if (skateControl) {
			// The sensor difference sets the direction; for example, sensor0 at 0 and sensor1 at
			// 512 give 0.5 before scaling.
			inputX = (-wt.sensor0 + wt.sensor1) / 1024f;
			inputX *= Time.deltaTime;
			inputX *= URConfig.instance ().mouse_sensitivity;
			inputX *= sensorMultiplier;
		} else {
			if (Input.GetAxis("Horizontal") != 0) {
				inputX = Input.GetAxis ("Horizontal") * Time.deltaTime * URConfig.instance().mouse_sensitivity;
			} else {
				inputX = Input.GetAxis ("Mouse X") * Time.deltaTime * URConfig.instance ().mouse_sensitivity;
			}
			
		}
		// Holding a horizontal key applies the input at once; otherwise the velocity eases toward
		// it at a rate set by reactiveness.
		if (Input.GetButton ("Horizontal")) {
			xVelocity = inputX;
		} else {
			xVelocity = Mathf.Lerp (xVelocity, inputX, Time.deltaTime * reactiveness);
		}
		xPos += xVelocity;
		
		if (xPos > 1f)
			xPos = 1f;
		if (xPos < 0f)
			xPos = 0f;
		// if xpos > 0.5f, normalize it to 0.5f
		if (xPos > 0.5f) {
			// Pulls xPos toward the 0.5 center at gravity units per second. With the default 0.1,
			// a fully left position takes about five seconds to return if there is no input.
			xPos -= Time.deltaTime * gravity;
		}

		if (xPos < 0.5f) {
			xPos += Time.deltaTime * gravity;
		}
		
		
		pos = ap.GetBufferPosition ();

		Vector3 normal = TrackGenerator.instance().getNormalAt(pos,xPos);
		if (ap.IsPlaying()) {
			transform.position = TrackGenerator.instance ().getPosAt (pos, xPos) + height * normal;
		} else {
			// Outside playback, only the track's x is taken over.
			transform.position = new Vector3 (TrackGenerator.instance ().getPosAt (pos, xPos).x, transform.position.y, transform.position.z);
		}
		
		Quaternion rotation = Quaternion.LookRotation (TrackGenerator.instance().getForwardAt(pos,xPos),normal);
		transform.rotation = rotation;
		waveTime += Time.deltaTime * waveLength;
		// waveTime advances waveLength per second and wraps at 1, so with 0.75 one bob lasts about
		// 1.33 seconds.
		if (waveTime >= 1.0f)
			waveTime = 0.0f;
		Vector3 nWavePos = transform.position + normal * (Mathf.Sin (waveTime * 360 * Mathf.Deg2Rad) * waveAmplitude);
		transform.position = nWavePos;
		
		float roll = TrackGenerator.instance ().GetCurveAngleAt (pos) * rollAmount;
		roll += rotSpeed * (-xVelocity);
	
		// The roll is the curve angle times rollAmount plus the steering term, clamped to ±90
		// degrees before easing from the previous roll.
		roll = Mathf.Clamp(roll,-90,90);
		float rollFactor = Mathf.LerpAngle (lastRoll, roll, Time.deltaTime * rollSmoothing);
		lastRoll = rollFactor;
		// Rotate works in local space by default, so the roll turns around the vehicle's own
		// forward axis after the track rotation has been set.
		transform.Rotate (Vector3.forward, rollFactor);
		
	}
	
}
