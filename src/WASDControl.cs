/*
 * Moves the object along its own forward and right axes from the vertical and horizontal input
 * axes, at _speed units per second.
 */
using UnityEngine;

[RequireComponent (typeof(CharacterController))]
class WASDControl : MonoBehaviour
{
    private Vector3 moveDirection = Vector3.zero;
    public float _speed = 0f;
    
	void Start ()
    {
		moveDirection = Vector3.zero;
    }

    void Update() 
	{
		moveDirection = ((transform.forward * Input.GetAxis("Vertical")) 
				+ (transform.right * Input.GetAxis("Horizontal")));
		// _speed starts at 0, so nothing moves until it is set.
		moveDirection *= _speed;
		transform.position += moveDirection* Time.deltaTime;
    }

	

}
