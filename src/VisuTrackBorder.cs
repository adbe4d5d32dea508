/*
 * Draws the same mirrored bar graph onto an assigned material, but leaves loading and playback to
 * other code. It normalises the spectrum whenever the analyzer reports a finished analysis whose
 * Spectrum is a different array from the one it holds.
 */
using UnityEngine;

public class VisuTrackBorder : MonoBehaviour
{
	public int texSize = 36;
	public Color[] colors = new Color[] {Color.blue, Color.cyan, Color.green, Color.magenta, Color.magenta ,Color.red};
	
	public Material material;
	
	private Texture2D tex;
	private float[][] spectrum = null;
	private int colorWidth = 0;
	
	
	void Start()
	{
		tex = new Texture2D(texSize, texSize);
		// With 36 pixels and six colours, colorWidth is exactly 6 and there is no remainder.
		colorWidth = tex.width / colors.Length;
		if(tex.width % colors.Length != 0) colorWidth++;
	}
	
	void FixedUpdate(){
		// Normalised once per analysis, when it is ready.
		if(spectrum != AudioAnalyzer.Instance.Spectrum && AudioAnalyzer.Instance.isReady && !AudioAnalyzer.Instance.isRunning){
			// The comparison is by reference, not by contents.
			GetSpectrum ();
		}
		
		if(AudioPlayer.Instance.IsReady && AudioPlayer.Instance.IsPlaying())
		{
			int pos = AudioPlayer.Instance.GetBufferPosition();
			// Positions past the analysed data draw nothing, so the texture keeps its last
			// picture.
			if(pos >= spectrum[0].Length) return;
			
			int[] values = new int[colors.Length];
			for(int i = 0; i < spectrum.Length; i ++){
				values[i] = (int)(spectrum[i][pos] * texSize);
			}
			
			for(int h = 0; h < tex.height; h++){
				for(int w = 0; w < tex.width; w++){
					int currentInstrument = w / colorWidth;
					currentInstrument = colors.Length - 1 - currentInstrument;
					
					Color c = Color.clear;
					if(h >= texSize - values[currentInstrument]) c = colors[currentInstrument];
					tex.SetPixel(w, h, c);
				}
			}
			tex.Apply();
			
			// This writes to the material field set in the inspector, not to a renderer's
			// material.
			material.mainTexture = tex;
		}
	}
	
	
	/// <summary>
	/// Divides each band by its largest value, so a band with a positive peak ends with that peak
	/// at 1. Bands whose peak is 0 or below are skipped.
	/// </summary>
	private void GetSpectrum(){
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
			
			// A band of all zeros stays at 0.
			if (max == 0) continue;
			for (int j = 0; j < spectrum[i].Length; j++)
			{
				spectrum[i][j] /= max;
			}
		}
	}
}
