/*
 * Shows an unfurled URL as a link card with a title, link text and an icon. ProcessData runs the
 * base processing, then hides the card and shows the placeholder icon. Next it tries to load the
 * unfurl image as the icon, keeping the placeholder when there is no image or loading fails, and
 * then makes the card visible again. ConfigureLinkAndTextUI adjusts the layout heights for edit
 * mode, the title's line count and whether the title is empty. The created texture is destroyed
 * when it is replaced and when the object is destroyed.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalroLix.AbsurdServer;
using OneOf;
using UnityEngine;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class SmartUrlLink : SmartUrlUI
    {
        [Header("Link Elements")]
        [SerializeField] Image icon;
        [SerializeField] GameObject placeholderIconContainer;
        [Space]
        [SerializeField] LayoutElement titleLayoutElement;
        [SerializeField] LayoutElement linkLayoutElement;

        [Space]
        [SerializeField] int titleMinHeightDefault = 50;
        [SerializeField] int titleMinHeightEditMode = 95;
        
        [Space]
        [SerializeField] int linkPreferredHeightWithTitle = 45;
        [SerializeField] int linkPreferredHeightWithoutTitle = 120;
        
        Texture2D _runtimeTexture;
        
        /// <summary>
        /// With the default values: in edit mode, the title's min height is 95. Outside edit mode,
        /// a single-line title has min and preferred height 50, while a multi-line title gets a
        /// preferred height of 95. The link's preferred height is 120 only when the title is empty
        /// outside edit mode; every other case gets 45.
        /// </summary>
        protected override void ConfigureLinkAndTextUI(bool inEditMode)
        {
            base.ConfigureLinkAndTextUI(inEditMode);
            titleLayoutElement.minHeight = inEditMode ? titleMinHeightEditMode : titleMinHeightDefault;
            titleLayoutElement.preferredHeight = Title.textInfo.lineCount > 1
                ? titleMinHeightEditMode
                : titleLayoutElement.minHeight;
            linkLayoutElement.preferredHeight = IsTitleEmpty()
                ? inEditMode ? linkPreferredHeightWithTitle : linkPreferredHeightWithoutTitle
                : linkPreferredHeightWithTitle;
        }
        
        public override async UniTask ProcessData(CancellationToken cancellationToken)
        {
            await base.ProcessData(cancellationToken);
            icon.gameObject.SetActive(false);
            placeholderIconContainer.SetActive(true);
            ToggleVisibility(false);

            var imageUrl = SmartUrlBitModel.UnfurlData.image.url;
            if (!string.IsNullOrEmpty(imageUrl))
            {
                var imageResult = await ImageUtils.CreateSpriteFromImageUrl(_textureCache, imageUrl, cancellationToken);

                // Checked after the await because the icon may have been destroyed while loading.
                // A destroyed Unity object compares equal to null, and the early return leaves the
                // card hidden.
                if (icon == null)
                {
                    Logger.Warning($"SmartUrlLink's icon was destroyed without being cancelled first. Caught it this time, but fix your order of operations.");
                    return;
                }

                if (imageResult.TryPickT0(out var sprite, out var spriteError))
                {
                    // The old texture is freed only once a new sprite has been created, so a
                    // failed load keeps the current icon's texture.
                    if(_runtimeTexture != null) Destroy(_runtimeTexture);
                    if(sprite != null)
                    {
                        _runtimeTexture = sprite.texture;
                        icon.sprite = sprite;
                        icon.gameObject.SetActive(true);
                        placeholderIconContainer.SetActive(false);
                    }
                }
                else
                {
                    Logger.Warning($"{nameof(SmartUrlLink)}: Create sprite from unfurl: {spriteError.Exception.Message} ({imageUrl})");
                    ShowDefaultIcon();
                }
            }
            else
            {
                ShowDefaultIcon();
            }
            
            // The card becomes visible on every path that does not return early.
            ToggleVisibility(true);
        }

        void ShowDefaultIcon()
        {
            icon.gameObject.SetActive(false);
            placeholderIconContainer.SetActive(true);
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (_runtimeTexture)
                Destroy(_runtimeTexture);
        }
    }
}
