/*
 * Wraps one remote user's incoming audio on the Agora engine, picked out by a session id.
 * Subscribing or unsubscribing mutes or unmutes that user's remote stream. Engine audio-state
 * callbacks for that id become a TransmittingStateChanged flag, and playback gain reaches the
 * engine only when its integer value changes. A screenshare state change re-applies a live
 * subscription by unsubscribing and then subscribing again, and Dispose detaches both event
 * handlers.
 */
using System;
using Agora.Rtc;
using AgoraStreaming;
using Tangle.App.Preferences;
using UnityEngine;

namespace Tangle.App.Streaming.Agora
{
	public class AgoraAudioStreamIn : IAudioStreamIn
	{
		/// <summary>
		/// Holds the last subscription state the engine accepted; it changes only when the mute
		/// call returns 0.
		/// </summary>
		public bool IsSubscribed { get; private set; } = false;
		public event Action<bool> TransmittingStateChanged;

		private readonly uint agoraSessionID;
		private readonly bool useSpatialPanning = false;
		private readonly IRtcEngine agoraEngine;
		private readonly AgoraEventHandler eventHandler;
		private readonly AbstractStreamingConnection _streamingConnection;

		public AgoraAudioStreamIn(IRtcEngine agoraEngine, AgoraEventHandler eventHandler, AbstractStreamingConnection streamingConnection, uint agoraSessionID, bool useSpatialPanning)
		{
			this.agoraSessionID = agoraSessionID;
			this.useSpatialPanning = useSpatialPanning;
			this.agoraEngine = agoraEngine;
			this.eventHandler = eventHandler;
			_streamingConnection = streamingConnection;

			// Dispose removes exactly these two handlers.
			eventHandler.RemoteAudioStateChanged += OnRemoteAudioStateChanged;
			streamingConnection.ScreenshareStateChanged += OnScreenshareStateChanged;
		}

		public void Dispose()
		{
			eventHandler.RemoteAudioStateChanged -= OnRemoteAudioStateChanged;
			_streamingConnection.ScreenshareStateChanged -= OnScreenshareStateChanged;	
		}

		private void OnScreenshareStateChanged()
		{
			//First time the app subscribes, IsSubscribed will be false, so we nothing will occur
			//This block just handles resetting the subscription due to a screenshare state change
			if(IsSubscribed)
			{
				Unsubscribe();
				Subscribe();
			}
		}

		private void OnRemoteAudioStateChanged(uint userId, REMOTE_AUDIO_STATE state, REMOTE_AUDIO_STATE_REASON reason, int duration)
		{
			// Callbacks arrive for every remote user, so events for other ids are ignored.
			if (userId != agoraSessionID) return;

			switch (state)
			{
				case REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STOPPED:
					TransmittingStateChanged?.Invoke(false);
					break;

				case REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_DECODING:
					TransmittingStateChanged?.Invoke(true);
					break;
				
				// Starting, frozen and failed states leave the transmitting flag unchanged; any
				// state outside the listed ones throws.
				case REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_STARTING:
				case REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_FROZEN:
				case REMOTE_AUDIO_STATE.REMOTE_AUDIO_STATE_FAILED:
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		public bool Subscribe()
		{
			return TrySetSubscription(true);
		}

		public bool Unsubscribe()
		{
			return TrySetSubscription(false);
		}

		private bool TrySetSubscription(bool subscribe)
		{
			// A request matching the current state makes no engine call.
			if (IsSubscribed == subscribe)
			{
				return IsSubscribed;
			}

			// Subscribing means unmuting, so the mute flag is the inverse of subscribe; the engine
			// returns 0 on success.
			bool result = agoraEngine.MuteRemoteAudioStream(agoraSessionID, !subscribe) == 0;

			if (result)
			{
				IsSubscribed = subscribe;	
			}

			return result;

		}

		/// <summary>
		/// After clamping and flooring, a gain is always 0..100, so -1 never matches and the first
		/// call always reaches the engine.
		/// </summary>
		private int _lastSetIntGain = -1;

		public void SetPanAndGain(float pan, float gain)
		{
			const float MAX_VOLUME = 100f;
			// The 0..1 gain is scaled to the engine's 0..100 range: 0.456 becomes 45.6, and 1.5
			// becomes 150 and is clamped to 100.
			gain = Mathf.Clamp(gain * MAX_VOLUME, 0, MAX_VOLUME);

			if (useSpatialPanning)
			{
				throw new NotImplementedException();
			}

			// Flooring and comparing with the last applied value skips engine calls for small
			// changes: 45.6 and 45.9 both give 45.
			int intGain = Mathf.FloorToInt(gain);
			if (intGain == _lastSetIntGain)
				return;

			var returnCode = agoraEngine.AdjustUserPlaybackSignalVolume(agoraSessionID, intGain);

			//Some temporal error might happen, just retry it next tick.
			if (returnCode == -(int)ERROR_CODE_TYPE.ERR_NOT_READY)
			{
				Debug.LogWarning($"Can't set volume for uid {agoraSessionID}. Try again later!");
				return;
			}

			if (returnCode != 0)
			{
				Debug.LogError($"Error code [{returnCode}] setting playback volume for uid [{agoraSessionID}]");
				return;
			}

			// The value is stored only after success, so after a not-ready or failed call the next
			// call with the same gain tries again.
			_lastSetIntGain = intGain;
		}
	}
}
