/*
 * Fills a texture with one solid colour each physics step while audio plays. The first such step
 * takes the analyzer's spectrum and divides each band by its largest value. Every step then reads
 * bands 0, 1 and 2 at the player's buffer position as red, green and blue.
 */
using UnityEngine;

public class VisuAura : MonoBehaviour
{
    /// <summary>
    /// Every pixel gets the same colour, so the 2x2 size only sets how many pixels are written.
    /// </summary>
    private Texture2D tex = new Texture2D(2, 2);
    private float[][] spectrum = null;

    void Start()
    {
    }

	void FixedUpdate ()
	{
        if (!AudioPlayer.Instance.IsPlaying())
        {
            return;
        }

        if (spectrum == null)
        {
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

                for (int j = 0; j < spectrum[i].Length; j++)
                {
                    spectrum[i][j] /= max;
                }
            }
        }
        
        int pos = AudioPlayer.Instance.GetBufferPosition();
        // The spectrum needs at least three bands, and pos must fall inside each of them.
        Color c = new Color(spectrum[0][pos], spectrum[1][pos], spectrum[2][pos], 1f);

        Color[] pixels = tex.GetPixels();

        for(int i = 0; i < pixels.Length; i ++)
        {
            pixels[i] = c;
        }
        tex.SetPixels(pixels);
        tex.Apply();

        renderer.material.mainTexture = tex;
	}
}
