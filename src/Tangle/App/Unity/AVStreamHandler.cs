using System;
using System.Collections.Generic;
using Tangle.App.Input;
using Tangle.App.Localization;
using Tangle.App.Preferences;
using Tangle.App.Streaming;
using Tangle.App.Unity.Localization;
using Tangle.App.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using Zenject;
using Object = UnityEngine.Object;


namespace Tangle.App.Unity
{
	// Handles audio and video streaming settings and toggling
	public class AVStreamHandler : MonoBehaviour, IFocusable
	{
		[SerializeField] 
		SoundCue screenshareStartCue;
		[SerializeField] 
		SoundCue screenshareStopCue;
		
		[Header("Localization")] 
		[SerializeField] 
		LocalizedString screenshareToastMessage;
		
		IUserPanelStateProvider _userPanelStateProvider;
		IPreferencesProvider _prefs;
		IInputSystem _inputSystem;
		ITangleActions _tangleActions;
		ISubscriptionManager _subscriptionManager;
		ViewportSystem _viewPortSystem;
		INotificationService _notifications;
		ScreenshareMenu _screenshareMenu;
		Rect _screenShareGUIRect;
		bool _isGUIVisible;
		bool usingLowQualityStream = false;

		const int THUMB_WIDTH = 320;
		const int THUMB_HEIGHT = 240;
		/// <summary>
		/// Low quality is chosen once video subscriptions reach this count.
		/// </summary>
		int numOccupantsToShowLowQuality = 10;
		/// <summary>
		/// Low quality is also chosen when the view is wider than this, that is, zoomed far out.
		/// </summary>
		float zoomToShowLowQuality = 10000f;
		int lastNumberOfSubscriptions = 0;
		ITangleLogger _logger;

		/// <summary>
		/// Focused only while the focus manager's current focusable is this instance.
		/// </summary>
		public bool IsInputFocused => _focusManager.CurrentFocusable == this;
		
		public event Action<bool> FocusChanged;

		IStreamingConnection _streamingConnection;
		IFocusManager _focusManager;
		public FullScreenToggleDebug fsdt;
		
		[Inject]
		public void Construct(
			IStreamingConnection streamConnection,
			IPreferencesProvider preferences,
			IUserPanelStateProvider userPanelStateProvider,
			IInputSystem inputSystem,
			ISubscriptionManager subscriptionManager,
			ViewportSystem viewportSystem,
			INotificationService notifications,
			ScreenshareMenu screenshareMenu,
			IFocusManager focusManager,
			ITangleLogger logger)
		{
			_streamingConnection = streamConnection;
			_prefs = preferences;
			_userPanelStateProvider = userPanelStateProvider;
			_inputSystem = inputSystem;
			// Cached at injection; OnInputFocusChanged binds Escape through this copy.
			_tangleActions = _inputSystem.TangleActions;
			_subscriptionManager = subscriptionManager;
			_viewPortSystem = viewportSystem;
			_logger = logger;
			_notifications = notifications;
			_screenshareMenu = screenshareMenu;
			_focusManager = focusManager;
		}

		void Start()
		{
			// Hardcoded Agora settings until we have a good way to expose them
			ToggleAutomaticGainControl(false);
			ToggleAcousticEchoCancellation(_prefs.AcousticEchoCancellationEnabled.GetValue());
			ToggleNoiseSuppression(_prefs.NoiseSuppressionEnabled.GetValue());
			
			_streamingConnection.Transitioning += OnTransition;

			// Start expects an established connection. This is only checked where Unity assertions
			// are compiled in.
			Assert.IsTrue(_streamingConnection.IsConnected);

			ToggleAudioStream(_prefs.MicEnabled.GetValue());
			ToggleVideoStream(_prefs.VideoEnabled.GetValue());

			// Enabling screenshare at start opens the source selection menu and takes input focus;
			// it does not begin sharing directly.
			ToggleScreenshareStream(_prefs.ScreenSharingEnabled.GetValue());

			_prefs.MicEnabled.PrefChanged += ToggleAudioStream;
			_prefs.VideoEnabled.PrefChanged += ToggleVideoStream;
			_prefs.ScreenSharingEnabled.PrefChanged += ToggleScreenshareStream;
			_prefs.AcousticEchoCancellationEnabled.PrefChanged += ToggleAcousticEchoCancellation;
			_prefs.NoiseSuppressionEnabled.PrefChanged += ToggleNoiseSuppression;
			
			_userPanelStateProvider.LocalUserPanel.CurrentRoomIdChanged += OnRoomChanged;
			_subscriptionManager.NumVideoSubscriptionChanged += OnNumSubscriptionChanged;
			_viewPortSystem.Viewport.ViewportChanged += OnViewChanged;

			// Startup is treated as the end of a transition. It clears the panel flag and
			// recalculates all subscriptions.
			OnTransition(false);
		}

