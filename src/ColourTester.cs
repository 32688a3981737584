/*
 * Each frame, copies inspector-set values onto arrays of UI graphics: alpha amounts onto three
 * overlay groups, one sprite onto the background images, and the blend mode onto each blend
 * graphic's BlendModeEffect.
 */
using UnityEngine;
using UnityEngine.UI;
using BlendModes;

public partial class ColourTester : MonoBehaviour
{
  /// <summary>
  /// Applies the overlay amounts, the background sprite and the blend mode to all the items displayed.
  /// </summary>
  private void Update()
  {
    // Alphas change only if all three arrays are non-empty and LockBlend is off; one empty array
    // skips all three loops.
    if (WhiteOverlays.Length != 0 && MultiplyOverlays.Length != 0 && BlendModes.Length != 0 && !LockBlend)
    {
      for (int i = 0; i < WhiteOverlays.Length; i++)
      {
        // The color is read, edited and written back because Color is a struct.
        Color col = WhiteOverlays[i].color;
        col.a = WhiteOverlayAmount;
        WhiteOverlays[i].color = col;
      }
      for (int i = 0; i < MultiplyOverlays.Length; i++)
      {
        Color col = MultiplyOverlays[i].color;
        col.a = MultiplyAmount;
        MultiplyOverlays[i].color = col;
      }
      for (int i = 0; i < BlendModes.Length; i++)
      {
        Color col = BlendModes[i].color;
        col.a = ColorBlendAmount;
        BlendModes[i].color = col;
      }
    }
    // Backgrounds keep their sprites while backgroundSprite is unset.
    if (backgroundSprite != null && BackgroundSprites.Length != 0)
    {
      for (int i = 0; i < BackgroundSprites.Length; i++)
      {
        BackgroundSprites[i].sprite = backgroundSprite;
      }
    }
    // The blend mode is applied even while LockBlend is set.
    if (BlendModes.Length != 0)
    {
      for(int i = 0; i < BlendModes.Length; i++)
      {
        // Every element needs a BlendModeEffect component, or blendMono is null and the next line
        // throws.
        BlendModeEffect blendMono = BlendModes[i].gameObject.GetComponent<BlendModeEffect>();
        blendMono.BlendMode = blendMode;
      }
    }
  }
}
