using UnityEngine;

[RequireComponent (typeof (Camera))]
[AddComponentMenu ("")]
public class ImageEffectBase : MonoBehaviour {
	public Shader	shader;

	Material m_Material;

	// Called when start
	protected void Start () {
		// Disable the image effect if the shader can't
		// run on the users graphics card
		if (!SystemInfo.supportsImageEffects) {
			enabled = false;
			return;
		}
	
		// The effect turns itself off when the shader cannot run here.
		if (!shader.isSupported) {
			enabled = false;
		}
	}

	protected Material material {
	    get {
	        // The material is created on first use, hidden and never saved. OnDisable destroys it,
	        // and the next access creates it again.
	        if (m_Material == null) {
	            m_Material = new Material (shader);
	            m_Material.hideFlags = HideFlags.HideAndDontSave;
	        }
	        return m_Material;
	    }
	}
    // On disable, clean up the created material
	protected void OnDisable () {
		if (m_Material)
			DestroyImmediate (m_Material);
	}  
}
