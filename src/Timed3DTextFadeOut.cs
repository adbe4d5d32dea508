/*
 * Parents the object to the camera named "Main Camera" and places it at pos. Then each frame it
 * resets its local rotation, drifts it forward and upward at half the forward rate, and destroys
 * it once timeOut seconds have passed.
 */
using UnityEngine;

public class Timed3DTextFadeOut : MonoBehaviour {
	
	public float timeOut = 1.0f;
	public Vector3 pos = new Vector3(0,0,0);
	float deltaTime = 0.0f;
	
	public float speed = 1.0f;
	
	// Use this for initialization
	void Start () {
		deltaTime = 0.0f;
		
		GameObject cam = GameObject.Find("Main Camera");
		
		
		transform.parent = cam.transform;
		transform.localRotation = Quaternion.identity;
		transform.localPosition = pos;
		
	}
	
	// Update is called once per frame
	void Update () {
		
		transform.localRotation = Quaternion.identity;

		deltaTime += Time.deltaTime;
		
		pos += Time.deltaTime * (Vector3.forward * speed + Vector3.up * speed/2);
		
		
		transform.localPosition = pos;
		
		if(deltaTime > timeOut) {
			DestroyObject(gameObject);
		}
	}
}
