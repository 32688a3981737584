using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode too, so the fitter matches the image in the editor.
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(AspectRatioFitter))]
public class AspectRatioUpdater : MonoBehaviour
{
    private Image image;
    private RawImage rawImage;
    private AspectRatioFitter arf;
    
    void OnEnable()
    {
        TryGetComponent(out image);
        TryGetComponent(out rawImage);
        TryGetComponent(out arf);
    }

    public void Update()
    {
        if (arf == null)
            return;
        
        Vector2 resolution = GetResolution();
        // The ratio is width over height, e.g. a 200x100 sprite gives 2.
        arf.aspectRatio = resolution.x / resolution.y; 
    }

    private Vector2 GetResolution()
    {
        if (image != null)
        {
            if (image.sprite != null)
                return image.sprite.rect.size;
            
            //Cached image only has overrideSprite created, but most of the Image component functionality
            //works with overrideSprite until Graphics refreshes and sprite is regenerated with `asSprite`.
            if (image.overrideSprite != null)
                return image.overrideSprite.rect.size; 
        }
        
        if (rawImage != null)
        {
            if (rawImage.texture != null)
                return new Vector2(rawImage.texture.width, rawImage.texture.height);
            else
                return new Vector2(1, 1);    
        }

        return new Vector2(1, 1);
    }
}
