// Stand-in for the Blend Modes package (namespace BlendModes): the effect component keeps its blend mode
// and overlay colour; nothing is drawn here.
using UnityEngine;

namespace BlendModes
{
    public enum BlendMode
    {
        Normal, Darken, Multiply, ColorBurn, LinearBurn, DarkerColor, Lighten, Screen, ColorDodge, LinearDodge, LighterColor,
        Overlay, SoftLight, HardLight, VividLight, LinearLight, PinLight, HardMix, Difference, Exclusion, Subtract, Divide,
        Hue, Saturation, Color, Luminosity
    }

    public class BlendModeEffect : MonoBehaviour
    {
        [SerializeField] BlendMode blendMode;
        [SerializeField] Color overlayColor = Color.white;

        public BlendMode BlendMode { get => blendMode; set => blendMode = value; }
        public Color OverlayColor { get => overlayColor; set => overlayColor = value; }
    }
}
