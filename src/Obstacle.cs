/*
 * Acts as one track block: it takes its color from its clone name and adds itself to the shared
 * obstacle list. While audio playback is within animationDistance of its index, its child light is
 * on and it bobs along its up vector while spinning. On trigger entry it reports its color to the
 * state manager, spawns an explosion and plays its sound. It then drifts back and up for
 * maxAnimationTime before snapping back to its starting pose.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour {
	public const int GREEN = 0;
	public const int BLUE  = 1;
	public const int RED   = 2;

	public int type; //is set in Start()
	public int index;

	private bool animationRunning = false;
	
	private Vector3 originalPosition;
	private Vector3 originalNormal;
	private Vector3 originalForward;

	private float animationTime = 0;

	public string explosionName  = "prefabs/obstacles/explosion2";

	public int animationDistance = 150;
	public float maxAnimationTime = 1.0f;
	public static float animationSpeed=300.0F;

	//Y animation
	private Vector3 yOffset;
	public float maxYOffset = 1.0f;
	
	//rotation
	public float rotationAngle;
	public float rotationDirection;
	
	//vertical movement
	public float deltaYOffset;
	
	public float rotationSpeed;

	private AudioPlayer ap;
	private Light light; 

	void Start () {
		// A name matching none of these cases leaves type as it was, which is GREEN's 0 unless set
		// in the inspector.
		switch(name){
		case ("ObstacleGreen(Clone)"):
			type = GREEN;
			break;
		case ("ObstacleBlue(Clone)"):
			type = BLUE;
			break;
		case ("ObstacleRed(Clone)"):
			type = RED;
			break;
		}

		// The starting pose is captured once here and restored when each hit animation ends.
		originalPosition = transform.localPosition;
		originalNormal 	 = transform.up;
		originalForward  = transform.forward;

		TrackGenerator._obstacles.Add( this);
		// The bob starts at a random point between zero and maxYOffset along the up vector, and it
		// moves up or down first at random.
		yOffset = Random.value * maxYOffset * originalNormal;
		deltaYOffset = (Random.value > 0.5f ? 0.8f: -0.8f);

		rotationAngle = Random.value*360;
		rotationDirection = (Random.value > 0.5f ? 1:-1);

		rotationSpeed = Random.value*100.0F;

		ap = GameObject.Find("URMain").GetComponent<AudioPlayer>();

		light = gameObject.GetComponentInChildren<Light>();
		light.enabled = false;
	}

	void FixedUpdate () {
		if(animationRunning) {
			HitAnimation();
			return;
		}

		// The block is active only near playback. For index 1000 and animationDistance 150,
		// the buffer position must lie strictly between 850 and 1150.
		if( Mathf.Abs(ap.GetBufferPosition() - index ) < animationDistance ){
			light.enabled = true;
			//Wiggle
			if(yOffset.magnitude > (originalNormal * maxYOffset).magnitude) {
				deltaYOffset = deltaYOffset * -1;
			}
			yOffset +=  deltaYOffset * originalNormal * Time.deltaTime;
			transform.localPosition = originalPosition + yOffset;

			//Torque
			rotationAngle += rotationSpeed*Time.deltaTime;
			// rotationSpeed is never negative, so the angle only grows and resets to 0 once it
			// passes 360.
			if(( rotationAngle > 360) || (rotationAngle < 0)){
				rotationAngle = 0;
			}
			// Multiplying the axis by rotationDirection (1 or -1) picks the spin sense for each
			// block at random.
			Quaternion q = Quaternion.AngleAxis(rotationAngle,rotationDirection*originalNormal);
			transform.localRotation = q;
		}else{
			light.enabled = false;
		}
	}

	void OnTriggerEnter(Collider other) {
		// This guard ignores further contacts while the hit animation plays, so each hit is
		// reported only once.
		if(!animationRunning) {
			URStateManager.instance().notifyHit(type);
			GameObject explosion = (GameObject)Instantiate(Resources.Load(explosionName));
			explosion.transform.parent = transform;
			explosion.transform.position = transform.localPosition;

			audio.Play();


			//animation
			if(type==RED) {
				Camera.mainCamera.GetComponent<SmoothFollow>().Shake();
			}
			animationTime = 0;
			animationRunning = true;
		}
	}
	
	private void HitAnimation() {
		if(animationTime < maxAnimationTime) {
			Vector3 newPosition = transform.position;
			// With animationSpeed 300, the block moves 150 units per second backward along its
			// original forward and 90 per second along its normal. Over the default 1-second
			// animation that is about 150 back and 90 up.
			newPosition +=  (-animationSpeed/2 * originalForward * Time.deltaTime) +  originalNormal * Time.deltaTime * 0.3f*animationSpeed;
			transform.position = newPosition;
			
			animationTime += Time.deltaTime;
		} else  {
			// After the time runs out, the flag clears so FixedUpdate returns to the proximity
			// animation.
			animationRunning = false;
			transform.position = originalPosition;
			transform.up = originalNormal;
			transform.forward = originalForward;
			
			animationTime = 0;
		}
	}

	int getType() {
		return type;
	}

	public void setVolume(float volume_){
		audio.volume = volume_;
	}
}
