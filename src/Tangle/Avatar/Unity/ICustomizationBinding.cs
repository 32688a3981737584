/*
 * Binding components that copy one category of an AvatarData into the scene objects that draw it.
 * Each class implements ICustomizationBinding for one data type, so AvatarCustomization can find
 * it under its roots and call OnAvatarDataChanged. The call passes the whole AvatarData, and each
 * binding reads only its own section. Most bindings assign sprites to SpriteRenderers; others swap
 * a material, set UI colors, or replace an instantiated prefab. Setting a sprite to null leaves
 * its renderer empty.
 */
using BlendModes;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.Avatar.Unity
{
  /* Avatar Bindings */
  public class AccessoryAnimalBinding : MonoBehaviour, ICustomizationBinding<AccessoryAnimalData>
  {
    [SerializeField]
    private SpriteRenderer accessoryAnimal;

    /// <summary>
    /// A full Apply calls every binding with the same AvatarData, so this runs even when another
    /// category changed.
    /// </summary>
    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryAnimal.sprite = data.AccessoryAnimal.AccessoryAnimalSprite;
    }
  }

  /// <summary>
  /// All three renderers are set on every call, so a layer the item lacks is cleared when its
  /// sprite is null.
  /// </summary>
  public class AccessoryBodyBinding : MonoBehaviour, ICustomizationBinding<AccessoryBodyData>
  {
    [SerializeField]
    private SpriteRenderer accessoryBodyScalable;
    [SerializeField]
    private SpriteRenderer accessoryBodyFront;
    [SerializeField]
    private SpriteRenderer accessoryBodyBack;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryBodyScalable.sprite = data.AccessoryBody.AccessoryBodyScalableSprite;
      accessoryBodyFront.sprite = data.AccessoryBody.AccessoryBodyFrontSprite;
      accessoryBodyBack.sprite = data.AccessoryBody.AccessoryBodyBackSprite;
    }
  }

  /// <summary>
  /// A single renderer shows the chair accessory sprite.
  /// </summary>
  public class AccessoryChairBinding : MonoBehaviour, ICustomizationBinding<AccessoryChairData>
  {
    [SerializeField]
    private SpriteRenderer accessoryChair;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryChair.sprite = data.AccessoryChair.AccessoryChairSprite;
    }
  }

  /// <summary>
  /// The two ear renderers are set on every call.
  /// </summary>
  public class AccessoryEarsBinding : MonoBehaviour, ICustomizationBinding<AccessoryEarsData>
  {
    [SerializeField]
    private SpriteRenderer  accessoryEar1;
    [SerializeField]
    private SpriteRenderer  accessoryEar2;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryEar1.sprite = data.AccessoryEars.AccessoryEar1Sprite;
      accessoryEar2.sprite = data.AccessoryEars.AccessoryEar2Sprite;
    }
  }

  /// <summary>
  /// The back layer takes AccessoryFaceSprite, while the middle and front layers take their own
  /// sprites.
  /// </summary>
  public class AccessoryFaceBinding : MonoBehaviour, ICustomizationBinding<AccessoryFaceData>
  {
    [SerializeField]
    private SpriteRenderer accessoryFaceBack;
    [SerializeField]
    private SpriteRenderer accessoryFaceMiddle;
    [SerializeField]
    private SpriteRenderer accessoryFaceFront;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryFaceBack.sprite = data.AccessoryFace.AccessoryFaceSprite;
      accessoryFaceMiddle.sprite = data.AccessoryFace.AccessoryFaceMiddleSprite;
      accessoryFaceFront.sprite = data.AccessoryFace.AccessoryFaceFrontSprite;
    }
  }

  /// <summary>
  /// The top and bottom mouth layers are set on every call.
  /// </summary>
  public class AccessoryMouthBinding : MonoBehaviour, ICustomizationBinding<AccessoryMouthData>
  {
    [SerializeField]
    private SpriteRenderer accessoryMouthTop;
    [SerializeField]
    private SpriteRenderer accessoryMouthBottom;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryMouthTop.sprite = data.AccessoryMouth.AccessoryMouthTopSprite;
      accessoryMouthBottom.sprite = data.AccessoryMouth.AccessoryMouthBottomSprite;
    }
  }

  /// <summary>
  /// Neck accessories split into a scalable renderer and a static one.
  /// </summary>
  public class AccessoryNeckBinding : MonoBehaviour, ICustomizationBinding<AccessoryNeckData>
  {
    [SerializeField]
    private SpriteRenderer accessoryNeckScalable;
    [SerializeField]
    private SpriteRenderer accessoryNeckStatic;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryNeckScalable.sprite = data.AccessoryNeck.AccessoryNeckScalableSprite;
      accessoryNeckStatic.sprite = data.AccessoryNeck.AccessoryNeckStaticSprite;
    }
  }

  /// <summary>
  /// Front and back nose layers come from the same data.
  /// </summary>
  public class AccessoryNoseBinding : MonoBehaviour, ICustomizationBinding<AccessoryNoseData>
  {
    [SerializeField]
    private SpriteRenderer accessoryNoseFront;
    [SerializeField]
    private SpriteRenderer accessoryNoseBack;

    public void OnAvatarDataChanged( AvatarData data )
    {
      accessoryNoseFront.sprite = data.AccessoryNose.AccessoryNoseFrontSprite;
      accessoryNoseBack.sprite = data.AccessoryNose.AccessoryNoseBackSprite;
    }
  }

  /// <summary>
  /// Each apparel part has a Color renderer and a Static renderer. All ten are overwritten on every
  /// call, so a part the item lacks is cleared when its sprite is null.
  /// </summary>
  public class ApparelBinding : MonoBehaviour, ICustomizationBinding<ApparelData>
  {
    [SerializeField]
    private SpriteRenderer apparelScalableColor;
    [SerializeField]
    private SpriteRenderer apparelScalableStatic;
    [SerializeField]
    private SpriteRenderer apparelFrontColor;
    [SerializeField]
    private SpriteRenderer apparelFrontStatic;
    [SerializeField]
    private SpriteRenderer apparelBackColor;
    [SerializeField]
    private SpriteRenderer apparelBackStatic;
    [SerializeField]
    private SpriteRenderer apparelArm1Color;
    [SerializeField]
    private SpriteRenderer apparelArm1Static;
    [SerializeField]
    private SpriteRenderer apparelArm2Color;
    [SerializeField]
    private SpriteRenderer apparelArm2Static;
    
    public void OnAvatarDataChanged( AvatarData data )
    {
      apparelScalableColor.sprite = data.Apparel.ApparelScalableColor;
      apparelScalableStatic.sprite = data.Apparel.ApparelScalableStatic;
      apparelFrontColor.sprite = data.Apparel.ApparelFrontColor;
      apparelFrontStatic.sprite = data.Apparel.ApparelFrontStatic;
      apparelBackColor.sprite = data.Apparel.ApparelBackColor;
      apparelBackStatic.sprite = data.Apparel.ApparelBackStatic;
      apparelArm1Color.sprite = data.Apparel.ApparelArm1Color;
      apparelArm1Static.sprite = data.Apparel.ApparelArm1Static;
      apparelArm2Color.sprite = data.Apparel.ApparelArm2Color;
      apparelArm2Static.sprite = data.Apparel.ApparelArm2Static;
    }
  }

  public class ApparelColorBinding : MonoBehaviour, ICustomizationBinding<ApparelColorData>
  {
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It fills the field
    /// from the SpriteRenderer on the same GameObject.
    /// </summary>
    private void Reset()
    {
      spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void OnAvatarDataChanged( AvatarData data )
    {
      // Swaps the renderer's material for the palette's gradient map material; it changes no
      // sprite.
      spriteRenderer.material = data.ApparelColor.Palette.gradientMap;
    }
  }

  public class BackgroundBinding : MonoBehaviour, ICustomizationBinding<BackgroundData>
  {
    [SerializeField]
    private Image background;
    [SerializeField]
    private Transform fxParent;
    [SerializeField]
    private GameObject backgroundFxPrefab;

    public void OnAvatarDataChanged( AvatarData data )
    {
      background.sprite = data.Background.BackgroundSprite;
      // Destroys the instance made on the previous call before creating a new one. When the new
      // background has no prefab, the field keeps the destroyed object, which Unity's bool check
      // then treats as false.
      if ( backgroundFxPrefab ) Destroy(backgroundFxPrefab);
      if ( data.Background.BackgroundPrefab != null )
        backgroundFxPrefab = Instantiate( data.Background.BackgroundPrefab, fxParent );
    }
  }

  public class BeardBinding : MonoBehaviour, ICustomizationBinding<BeardData>
  {
    [SerializeField]
    private SpriteRenderer beardFront;
    [SerializeField]
    private SpriteRenderer beardMasked;
    
    public void OnAvatarDataChanged( AvatarData data )
    {
      beardFront.sprite = data.Beard.BeardFrontMainSprite;
      beardMasked.sprite = data.Beard.BeardMaskedMainSprite;
    }
  }

  public class BgColorBinding : MonoBehaviour, ICustomizationBinding<BackgroundColorData>
  {
    [SerializeField]
    private BlendModeEffect blendModeEffect;
    [SerializeField]
    private Image backgroundImage;

    /// <summary>
    /// Fills both fields from components on the same GameObject when the component is added or
    /// reset in the editor.
    /// </summary>
    private void Reset()
    {
      blendModeEffect = GetComponent<BlendModeEffect>();
      backgroundImage = GetComponent<Image>();
    }

    public void OnAvatarDataChanged( AvatarData data )
    {
      // The blend overlay color and the image tint both come from the same palette entry.
      blendModeEffect.OverlayColor = data.BgColor.Palette.backgroundBlend;
      backgroundImage.color = data.BgColor.Palette.backgroundTint;
    }
  }

  public class BlushBinding : MonoBehaviour, ICustomizationBinding<BlushData>
  {
    [SerializeField]
    private SpriteRenderer multiplyBlush;

    public void OnAvatarDataChanged( AvatarData data )
    {
      var blendMode = data.Blush.BlendMode;
      var sprite = data.Blush.BlushSprite;

      // Only Multiply is supported. Any other mode logs an error and leaves the renderer without a
      // sprite.
      if ( blendMode != BlendMode.Multiply )
        Debug.LogError( $"{nameof( BlushBinding )} does not support blend mode {blendMode}" );
      
      multiplyBlush.sprite = blendMode == BlendMode.Multiply ? sprite : null;
    }
  }

  public class BodyBinding : MonoBehaviour, ICustomizationBinding<BodyData>
  {
    [SerializeField]
    private SpriteRenderer body;
    [SerializeField]
    private SpriteRenderer arm1;
    [SerializeField]
    private SpriteRenderer arm2;
    [SerializeField]
    private SpriteRenderer neck;

    /// <summary>
    /// The body, both arms and the neck are all set from one BodyData on every call.
    /// </summary>
    public void OnAvatarDataChanged( AvatarData data )
    {
      body.sprite = data.Body.BodySprite;
      arm1.sprite = data.Body.Arm1Sprite;
      arm2.sprite = data.Body.Arm2Sprite;
      neck.sprite = data.Body.NeckSprite;
    }
  }

  public class BodyTypeBinding : MonoBehaviour, ICustomizationBinding<BodyTypeData>
  {
    [SerializeField]
    private Transform bodyParent;
    [SerializeField]
    private GameObject currentBody;
    
    public void OnAvatarDataChanged( AvatarData data )
    {
      // Destroy takes effect at the end of the frame, so the old body briefly exists next to the
      // new one.
      if ( currentBody ) Destroy( currentBody );
      currentBody = Instantiate(data.BodyType.BodyPrefab, bodyParent );
      // The new body's bindings were not in the list the caller already collected, and
      // Apply<BodyTypeData> finds only body-type bindings. So the fresh instance is given the data
      // here, inactive children included.
      var customizationBindings = currentBody.GetComponentsInChildren<ICustomizationBinding>( true );
      foreach ( var customizationBinding in customizationBindings )
        customizationBinding.OnAvatarDataChanged( data );
    }
  }
}
