/*
 * Each physics step while audio plays, moves the particle animator's colour keys toward colours
 * built from spectrum bands at the player's buffer position. The spectrum is taken once from the
 * analyzer and used without normalising.
 */
using UnityEngine;

public class VisuParticles : MonoBehaviour
{
    public float reactiveness = 1f;

    private float[][] spectrum = null;
    private ParticleAnimator animator = null;

    void Start()
    {
        animator = GetComponent<ParticleAnimator>();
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
        }


        int pos = AudioPlayer.Instance.GetBufferPosition();

        Color[] colors = new Color[5];
        // The lerp factor is Time.deltaTime times reactiveness, so at a 0.02 step and reactiveness
        // 1 a key moves 2% of the way. Keys 0 and 3 use bands 0-2, key 1 bands 1-3 and key 2 bands
        // 2-4, so five bands are needed.
        colors[0] = Color.Lerp(animator.colorAnimation[0], new Color(spectrum[0][pos], spectrum[1][pos], spectrum[2][pos]), Time.deltaTime * reactiveness);
        colors[1] = Color.Lerp(animator.colorAnimation[1], new Color(spectrum[1][pos], spectrum[2][pos], spectrum[3][pos]), Time.deltaTime * reactiveness);
        colors[2] = Color.Lerp(animator.colorAnimation[2], new Color(spectrum[2][pos], spectrum[3][pos], spectrum[4][pos]), Time.deltaTime * reactiveness);
        colors[3] = Color.Lerp(animator.colorAnimation[3], new Color(spectrum[0][pos], spectrum[1][pos], spectrum[2][pos]), Time.deltaTime * reactiveness);
        
        animator.colorAnimation = colors;
	}
}
