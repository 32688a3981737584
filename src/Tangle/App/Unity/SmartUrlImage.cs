/*
 * Displays an unfurled URL's preview image as a resizable sprite and keeps the on-screen size and
 * the bit model's stored Size in step in both directions. Load hides the image and subscribes to
 * the model's SizeChanged and the selectable's multi-select events. ProcessData then runs the base
 * processing and fetches the sprite through ImageUtils. From the sprite's pixel rect it builds a
 * RectTransformSize sizer and pushes the stored size into it. From then on, sizer SyncRequested
 * writes back to the model's Size, and model SizeChanged drives the sizer's SetSize. OnDestroy
 * removes all three subscriptions and destroys the runtime texture.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalroLix.AbsurdServer;
using JalroLix.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OneOf;
using Tangle.App.Unity.Entities;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class SmartUrlImage : SmartUrlUI
    {
        [Header("Video UI Elements")]
        [SerializeField] Image _urlImage;
        [SerializeField] private GameObject deleteButtonBase;

        bool _imageLoaded;
        /// <summary>
        /// Texture of the most recently loaded sprite. It is destroyed before each reload and on
        /// destroy, so only the current one stays alive.
        /// </summary>
        private Texture2D _runtimeTexture;

        public override UniTask Load(CancellationToken cancellationToken)
        {
            _imageLoaded = false;
            _urlImage.enabled = false;
            SmartUrlBitModel.SizeChanged += HandleSizeChanged;
            _selectable.OnMultiSelected += OnImageMultiSelected;
            return base.Load(cancellationToken);
        }

        public override void OnDestroy()
        {
            if (_sizable != null) _sizable.SyncRequested -= HandleUpdateBitSizeRequested;
            if(SmartUrlBitModel != null) SmartUrlBitModel.SizeChanged -= HandleSizeChanged;
            if (_selectable != null) _selectable.OnMultiSelected -= OnImageMultiSelected;

            _imageLoaded = false;

            if (_runtimeTexture)
                Destroy(_runtimeTexture);
            
            base.OnDestroy();
        }

        public override async UniTask ProcessData(CancellationToken cancellationToken)
        {
            _urlImage.enabled = false;
            
            await base.ProcessData(cancellationToken);
            
            // Releases the texture from a previous ProcessData run before a new sprite replaces
            // it.
            if(_runtimeTexture) Destroy(_runtimeTexture);
            
            var imageUrl = SmartUrlBitModel.UnfurlData.image.url;
            if (!string.IsNullOrEmpty(imageUrl))
            {
                var createSpriteResult = await ImageUtils.CreateSpriteFromImageUrl(_textureCache, imageUrl, cancellationToken);
                if (createSpriteResult.TryPickT0(out var sprite, out var spriteCreationError))
                {
                    _urlImage.enabled = true;
                    _runtimeTexture = sprite.texture;
                    _urlImage.sprite = sprite;
                    _urlImage.preserveAspect = true;

                    // For example, an 800x400 sprite gives an aspect of 2, which the sizer is
                    // given as its target ratio.
                    var aspect = sprite.rect.width / sprite.rect.height;

                    _sizable = CreateDefaultSizeable(
                        new Vector2(sprite.rect.width, sprite.rect.height),
                        aspect,
                        transform as RectTransform);

                    if (_imageLoaded)
                    {
                        _sizable.SyncRequested -= HandleUpdateBitSizeRequested;
                    }
                    
                    _sizable.SyncRequested += HandleUpdateBitSizeRequested;

                    _imageLoaded = true;
                    
                    var sourceSize = SmartUrlBitModel.Size;
                    // Falls back only when both stored dimensions are non-positive. For example, a
                    // stored (0,0) with a 640x480 sprite becomes (640,480), while a stored (0,300)
                    // is kept.
                    if (sourceSize.X <= 0 && sourceSize.Y <= 0)
                        sourceSize = new Float2(sprite.rect.width, sprite.rect.height);

                    // The old size is passed as default because HandleSizeChanged reads only the
                    // new size.
                    HandleSizeChanged(SmartUrlBitModel, default, sourceSize);
                    return;
                }

                Logger.Warning($"{nameof(SmartUrlImage)}: {spriteCreationError.Exception.Message}");
                Logger.Warning("TODO: Show default image here");
            }

            // Reached when the unfurl has no image URL or the sprite could not be created:
            // detaches the sizer, hides the image, clears the loaded flag and calls
            // DeleteButtonClicked.
            if(_sizable != null) _sizable.SyncRequested -= HandleUpdateBitSizeRequested;
            _urlImage.enabled = false;
            _imageLoaded = false;
            DeleteButtonClicked();
        }

        void HandleSizeChanged(SmartUrlBitModel bit, Float2 oldSize, Float2 newSize)
        {
            // Any exception from the sizer is logged instead of escaping into the model's
            // SizeChanged event.
            try
            {
                _sizable.SetSize(newSize.AsVector2(), false);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// Sizer callback: stores the size chosen on screen back into the model as a Float2.
        /// </summary>
        void HandleUpdateBitSizeRequested(Vector2 newSize)
        {
            SmartUrlBitModel.Size = newSize.AsFloat2();
        }
        
        protected ISizable CreateDefaultSizeable(Vector2 size, float targetAspectRatio, RectTransform rectTransform) =>
            new RectTransformSize(size, targetAspectRatio, rectTransform);
        
        private void OnImageMultiSelected()
        {
            // The delete button is shown only when this item is selected on its own, not as part
            // of a multi-selection.
            if(deleteButtonBase != null) deleteButtonBase.SetActive(_selectable.Selected && !_selectable.MultiSelected);
        }
    }
}
