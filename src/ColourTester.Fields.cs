/*
 * Inspector-set fields of ColourTester: image arrays under an Overlays header, then settings whose
 * three amounts are inspector sliders limited to 0–1.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class ColourTester
{
  [Header("Overlays")]
  public Image[] WhiteOverlays;
  public Image[] MultiplyOverlays;
  public Image[] BlendModes;
  public Image[] BackgroundSprites;

  [Header("Settings")]
  public bool LockBlend;
  [Range(0, 1)] public float WhiteOverlayAmount;
  [Range(0, 1)] public float MultiplyAmount;
  [Range(0, 1)] public float ColorBlendAmount;
  public Sprite backgroundSprite;
  /// <summary>
  /// global:: is needed because the BlendModes field above would otherwise hide the BlendModes
  /// namespace inside this class.
  /// </summary>
  public global::BlendModes.BlendMode blendMode;
}