		public void OnDestroy()
		{
			_streamingConnection.Transitioning -= OnTransition;
			
			if (_userPanelStateProvider?.LocalUserPanel != null)
				_userPanelStateProvider.LocalUserPanel.CurrentRoomIdChanged -= OnRoomChanged;
				
			if (_viewPortSystem != null)			
				_viewPortSystem.Viewport.ViewportChanged -= OnViewChanged;
				
			if (_subscriptionManager != null)
				_subscriptionManager.NumVideoSubscriptionChanged -= OnNumSubscriptionChanged;
			
			if (_prefs != null)
			{
				_prefs.MicEnabled.PrefChanged -= ToggleAudioStream;
				_prefs.VideoEnabled.PrefChanged -= ToggleVideoStream;
				_prefs.ScreenSharingEnabled.PrefChanged -= ToggleScreenshareStream;
				_prefs.AcousticEchoCancellationEnabled.PrefChanged -= ToggleAcousticEchoCancellation;
				_prefs.NoiseSuppressionEnabled.PrefChanged -= ToggleNoiseSuppression;
			}
			
			_focusManager?.ReleaseInputFocus(this);
		}
		
		void OnRoomChanged(IUserPanelState arg1, uint arg2, uint arg3)
		{
			OnRoomOccupancyChanged();
		}

		void OnRoomOccupancyChanged()
		{
		}

		void OnNumSubscriptionChanged(int numSubscriptions)
		{
			lastNumberOfSubscriptions = numSubscriptions;
			CheckQuality();
		}

		void OnViewChanged()
		{
			CheckQuality();

		}

		void CheckQuality()
		{
			// Width is compared strictly and the count inclusively. For example, 10 subscriptions
			// at any zoom gives LOW. A 12000-wide view with 3 subscriptions also gives LOW. Both
			// below the limits gives HIGH.
			if (_viewPortSystem.Viewport.CurrentView.Size.x > zoomToShowLowQuality || lastNumberOfSubscriptions >= numOccupantsToShowLowQuality)
			{
				// The flag limits SetQualityScenario to actual switches, not every viewport
				// change. It starts false, so HIGH is only requested after LOW has been set.
				if (!usingLowQualityStream)
				{
					usingLowQualityStream = true;
					_streamingConnection.SetQualityScenario(IVideoStreamOut.VideoQualityType.LOW_QUALITY);
				}
			}
			else
			{
				if (usingLowQualityStream)
				{
					usingLowQualityStream = false;
					_streamingConnection.SetQualityScenario(IVideoStreamOut.VideoQualityType.HIGH_QUALITY);
				}

			}
		}
		
		void ToggleAutomaticGainControl(bool agcEnabled)
		{
			_streamingConnection.SetAutomaticGainControl(agcEnabled);
		}

		void ToggleAcousticEchoCancellation(bool aecEnabled)
		{
			_streamingConnection.SetAcousticEchoCancellation(aecEnabled);

		}

		void ToggleNoiseSuppression(bool nsEnabled)
		{
			_streamingConnection.SetNoiseSuppression(nsEnabled);
			//Note: Currently VAD has a bug in Agora SDK where the audio gets clipped, for now we will not expose it
		}
		
		/// <summary>
		/// There is one input audio device at most per audio stream handler.
		/// Incoming device, from webcam, should be injected through ctor.
		/// Prefs to keep track of the input audio device only matters for the webcam, it does not affect screenshare
		/// </summary>
		void ToggleAudioStream(bool isMicEnabled)
		{
			try
			{
				IAudioStreamOut outgoingAudio = _streamingConnection.OutgoingAudioStream();
				outgoingAudio.SetPublishTo(isMicEnabled);
				// Telemetry doesn't have a lot of value, but we do want to track that the user has video streaming on 
				_userPanelStateProvider.LocalUserPanel.SetMic(isMicEnabled);
			}
			catch (Exception e)
			{
				// An audio failure turns the mic preference off and is logged, but is not
				// rethrown, unlike video.
				if (isMicEnabled)
					_prefs.MicEnabled.SetValue(false);
				_logger.Error($"Failed to toggle audio stream with message {e}");
			}
		}

		void ToggleVideoStream(bool isVideoEnabled)
		{
			try
			{
				IVideoStreamOut videoStream = _streamingConnection.OutgoingVideoStream();
				videoStream.SetPublishTo(isVideoEnabled);
				// Telemetry doesn't have a lot of value, but we do want to track that the user has video streaming on 
				_userPanelStateProvider.LocalUserPanel.SetVideo(isVideoEnabled);
			}
			catch (Exception e)
			{
				// Resetting the preference can re-enter ToggleVideoStream with false through
				// PrefChanged before the rethrow.
				if (isVideoEnabled)
					_prefs.VideoEnabled.SetValue(false);
				_logger.Error($"Failed to toggle screensharing stream with message {e}");
			
				throw;
			}
		}

