/*
 * Shows one screenshare source as a selectable thumbnail. Construct, called through the factory,
 * builds a texture from the source's raw thumbnail bytes, sets the label and aspect ratio, and
 * joins the menu's toggle group. When the toggle turns on, Clicked is raised with the source and
 * the label text, which the menu stores as the display name. OnDestroy releases the texture it
 * created.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.App.Streaming;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class ScreensharePreviewButton : MonoBehaviour
    {
        public class Factory : PlaceholderFactory<int, IVideoStreamOut.ScreenshareInfo, ToggleGroup, ScreensharePreviewButton>
        { }
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private GameObject selectionHighlight;

        [SerializeField] private RawImage image;
        [SerializeField] private Toggle toggle;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private Animator toggleAnimator;

        [Header("Localization")]
        [SerializeField] private LocalizedString screenshareDisplayString;

        private IVideoStreamOut.ScreenshareInfo _screenInfo;
        /// <summary>
        /// Created in code and destroyed in OnDestroy, because a runtime Texture2D is not freed
        /// along with its GameObject.
        /// </summary>
        private Texture2D _previewTexture;
        
        private const string
            BOOL_IS_ON = "isOn";

        protected ITangleLogger Logger;

        [Zenject.Inject]
        public void Construct(ITangleLogger logger, int index, IVideoStreamOut.ScreenshareInfo screenInfo, ToggleGroup toggleGroup)
        {
            Logger = logger;
            _screenInfo = screenInfo;
            image.texture = _previewTexture = PreviewTexture(screenInfo);
            label.text = DisplayName(index, screenInfo);
            toggle.group = toggleGroup;
            // The aspect ratio is thumbnail width over height; a 320x180 thumbnail gives about
            // 1.78.
            aspectRatioFitter.aspectRatio = (float)image.texture.width / image.texture.height;
        }

        public event Action<IVideoStreamOut.ScreenshareInfo, string> Clicked;

        private void Start()
        {
            // Starts unchecked without firing HandleToggle, so spawning a button reports no
            // selection.
            toggle.SetIsOnWithoutNotify(false);
            toggle.onValueChanged.AddListener(HandleToggle);
        }

        private string DisplayName(int index, IVideoStreamOut.ScreenshareInfo screenInfo)
        {
            string pixelSuffix = "";
            // Display.displays may have fewer entries than the source list, so the resolution
            // suffix is added only when a display exists at this index. With 2 displays, index 1
            // gets a suffix such as ": 1920x1080", while index 2 gets none.
            if (Display.displays.Length > index)
            {
                pixelSuffix = $": {Display.displays[index].renderingWidth}x{Display.displays[index].renderingHeight}";
            }

            // Screens get the localized string formatted with the index and suffix; windows use
            // their own source name.
            var displayName = screenInfo.captureMode == IVideoStreamOut.ScreenshareMode.Screen ?
                screenshareDisplayString.GetLocalizedString(index, pixelSuffix) : screenInfo.sourceName;
            
            return displayName;
        }

        private void OnDestroy()
        {
            if (toggle)
            {
                toggle.onValueChanged.RemoveListener(HandleToggle);
                // Detaches the toggle from the group the menu shares with the other previews.
                toggle.group = null;
            }

            if (_previewTexture)
            {
                Destroy(_previewTexture);
                _previewTexture = null;
            }
        }

        private void HandleToggle(bool isOn)
        {
            // Only turning on reports a click. Turning off, as the group does to the previously
            // chosen button, only updates the highlight and animator.
            if (isOn)
                Clicked?.SafeInvoke(_screenInfo, label.text, Logger.Exception);

            selectionHighlight.SetActive(isOn);
            toggleAnimator.SetBool(BOOL_IS_ON, isOn);
        }

        private Texture2D PreviewTexture(IVideoStreamOut.ScreenshareInfo screenInfo)
        {
            // Reads the thumbnail bytes as RGBA on the macOS player and as BGRA on other
            // platforms.
            var textureType = Application.platform == RuntimePlatform.OSXPlayer ?
                TextureFormat.RGBA32 : TextureFormat.BGRA32;
            
            var texture = new Texture2D(screenInfo.thumbWidth, screenInfo.thumbHeight, textureType, false);
            texture.name = "Screenshare Preview Texture";

            // Both formats use 4 bytes per pixel, so a 320x180 thumbnail needs 230400 bytes. Apply
            // then uploads the data, with no mipmaps.
            texture.LoadRawTextureData(screenInfo.thumbBuffer);
            texture.Apply();
            return texture;
        }
    }
}
