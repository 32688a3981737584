/*
 * Link card that plays a video preview inline for YouTube and GIPHY links. Load wires click
 * observers on the preview and play button plus a loop handler before calling the base Load, which
 * in turn runs the overridden ProcessData. ProcessData picks the source and starts it frozen at
 * speed zero into a RenderTexture; OnVideoStarted marks it ready. Pressing play before that opens
 * the URL externally, and afterwards it swaps the live texture in and lets clicks on the preview
 * toggle pause. OnDestroy releases the textures, listeners and observers.
 */
#nullable enable
using System;
using JalroLix.AbsurdServer;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using OneOf;
using OneOf.Types;
using Tangle.App.Queue;
using System.Threading;
using JalroLix.Core.Unity;
using JalroLix.Style;
using Tangle.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using LightShaft.Scripts;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Tangle.App.Unity
{
    public class SmartUrlVideo : SmartUrlUI
    {
        [Header("Video UI Elements")]
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private YoutubePlayer youtubePlayer;
        [SerializeField] private RawImage videoImage;
        [SerializeField] private RawImage videoPreviewImage;

        [SerializeField] private CanvasGroup playButtonCanvasGroup;
        [SerializeField] private UnityEngine.UI.Image playButtonImage;

        [SerializeField] private UnityEngine.UI.Image externalLinkImage;
        [SerializeField] private Toggle tooltipToggle;

        /// <summary>
        /// Both observers are stopped in OnDestroy.
        /// </summary>
        private Observer _videoImageObserver;
        private Observer _playButtonObserver;
        /// <summary>
        /// Set when ProcessData finds a YouTube or GIPHY source; OnPlayButtonPressed starts nothing
        /// while it is null.
        /// </summary>
        private string _currentVideoUrl;
        private YoutubeVideoEvents _youtubeVideoEvents;
        /// <summary>
        /// Reset to false on each ProcessData and set by OnVideoStarted; while false, the play
        /// button opens the URL instead.
        /// </summary>
        private bool _isVideoOkayToPlay;
        private Texture2D _runtimePreviewTexture;
        /// <summary>
        /// Created once and reused by later ProcessData calls; released and destroyed in OnDestroy.
        /// </summary>
        private RenderTexture _runtimeVideoTexture;
        
        /// <summary>
        /// Everything here must precede base.Load, because base.Load awaits the overridden
        /// ProcessData, which uses _youtubeVideoEvents. The preview ignores clicks until
        /// OnPlayButtonPressed turns raycasts back on.
        /// </summary>
        public override async UniTask Load(CancellationToken cancellationToken)
        {
            _youtubeVideoEvents = youtubePlayer.GetComponent<YoutubeVideoEvents>();
            _videoImageObserver = new Observer(videoPreviewImage.gameObject);
            _videoImageObserver.Click(OnClickedVideoImage);
            videoPlayer.loopPointReached += OnVideoLoop;
            _playButtonObserver = new Observer(playButtonCanvasGroup.gameObject);
            _playButtonObserver.Click(OnPlayButtonPressed);
            
            videoPreviewImage.raycastTarget = false;
            tooltipToggle.isOn = false;
            await base.Load(cancellationToken);
        }

        /// <summary>
        /// Starts the clip behind the preview: a YouTube link through the YouTube player, a GIPHY
        /// clip as its mp4 through the video player. OnVideoStarted then readies the play button.
        /// </summary>
        public override async UniTask ProcessData(CancellationToken cancellationToken)
        {
            await base.ProcessData(cancellationToken);
            _isVideoOkayToPlay = false;
            // The texture takes the preview rect's size at first load; later calls keep it even if
            // the rect has changed.
            if (!_runtimeVideoTexture) videoPlayer.targetTexture = _runtimeVideoTexture = CreateRenderTexture();
            // Removing first keeps repeated ProcessData calls from stacking duplicate listeners.
            _youtubeVideoEvents.OnVideoStarted.RemoveListener(OnVideoStarted);
            _youtubeVideoEvents.OnVideoStarted.AddListener(OnVideoStarted);

            var unfurl = SmartUrlBitModel.UnfurlData;
            // YouTube is tested before GIPHY; a link matching neither starts nothing, so the play
            // button keeps opening the URL.
            if (UnfurlParseUtils.DoesUnfurlContainYoutubeUrl(unfurl))
            {
                youtubePlayer.Play(_currentVideoUrl = unfurl.url);
            }
            else if (UnfurlParseUtils.TryParseGiphyToVideoUrlFromData(unfurl).TryPickT0(out var clipUrl, out _))
            {
                videoPlayer.url = _currentVideoUrl = clipUrl;
                videoPlayer.Play();
                // The GIPHY path raises no start event, so readiness is set directly after Play.
                OnVideoStarted();
            }
        }

        /// <summary>
        /// Release frees the RenderTexture's GPU memory and Destroy removes the object itself.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (_runtimeVideoTexture)
            {
                _runtimeVideoTexture.Release();
                Destroy(_runtimeVideoTexture);
            }

            if (_runtimePreviewTexture)
            {
                Destroy(_runtimePreviewTexture);
            }
            
            if (_youtubeVideoEvents != null)
            {
                _youtubeVideoEvents.OnVideoStarted.RemoveListener(OnVideoStarted);
            }

            if (youtubePlayer) youtubePlayer.Stop();
            if (videoPlayer) videoPlayer.loopPointReached -= OnVideoLoop;
            _videoImageObserver?.Stop();
            _playButtonObserver?.Stop();
        }

        /// <summary>
        /// Speed zero keeps the video loaded but frozen on screen until the play button sets it to
        /// one; output goes to the RenderTexture stretched to fill it.
        /// </summary>
        public void OnVideoStarted()
        {
            videoPlayer.playbackSpeed = 0f;
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.aspectRatio = VideoAspectRatio.Stretch;
            _isVideoOkayToPlay = true;
        }

        /// <summary>
        /// The rect size is truncated to whole pixels, for example 320.6 by 180.4 becomes 320 by
        /// 180, with a 16-bit depth buffer; Create allocates it immediately.
        /// </summary>
        private RenderTexture CreateRenderTexture()
        {
            var size = videoPreviewImage.rectTransform.rect;
            var renderTexture = new RenderTexture((int)size.width, (int)size.height, 16, RenderTextureFormat.ARGB32);
            renderTexture.name = "Smart URL Render Texture";
            renderTexture.Create();
            return renderTexture;
        }
        
        /// <summary>
        /// Left clicks toggle pause and playback; the play button overlay and tooltip toggle show
        /// only while paused.
        /// </summary>
        private void OnClickedVideoImage(PointerEventData pointerEventData)
        {
            if (pointerEventData.button != PointerEventData.InputButton.Left) return;
            
            if (!videoPlayer.isPlaying)
            {
                videoPlayer.Play();
                playButtonCanvasGroup.alpha = 0f;
                tooltipToggle.isOn = false;
            }
            else
            {
                videoPlayer.Pause();
                playButtonCanvasGroup.alpha = 1f;
                tooltipToggle.isOn = true;
            }
        }
        
        /// <summary>
        /// Before the video is ready this only opens the URL. Once ready it puts the live texture
        /// on the preview, lets the preview take clicks, resumes at normal speed and hides and
        /// disables the play button, so later clicks reach the preview.
        /// </summary>
        private void OnPlayButtonPressed(PointerEventData pointerEventData)
        {
            if (pointerEventData.button != PointerEventData.InputButton.Left) return;
            
            if (!_isVideoOkayToPlay)
            {
                OpenUrl();
                return;
            }
            
            if (_currentVideoUrl == null) return;

            videoPreviewImage.texture = videoPlayer.targetTexture;
            videoPreviewImage.raycastTarget = true;
            videoPlayer.playbackSpeed = 1f;
            playButtonCanvasGroup.alpha = 0f;
            playButtonCanvasGroup.interactable = false;
            playButtonCanvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Shows the play button at the end point only when playback has stopped; a looping player
        /// keeps playing and the button stays hidden.
        /// </summary>
        private void OnVideoLoop(VideoPlayer player)
        {
            if (!videoPlayer.isPlaying)
                playButtonCanvasGroup.alpha = 1f;
        }
    }
}
