/*
 * Camera rig that sits distance units behind its target, raised along the track normal at the
 * vehicle's lane position. It looks ahead twice that distance and slides sideways with the track's
 * curve angle at the current song buffer. Shake adds smoothed random jitter for shakeDuration
 * seconds, and scrolling in the InGame state adjusts height within 0 to 20.
 */
using System;
using System.Collections;
using UnityEngine;

public class SmoothFollow : MonoBehaviour
{
	public float distance = 25.0f;
	public float height = 13.0f;
	public float damping = 250.0f;
	public float elongation = 10.0f;
	public float sideSmoothing = 10.0f;
	public float heightSmoothing = 10.0f;
	public float shakeAmplitude = 1.0f;
	public float shakeDuration = 1.0f;
	public float shakeReactiveness = 1.0f;
	private Vector3 curShake = Vector3.zero;
	private bool isShaking = false;
	
	private float lastHeight = 0;
	private VehicleMover vehicleMover;
	
	private Transform target;
	public Transform Target {
		get { return target; }
		set { target = value;
			if (target != null) {
				// LateUpdate reads the lane position from this component, so the target must carry
				// a VehicleMover.
				vehicleMover = target.GetComponent<VehicleMover> ();
			}
		}
	}
	private float lastSideStep = 0;
	
	void Start ()
	{
		// Start clears the target, so Target must be assigned after Start has run.
		target = null;
	}
	
	void LateUpdate ()
	{					
		if (target == null) {
			 return;
		}
		
		// calc side step offset
		float stepOffset = TrackGenerator.instance ().GetCurveAngleAt (AudioPlayer.Instance.GetBufferPosition ());
		stepOffset *= elongation;
		// Eases toward the curve offset; with sideSmoothing 10 at 60 frames per second, about 17
		// percent of the gap closes each frame.
		float sideStep = Mathf.Lerp (lastSideStep, stepOffset, sideSmoothing * Time.deltaTime);
		
		Vector3 newPos = transform.position;
		Vector3 pos = target.transform.position - (target.transform.forward * distance);
		pos += TrackGenerator.instance().getNormalAt(vehicleMover.pos, vehicleMover.xPos) * height;
		
		newPos = pos;

		transform.position = newPos;
		
		Vector3 lookAt = target.position + target.forward * distance*2;
		// Aiming first makes transform.right match the new view before the side step. Aiming again
		// after the shift keeps the look point centered.
		transform.LookAt (lookAt);
		transform.position += transform.right * sideStep;
		transform.LookAt (lookAt);
		
		lastSideStep = sideStep;
		
		if (isShaking) {
			Vector3 randomShake = ((UnityEngine.Random.insideUnitSphere) * shakeAmplitude);
			curShake = Vector3.Lerp(curShake, randomShake, Time.deltaTime*shakeReactiveness);
			transform.Translate (curShake);
		}
	}
	
	void OnGUI(){
		if (Event.current.type == EventType.ScrollWheel 
				&& URStateManager.instance().top()._name == "InGame") {
			height += 10 * Input.GetAxis ("Mouse ScrollWheel");
		}
		if (height > 20) {
			height = 20;
			
		}
		if (height < 0) {
			height = 0;
		}
	}
	
	public void Shake ()
	{
		isShaking = true;		
		// Overlapping calls each start a timer, and the first one to finish ends the shake.
		StartCoroutine (ShakeRoutine (shakeDuration));
	}
	
	IEnumerator ShakeRoutine (float s) // s = seconds
	{
		yield return new WaitForSeconds (s);
		isShaking = false;
	}
}
