/*
 * Spawns a text object from the PointsFlash prefab, sets its uniform scale, text and material
 * color, then adds Timed3DTextFadeOut, which moves it and later destroys it.
 */
using UnityEngine;

public class Dynamic3DText : MonoBehaviour {
	public static Color RED = new Color(1,0,0);
	public static Color GREEN = new Color(0,1,0);
	public static Color BLUE = new Color(0,0,1);
	
	public static void Create(string text_, float scale_, Color c_) {
		GameObject go = Instantiate(Resources.Load("prefabs/PointsFlash")) as GameObject;
		
		go.transform.localScale = new Vector3(scale_, scale_, scale_);
		
		TextMesh tm = go.GetComponent<TextMesh>();
		tm.text = text_;
		go.renderer.material.color = c_;
		
		go.AddComponent<Timed3DTextFadeOut>();
		
	}
}
