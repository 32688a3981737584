using System;
using System.Threading;
using JalroLix.Core.Unity;
using Tangle.App.Localization;
using Tangle.App.Preferences;
using Tangle.App.Streaming;
using Tangle.App.UI;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;
using Screen = UnityEngine.Device.Screen;

namespace Tangle.App.Unity
{
	public class AVPreviewHandler : MonoBehaviour
	{
		[SerializeField]
		Ref<IVideoRenderTarget> previewVideo;

		IPreferencesProvider _prefs;
		IStreamingConnection _streamConnection;
		IVideoRenderTarget _previewVideo;
		INotificationService _notifications;
		ILocalizationProvider _localization;
		ITangleLogger _logger;

		// time out for cleaning up and re-initializing the preview render target when the video device changes
		private const float RenderTimeoutInSeconds = 5.0f;

		[Inject]
		public void Construct(IStreamingConnection streamConnection, IPreferencesProvider preferences, INotificationService notifications, ILocalizationProvider localization, ITangleLogger logger)
		{
			_prefs = preferences;
			_streamConnection = streamConnection;
			_notifications = notifications;
			_localization = localization;
			_logger = logger;
			// previewVideo is read at injection time, so the serialized reference must already be
			// assigned.
			_previewVideo = previewVideo.Value;
		}
		
		void Start()
		{
			_prefs.VideoEnabled.PrefChanged += ToggleVideoStream;
			_prefs.VideoDeviceId.PrefChanged += OnVideoDeviceChanged;
			
			// The preview stream is set up before the render target is initialized with the
			// outgoing stream and before PreviewStream is toggled.
			_streamConnection.SetupPreviewStream();
			
			_streamConnection.OSVideoFailure += OnOSVideoFailure;
			
			// when settings load and we have preferred device id for video, we initialize
			// with the preferred video input device already set in OutgoingVideoStream creation so it's not needed
			// to do SetPublishInputVideoDevice
			_previewVideo.Initialize(_streamConnection.OutgoingVideoStream());
			// Applies the current preference at start. The subscriptions above handle later
			// changes.
			ToggleVideoStream(_prefs.VideoEnabled.GetValue());
		}

		public async void OnDestroy()
		{
			if (_prefs != null)
			{
				_prefs.VideoEnabled.PrefChanged -= ToggleVideoStream;
				_prefs.VideoDeviceId.PrefChanged -= OnVideoDeviceChanged;
			}

			if (_previewVideo != null)
			{
				// OnDestroy is async void, so exceptions here reach no caller. OSVideoFailure
				// stays subscribed until Cleanup completes.
				await _previewVideo.Cleanup(default);
			}
			
			if (_streamConnection != null)
			{
				_streamConnection.OSVideoFailure -= OnOSVideoFailure;
			}
			
			_streamConnection = null;
			_prefs = null;
			_previewVideo = null;
		}
		
		// OSDeviceId is always provided by input video devices and is unique
		async void OnVideoDeviceChanged(string videoDeviceId)
		{
			using (CancellationTokenSource cts = new CancellationTokenSource())
			{
				// Only Cleanup receives the token, giving it 5 seconds. On timeout a warning is
				// logged and the video toggle below is skipped.
				cts.CancelAfter(TimeSpan.FromSeconds(RenderTimeoutInSeconds));
				CancellationToken ct = cts.Token;

				try
				{
					await _previewVideo.Cleanup(ct);
					_previewVideo.Initialize(_streamConnection.OutgoingVideoStream());
				}
				catch (OperationCanceledException)
				{
					_logger.Warning($"Couldn't cleanup and initialize preview render target within {RenderTimeoutInSeconds} seconds. Cancelling operations!");
					return;
				}
				
				IVideoStreamOut videoStream = _streamConnection.OutgoingVideoStream();
				// toggle video after init on device changed
				ToggleVideoStream(videoStream.IsPublished());
			}
		}
		
		/// <summary>
		/// There is one input video device at most per video stream handler. Either through WebCam or ScreenShare.
		/// Incoming device, from webcam, should be injected through ctor.
		/// Prefs to keep track of the input video device only matters for the webcam, it does not affect screenshare
		/// </summary>
		public void ToggleVideoStream(bool isVideoEnabled)
		{
			try
			{
				_streamConnection.PreviewStream(isVideoEnabled);
				_previewVideo.SetActive(isVideoEnabled);
			}
			catch (Exception e)
			{
				// Resetting the preference can re-enter this method with false through
				// PrefChanged. The original exception is still rethrown.
				if (isVideoEnabled)
					_prefs.VideoEnabled.SetValue(false);
				Debug.LogError($"Failed to toggle video preview with message {e}");
				throw;
			}
		}

		void OnOSVideoFailure(string loc, string msg = "")
		{
			// A non-empty msg is passed as an argument to the localized entry. Null or empty uses
			// the key alone.
			if (!string.IsNullOrEmpty(msg))
			{
				// message depending on video failure reason
				_notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc, msg), IToastData.ToastContext.General));
			}
			else
			{
				_notifications.QueueToast(new ErrorToastData(_localization.GetLocalizedResult(LocalizedTableName.Session, loc), IToastData.ToastContext.General));
			}
		}
	}
}
