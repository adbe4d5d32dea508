using UnityEngine;

/// <summary>
/// Unity adds a ParticleEmitter when this component is attached, but the emitter field must still
/// be assigned.
/// </summary>
[RequireComponent (typeof(ParticleEmitter))]
public class EmitOnlyIngame : MonoBehaviour {
	
	public ParticleEmitter emitter;
	
	// Use this for initialization
	void Start () {
		// Emission starts off until Toggle(true) is called.
		emitter.emit = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void Toggle(bool emit_){
		emitter.emit = emit_;
	}
}
