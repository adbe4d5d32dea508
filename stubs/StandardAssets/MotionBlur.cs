// Stand-in for Unity's standard-assets motion blur image effect: a renderer's work, so nothing is
// drawn; it is only enabled or disabled.
using UnityEngine;

public class MotionBlur : ImageEffectBase {
}
