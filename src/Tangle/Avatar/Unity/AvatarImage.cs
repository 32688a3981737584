/*
 * Shows an Avatar in a UI RawImage by rendering it into a RenderTexture that this component
 * creates and destroys. On Awake the avatar is detached and moved to its own x position. On enable
 * the component subscribes to customization changes, waits until late in the frame, then builds
 * the texture and renders. Each LateUpdate renders again while the avatar reports dirty, limited
 * to renderFrameRate unless a render is forced. A customization change or a resize (when enabled)
 * forces a render.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tangle.Avatar.Unity
{
  public class AvatarImage : UIBehaviour
  {
    [SerializeField]
    private RenderTextureFormat textureFormat;
    [SerializeField]
    private int maxResolution = 1024;
    [SerializeField]
    private bool renderOnCustomizationChange = true;
    [SerializeField]
    private bool resizeTextureOnSizeChange = false;
    [SerializeField]
    private int renderFrameRate = 24;
    
    [SerializeField]
    private RawImage rawImage;
    [SerializeField]
    private Avatar avatar;

    private RenderTexture _targetTexture;
    private RectTransform rt => transform as RectTransform;
    private double _lastRenderTime;
    /// <summary>
    /// Shared by all instances and never decremented, so each Awake puts its avatar 100 units
    /// further along x. For example, the third instance's avatar sits at x = 300.
    /// </summary>
    private static int AvatarCount;
    private bool _dirtiedSinceLastRender;

    protected override void Awake()
    {
      base.Awake();
      AvatarCount++;

      avatar.transform.SetParent( null );
      avatar.transform.localScale = Vector3.one;
      avatar.transform.position = new Vector3( AvatarCount * 100, 0, 0 );
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      var ilc = GetComponentInParent<ILayoutController>();
      // Forces the parent layout to recalculate now, so this rect's size is current when the
      // texture is sized.
      if ( ilc != null ) LayoutRebuilder.ForceRebuildLayoutImmediate( ( ilc as Component ).transform as RectTransform );

      avatar.Customization.AvatarChanged += OnAvatarCustomizationChanged;

      UniTask.Void(
        async () =>
        {
          // Waits for PostLateUpdate before sizing the texture from the rect. The wait ends early
          // if the component is destroyed.
          await UniTask.Yield( PlayerLoopTiming.PostLateUpdate, this.GetCancellationTokenOnDestroy() );
          CreateRenderTexture();
          Render( true );
        } );
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      avatar.Customization.AvatarChanged -= OnAvatarCustomizationChanged;
      ReleaseRenderTexture();
    }

    protected override void OnRectTransformDimensionsChange()
    {
      base.OnRectTransformDimensionsChange();
      if ( resizeTextureOnSizeChange )
      {
        ReleaseRenderTexture();
        CreateRenderTexture();
        Render( true );
      }
    }

    private void LateUpdate()
    {
      // The flag stays set when a render is skipped for timing, so LateUpdate tries again every
      // frame until one goes through.
      _dirtiedSinceLastRender = _dirtiedSinceLastRender || avatar.IsDirty();
      if ( _dirtiedSinceLastRender) Render();
    }

    private void OnAvatarCustomizationChanged()
    {
      if ( renderOnCustomizationChange )
        Render( true );
    }


    private async void Render(bool force = false)
    {
      // Returns before anything else, forced or not, until AvatarCustomization has finished its
      // first full load.
      if(!avatar.Customization.InitialLoadComplete)
        return;
      
      // Defers the draw to LastPostLateUpdate, the end of the current frame's update loop.
      await UniTask.Yield( PlayerLoopTiming.LastPostLateUpdate);
      
      var currentTime = Time.timeAsDouble;
      var timeSinceLastRender = currentTime - _lastRenderTime;

      var renderDelay = 1f / renderFrameRate;

      // At 24 frames per second the delay is about 0.0417 s, so an unforced call 0.02 s after the
      // last render returns early. A rate of 0 or less turns the limit off.
      if ( !force && renderFrameRate > 0 && timeSinceLastRender < renderDelay )
        return;
      _lastRenderTime = currentTime;

      avatar.Render( _targetTexture );
      _dirtiedSinceLastRender = false;
    }

    private void CreateRenderTexture()
    {
      var rtSizeClamped = rt.rect.size;
      var aspectRatio = rtSizeClamped.x / rtSizeClamped.y;
      // The width is always maxResolution and the height follows the rect's aspect ratio. A 200 x
      // 400 rect gives aspect 0.5 and a 1024 x 2048 texture. Each side is at least 8.
      var heightForMaxResolution = maxResolution / aspectRatio;

      var textureSize = new Vector2Int( Mathf.Max( 8, Mathf.CeilToInt( maxResolution ) ), Mathf.Max( 8, Mathf.CeilToInt( heightForMaxResolution ) ) );
      
      // An existing texture of the same size is kept, so calling this again without a size change
      // allocates nothing.
      if ( _targetTexture != null && textureSize.x == _targetTexture.width && textureSize.y == _targetTexture.height )
        return;

      rawImage.texture = _targetTexture = new RenderTexture( textureSize.x, textureSize.y, 32, textureFormat );
      _targetTexture.name = "Avatar Image Render Texture";
      _targetTexture.useMipMap = true;
      _targetTexture.mipMapBias = -0.3f;
    }

    private void ReleaseRenderTexture()
    {
      if ( _targetTexture == null ) return;
      _targetTexture.DiscardContents();
      // The texture was created in code, so it must be destroyed explicitly here; the RawImage
      // reference is cleared with it.
      DestroyImmediate( _targetTexture );
      rawImage.texture = _targetTexture = null;
    }
  }
}
