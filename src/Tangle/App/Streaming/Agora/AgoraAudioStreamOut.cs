/*
 * Controls the local microphone stream sent over an Agora connection. The constructor turns on
 * volume reporting and applies the saved mic-enabled and microphone-level preferences. It also
 * subscribes to later level changes and to local audio state callbacks, which become a
 * TransmittingStateChanged flag. Publishing is switched by enabling or disabling local audio and
 * throws on a nonzero engine result. Dispose detaches the handlers and turns local audio off.
 */
using System;
using Agora.Rtc;
using AgoraStreaming;
using Cysharp.Threading.Tasks;
using Tangle.App.Preferences;
using Tangle.App.Utility;

namespace Tangle.App.Streaming.Agora
{
	public partial class AgoraAudioStreamOut : IAudioStreamOut
	{
		protected AgoraStreamingConnection AgoraStreamingConnection;
		private readonly AgoraEventHandler _eventHandler;
		private readonly IPreferencesProvider _preferences;
		private readonly IAudioDeviceManager _recordingManager;

		/// <summary>
		/// Updated only after the engine accepts EnableLocalAudio.
		/// </summary>
		private bool isPublished;
		public event Action<float> DetectedVolumeChanged;
		public event Action<bool> TransmittingStateChanged;
		private float _detectedVolume;
		private readonly ITangleLogger _logger;

		/// <summary>
		/// Scale from the 0..2 preference value to the engine's recording volume, so 1.0 maps to
		/// 150.
		/// </summary>
		private const int AGORA_GAIN = 150;

		public AgoraAudioStreamOut(AgoraStreamingConnection agoraStreamingConnection, AgoraEventHandler eventHandler, IPreferencesProvider preferences, ITangleLogger logger)
		{
			this.AgoraStreamingConnection = agoraStreamingConnection;
			_eventHandler = eventHandler;
			_preferences = preferences;
			_logger = logger;

			_recordingManager = agoraStreamingConnection.AgoraInstance.Engine.GetAudioDeviceManager();
			// The arguments are the reporting interval in milliseconds, the smoothing factor and
			// voice-activity reporting.
			agoraStreamingConnection.AgoraInstance.Engine.EnableAudioVolumeIndication(200, 3, true);
			_eventHandler.LocalDetectedVolumeChanged += OnDetectedVolumeChanged;
			
			// If the engine rejects the saved publish state, the constructor throws
			// ErrorCodeException.
			SetPublishTo(preferences.MicEnabled.GetValue());
			// Outgoing volume starts at the microphone level preference and follows its changes.
			SetOutgoingStreamVolume(preferences.MicrophoneLevel.GetValue());
			_preferences.MicrophoneLevel.PrefChanged += OnMicLevelPrefChanged;
			eventHandler.LocalAudioStateChanged += OnLocalAudioStateChanged;
		}

		public void Dispose()
		{
			if (_eventHandler != null)
				_eventHandler.LocalDetectedVolumeChanged -= OnDetectedVolumeChanged;
			_eventHandler.LocalAudioStateChanged -= OnLocalAudioStateChanged;
			_preferences.MicrophoneLevel.PrefChanged -= OnMicLevelPrefChanged;
			// Local capture is turned off whatever the publish state was.
			AgoraStreamingConnection.AgoraInstance.Engine.EnableLocalAudio(false);
		}

		public void SetPublishTo(bool publish)
		{
			int resultCode = AgoraStreamingConnection.AgoraInstance.Engine.EnableLocalAudio(publish);
			if (resultCode == 0)
			{
				isPublished = publish;
				// With no saved device id, capture follows the system's default recording device.
				if (publish && string.IsNullOrEmpty(_preferences.AudioRecordingDeviceId.GetValue()))
				{
					_recordingManager.FollowSystemRecordingDevice(true);
				}
			}
			else
			{
				// A failed switch leaves isPublished at its previous value.
				throw new ErrorCodeException(ErrorCode.AV_AudioPublishStateChangeFailed,
					$"publish status attempted: {publish} resultCode: {resultCode}");
			}
		}

		void OnMicLevelPrefChanged(float newValue)
		{
			SetOutgoingStreamVolume(newValue);
		}

		public bool SetOutgoingStreamVolume(float volume)
		{
			// For example, 0.8 gives Math.Round(120) = 120, 3.0 is clamped to 2 and gives 300, and
			// any negative value gives 0.
			volume = Math.Clamp(volume, 0f, 2f);
			int agoraVolume = (int) Math.Round(volume * AGORA_GAIN);
			// True only when the engine accepts the new volume (result 0).
			return AgoraStreamingConnection.AgoraInstance.Engine.AdjustRecordingSignalVolume(agoraVolume) == 0;
		}

		public bool IsPublished() => isPublished;
		public float GetDetectedVolume() => _detectedVolume;

		private void OnLocalAudioStateChanged(LOCAL_AUDIO_STREAM_STATE state, LOCAL_AUDIO_STREAM_ERROR error)
		{
			switch (state)
			{
				case LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_STOPPED:
					TransmittingStateChanged?.Invoke(false);
					break;
				
				case LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_ENCODING:
					TransmittingStateChanged?.Invoke(true);
					break;
				
				// Recording and failed states don't change the transmitting flag; unknown states
				// throw.
				case LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_RECORDING:
				case LOCAL_AUDIO_STREAM_STATE.LOCAL_AUDIO_STREAM_STATE_FAILED:
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}
	}
}