		void HandleScreenshareSelection(IVideoStreamOut.ScreenshareConfig screenshareConfig, string displayName)
		{
			try
			{
				IVideoStreamOut videoStream = _streamingConnection.OutgoingVideoStream();
				videoStream.EnableScreenshare(screenshareConfig);
				// Telemetry doesn't have a lot of value, but we do want to track that the user has video streaming on 
				_userPanelStateProvider.LocalUserPanel.SetScreenShare(true);
				AudioManager.Play(screenshareStartCue);
				_notifications.QueueToast(new DefaultToastData(screenshareToastMessage.GetLocalizedResult(displayName), IToastData.ToastContext.General));
			}
			catch (Exception e)
			{
				// Setting the preference false can reach ToggleScreenshareStream(false) and
				// HandleCloseScreenshareMenu. The finally block then repeats the unsubscribe and
				// Close.
				_prefs.ScreenSharingEnabled.SetValue(false);
				_logger.Error($"Failed to toggle screensharing stream with message {e}");
			}
			finally
			{
				// Runs whether sharing started or failed, so one selection always ends the menu
				// session and gives up focus.
				_focusManager.ReleaseInputFocus(this);
				_screenshareMenu.OnScreenshareSelection -= HandleScreenshareSelection;
				_screenshareMenu.OnScreenshareCancelled -= HandleCloseScreenshareMenu;
				_screenshareMenu.Close();
			}
		}
		
		void ToggleScreenshareStream(bool shouldEnableScreenshare)
		{
			if (shouldEnableScreenshare)
			{
				// This probably doesn't belong here in the long term, but didn't have a better spot
				IVideoStreamOut stream = _streamingConnection.OutgoingVideoStream();
				List<IVideoStreamOut.ScreenshareInfo> screenshareInfoList = stream.GetAvailableScreenshare(THUMB_WIDTH, THUMB_HEIGHT, THUMB_WIDTH, THUMB_HEIGHT);
				
				// Taking focus binds Escape to HandleCloseScreenshareMenu through
				// OnInputFocusChanged.
				_focusManager.GetInputFocus(this);

				IVideoStreamOut.ScreenshareConfig defaultConfig = new IVideoStreamOut.ScreenshareConfig
				{
					framerate = 5,
					captureMouseCursor = true
				};

				_screenshareMenu.Setup(screenshareInfoList, defaultConfig);

				// Both handlers are removed on every close path, whether by selection or by
				// cancel.
				_screenshareMenu.OnScreenshareSelection += HandleScreenshareSelection;
				_screenshareMenu.OnScreenshareCancelled += HandleCloseScreenshareMenu;
			}
			else
			{
				// guard case for closing screenshare ui when there is no screenshare set
				HandleCloseScreenshareMenu();
				
				// if was screensharing
				if (!_userPanelStateProvider.LocalUserPanel.IsScreenShareOn) return;
				
				AudioManager.Play(screenshareStopCue);
				_streamingConnection.OutgoingVideoStream().DisableScreenshare();
				// Telemetry doesn't have a lot of value, but we do want to track that the user has video streaming on 
				_userPanelStateProvider.LocalUserPanel.SetScreenShare(false);
			}
		}
		
		void HandleCloseScreenshareMenu()
		{
			fsdt = FindAnyObjectByType<FullScreenToggleDebug>();
			_prefs.ScreenSharingEnabled.SetValue(false);
			_focusManager.ReleaseInputFocus(this);
			_screenshareMenu.OnScreenshareSelection -= HandleScreenshareSelection;
			_screenshareMenu.OnScreenshareCancelled -= HandleCloseScreenshareMenu;
			if (fsdt) fsdt.DisableFullScreen(); //Only fires when Screenshare Tile is clicked again (Unmarks FullScreen Button Toggle so next time when it is pressed it triggers again)
			_screenshareMenu.Close();
		}
		
		void OnTransition(bool transitioning)
		{
			if (_userPanelStateProvider != null)
			{
				_userPanelStateProvider.LocalUserPanel.SetTransitioning(transitioning);
			}
			
			if (!transitioning)
			{
				// Subscriptions are recalculated only once a transition has finished.
				_subscriptionManager.RecalculateAllSubscriptions();
			}
		}

		public void OnInputFocusChanged(bool gainedFocus)
		{
			FocusChanged?.Invoke(gainedFocus);
			
			// update esc binding on focus changed
			var escape = _tangleActions!.UI.Cancel;
			// Removing before adding keeps at most one Escape binding, and drops it when focus is
			// lost.
			escape.Performed -= HandleCloseScreenshareMenu;
			if (gainedFocus)
				escape.Performed += HandleCloseScreenshareMenu;
		}
	}
}
