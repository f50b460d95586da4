// Stand-in for Colorful's image effects: components holding their settings; nothing is drawn.
using UnityEngine;

namespace Colorful
{
    public class BrightnessContrastGamma : MonoBehaviour { public float Gamma = 1f; }
    public class ContrastVignette : MonoBehaviour { public Vector2 Center = new Vector2(0.5f, 0.5f); public float Sharpness, Darkness, Contrast; }
    public class VintageFast : MonoBehaviour { public float Amount; }
}
