/*
 * Starts analysing the file at path. When the analysis is ready, it loads and plays the file
 * through the player. Each physics step it then draws a bar graph into a texture, with one column
 * per colour. Each column's filled height is that band's normalised level at the current buffer
 * position.
 */
using UnityEngine;

public class VisuTest : MonoBehaviour
{
	public string path = "Assets/Audio/test.mp3";
	public int texSize = 32;
	public Color[] colors = new Color[] {Color.red, Color.green, Color.blue, Color.magenta, Color.yellow, Color.cyan};
	
	private Texture2D tex;
	private float[][] spectrum = null;
	private int colorWidth = 0;
	
	
	void Start()
	{
		tex = new Texture2D(texSize, texSize);
		Debug.Log ("start analyzing");
		AudioAnalyzer.Instance.Analyze(path, 0.5f);
		
		// The column width is rounded up. With texSize 32 and six colours, 32/6 leaves a
		// remainder, so colorWidth is 6 and the last column is only 2 pixels wide.
		colorWidth = tex.width / colors.Length;
		if(tex.width % colors.Length != 0) colorWidth++;
	}
	
	
	void FixedUpdate ()
	{
		// This runs only while the analysis is done and the player is not yet ready. It loads the
		// file and divides each band by its peak.
		if(AudioAnalyzer.Instance.isReady && !AudioPlayer.Instance.IsReady){
			Debug.Log ("try playing");
			AudioPlayer.Instance.Load(path);
			
			spectrum = AudioAnalyzer.Instance.Spectrum;
			
			for (int i = 0; i < spectrum.Length; i++)
			{
				float max = 0; // Maxvalue will be the highest point in the array
				for (int j = 0; j < spectrum[i].Length; j++)
				{
					if (spectrum[i][j] > max)
					{
						max = spectrum[i][j];
					}
				}
				
				// A silent band stays at 0.
				if (max == 0) continue;
				for (int j = 0; j < spectrum[i].Length; j++)
				{
					spectrum[i][j] /= max;
				}
			}
		}
		
		if(AudioPlayer.Instance.IsReady && !AudioPlayer.Instance.IsPlaying()) AudioPlayer.Instance.Play();		
		if(AudioPlayer.Instance.IsReady && AudioPlayer.Instance.IsPlaying()){
			int pos = AudioPlayer.Instance.GetBufferPosition();
			// Nothing to draw once playback passes the analysed data.
			if(pos >= spectrum[0].Length) return;
			
			int[] values  =new int[colors.Length];
			for(int i = 0; i < spectrum.Length; i ++){
				// A level of 0.5 with texSize 32 gives a bar 16 pixels high.
				values[i] = (int)(spectrum[i][pos] * texSize);
			}
			
			for(int h = 0; h < tex.height; h++){
				for(int w = 0; w < tex.width; w++){
					int currentInstrument = w / colorWidth;
					// Columns are mirrored. With colorWidth 6, w = 0 falls in column 0, which is
					// drawn in the last colour, index 5.
					currentInstrument = colors.Length - 1 - currentInstrument;
					
					Color c = Color.clear;
					// Rows texSize - value and up are filled. A value of 16 fills rows 16 to 31,
					// and the other pixels are cleared.
					if(h >= texSize - values[currentInstrument]) c = colors[currentInstrument];
					tex.SetPixel(w, h, c);
				}
			}
			tex.Apply();
			
			// Setting sharedMaterial changes the material asset for every renderer that uses it.
			renderer.sharedMaterial.mainTexture = tex;
		}
	}
}
