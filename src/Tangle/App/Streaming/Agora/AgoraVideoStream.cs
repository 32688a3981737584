/*
 * Receives one remote user's video over an Agora connection. A shared base holds the connection,
 * the event handler and a render target that can be set once. The incoming stream filters engine
 * callbacks by session id and turns remote video states into Prepping, Started, Stopped and Error
 * events. It passes decoded I420 frames to subscribers on the main thread and subscribes by
 * unmuting the remote video. It also picks the high or low remote stream: network recovery forces
 * low, and a 2-second timer returns to high once 10 seconds have passed, unless Low was requested.
 * Screen sharing always selects high.
 */
using System;
using System.Linq;
using Agora.Rtc;
using AgoraStreaming;
using Cysharp.Threading.Tasks;
using Tangle.App.Streaming;
using Tangle.App.Utility;
using UnityEngine;

namespace Tangle.App.Streaming.Agora
{
	public abstract class AgoraVideoStreamAbstract
	{
		public AgoraVideoStreamAbstract(AgoraStreamingConnection streamingConnection, AgoraEventHandler eventHandler)
		{
			StreamingConnection = streamingConnection;
			this.eventHandler = eventHandler;
		}

		protected IVideoRenderTarget videoRenderTarget;
		protected AgoraStreamingConnection StreamingConnection;
		protected AgoraEventHandler eventHandler;

		public void SetVideoStreamTargetTo(IVideoRenderTarget target)
		{
			// The target can be set only once; a second call or a null target is logged and
			// ignored.
			if (videoRenderTarget != null)
			{
				Debug.LogError("target already set?");
				return;
			}

			if (target == null)
			{
				Debug.LogError("Cannot set a null videoRenderTarget");
				return;
			}

			videoRenderTarget = target;
		}
	}

	public class AgoraVideoStreamIn : AgoraVideoStreamAbstract, IVideoStreamIn
	{
		public bool IsSubscribed { get; private set; } = false;

		public event Action Prepping;
		public event Action Started;
		public event Action Stopped;
		public event Action<bool> Error;
		public event Action<VideoFrameData> VideoFrameDataReceived;
		
		private readonly AgoraStreamingConnection _streamingConnection;
		private uint _agoraSessionID;
		public bool IsVisible { get; set; }
		/// <summary>
		/// Setting this re-applies the last requested quality, because screen sharing changes which
		/// stream SetQualityScenario selects.
		/// </summary>
		public bool IsScreenSharing { get => isScreenSharing; set { isScreenSharing = value; SetQualityScenario(lastRequestedQuality);} }
		private bool isScreenSharing = false;
		
		/// <summary>
		/// How long a forced downgrade must last before the timer restores the high stream.
		/// </summary>
		private const double HIGH_QUALITY_TIME = 10; //seconds
		/// <summary>
		/// Elapsed is raised on a timer thread, separate from the engine callbacks and the main
		/// thread.
		/// </summary>
		private System.Timers.Timer QualityCheckTimer; 
		/// <summary>
		/// Time of the last forced downgrade, read by the timer.
		/// </summary>
		private DateTime LastFrozen;
		/// <summary>
		/// Holds the enum's default value until SetQualityScenario is first called.
		/// </summary>
		private IVideoStreamOut.VideoQualityType lastRequestedQuality;

		public bool NeedToFlipStream()
		{
			return false;
		}
		private bool _streaming = false;
		public bool Streaming() => _streaming;
		private bool _firstFrameReceived = false;
		public bool FirstFrameReceived() => _firstFrameReceived;

		/// <summary>
		/// True while a downgrade forced by network recovery is in effect.
		/// </summary>
		private bool LowQuality = false;
		
		public AgoraVideoStreamIn(AgoraStreamingConnection streamingConnection, AgoraEventHandler eventHandler, uint agoraSessionID) : base(streamingConnection, eventHandler)
		{
			_streamingConnection = streamingConnection;
			_agoraSessionID = agoraSessionID;
			
			eventHandler.RenderVideoFrame += OnRenderVideoFrame;
			eventHandler.RemoteVideoStateChanged += OnRemoteVideoStateChanged;
			eventHandler.FirstRemoteVideoFrame += OnFirstRemoteVideoFrame;
			// The timer starts at once and fires every 2000 ms until Dispose stops it.
			QualityCheckTimer = new System.Timers.Timer(2000);
			QualityCheckTimer.Elapsed += OnTimedEvent;
			QualityCheckTimer.AutoReset = true;
			QualityCheckTimer.Enabled = true;
			streamingConnection.ScreenshareStateChanged += OnScreenshareStateChanged;
		}

		public void Dispose()
		{
			eventHandler.RenderVideoFrame -= OnRenderVideoFrame;
			eventHandler.RemoteVideoStateChanged -= OnRemoteVideoStateChanged;
			eventHandler.FirstRemoteVideoFrame -= OnFirstRemoteVideoFrame;
			_streamingConnection.ScreenshareStateChanged -= OnScreenshareStateChanged;
			QualityCheckTimer.Stop();
			QualityCheckTimer.Dispose();
		}

		private void OnScreenshareStateChanged()
		{
			//First time the app subscribes, IsSubscribed will be false, so nothing will occur
			//This block just handles resetting the subscription due to the screenshare state change
			if(IsSubscribed)
			{
				Unsubscribe();
				Subscribe();
			}
		}

		private void OnFirstRemoteVideoFrame(uint uid, int width, int height)
		{
			// Ignores the first frame of any other user.
			if (uid != _agoraSessionID) return;
			Prepping?.Invoke();
		}

		private void OnRemoteVideoStateChanged(uint uid, REMOTE_VIDEO_STATE state, REMOTE_VIDEO_STATE_REASON reason,
			int elapsed)
		{
			if (uid != _agoraSessionID) return;

			switch (state)
			{
				case REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_DECODING:
					// Decoding for an internal reason raises nothing and changes no state.
					if (reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_INTERNAL)
					{
						break;
					}
					else if (reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_RECOVERY || reason == REMOTE_VIDEO_STATE_REASON.REMOTE_VIDEO_STATE_REASON_NETWORK_CONGESTION)
					{
						// Recovery or congestion still reports started before the stream is
						// downgraded.
						Started?.Invoke();
						_streaming = true;
						/* network failed
						 * automatically swap to low resolution feed
						*/
						if (!IsScreenSharing)
						{
							Debug.Log("Recovering from network failure.  Swapping to low quality stream");
							var result = StreamingConnection.AgoraInstance.Engine.SetRemoteVideoStreamType(uid, VIDEO_STREAM_TYPE.VIDEO_STREAM_LOW);
							if (result != 0)
							{
								Debug.LogError("Failed swapping to low quality stream.  Error code: " + result.ToString());	
							}
							else
							{
								// The downgrade is marked and timestamped only if the engine
								// accepted it. For example, if it happens at t=0, the first timer
								// tick after t=10 restores the high stream.
								LowQuality = true;
								LastFrozen = System.DateTime.UtcNow;
							}
						}
						break;
					}
					// Any other decoding reason reports started.
					Started?.Invoke();
					_streaming = true;
					break;
				
				case REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STARTING:
					Started?.Invoke();
					_streaming = true;
					// A starting stream gets the last requested quality applied.
					SetQualityScenario(lastRequestedQuality);
					break;
				
				case REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_STOPPED:
					Stopped?.Invoke();
					_streaming = false;
					break;
				
				// Frozen and failed both raise Error(false) and leave _streaming unchanged.
				case REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_FROZEN:
				case REMOTE_VIDEO_STATE.REMOTE_VIDEO_STATE_FAILED:
					Error?.Invoke(false);
					break;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		/// <summary>
		/// Runs on the engine's callback thread up to the await, then continues on the main thread,
		/// so subscribers get frames on the main thread.
		/// </summary>
		private async void OnRenderVideoFrame(string channelId, uint uid, VideoFrame videoFrame)
		{
			if (uid != _agoraSessionID) return;

			// The Y plane is copied with ToArray, so the frame data keeps its own array across the
			// await.
			VideoFrameData frameData = new VideoFrameData(
				videoFrame.width,
				videoFrame.height,
				videoFrame.yBuffer.ToArray(),
				videoFrame.uBuffer,
				videoFrame.vBuffer, 
				VideoFrameData.FrameTextureFormat.I420
			);
			
			// TrySetSubscription clears this flag again on unsubscribe.
			_firstFrameReceived = true;

			await UniTask.SwitchToMainThread();
			VideoFrameDataReceived?.Invoke(frameData);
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
			// A request matching the current state returns true without an engine call.
			if (IsSubscribed == subscribe)
			{
				return true;
			}

			bool result = _streamingConnection.AgoraInstance.Engine.MuteRemoteVideoStream(_agoraSessionID, !subscribe) == 0;

			if (result)
			{
				IsSubscribed = subscribe;	
			}

			// This runs even when the mute call failed and uses whatever state IsSubscribed kept:
			// a live subscription re-applies quality, and an inactive one resets the first-frame
			// flag.
			if(IsSubscribed)
			{
				SetQualityScenario(lastRequestedQuality);
			}
			else
			{
				_firstFrameReceived = false;
			}

			return result;
		}

		/// <summary>
		/// Acts only on a forced downgrade older than HIGH_QUALITY_TIME. If Low was requested, it
		/// just clears the flag and stays low; a failed restore keeps LowQuality set, so the next
		/// tick tries again.
		/// </summary>
		void OnTimedEvent(System.Object source, System.Timers.ElapsedEventArgs e)
		{
			if (LowQuality)
			{
				if((System.DateTime.UtcNow - LastFrozen).TotalSeconds > HIGH_QUALITY_TIME)
				{
					if (lastRequestedQuality != IVideoStreamOut.VideoQualityType.Low)
					{
						Debug.Log("Stream seems steady.  Swapping back to high quality stream.");
						var result = StreamingConnection.AgoraInstance.Engine.SetRemoteVideoStreamType(_agoraSessionID, VIDEO_STREAM_TYPE.VIDEO_STREAM_HIGH);
						if (result != 0)
						{
							Debug.LogError("Failed swapping to high quality stream.  Error code: " + result.ToString());	
						}
						else
						{
							LowQuality = false;
						}
					}
					else
					{
						LowQuality = false;
					}
				}
			}
		}

		public void SetQualityScenario(IVideoStreamOut.VideoQualityType quality)
		{
			lastRequestedQuality = quality;
			// During a forced downgrade the request is only stored, and the timer later decides
			// between high and low.
			if (!LowQuality)
			{
				// Low is used only outside screen sharing; every other case, including Low while
				// screen sharing, selects the high stream.
				if (quality == IVideoStreamOut.VideoQualityType.Low && !IsScreenSharing)
				{
					var result = StreamingConnection.AgoraInstance.Engine.SetRemoteVideoStreamType(_agoraSessionID, VIDEO_STREAM_TYPE.VIDEO_STREAM_LOW);
					if (result != 0)
					{
						Debug.LogError("Failed swapping to low quality stream.  Error code: " + result.ToString());	
					}
				}
				else
				{
					var result = StreamingConnection.AgoraInstance.Engine.SetRemoteVideoStreamType(_agoraSessionID, VIDEO_STREAM_TYPE.VIDEO_STREAM_HIGH);
					if (result != 0)
					{
						Debug.LogError("Failed swapping to high quality stream.  Error code: " + result.ToString());	
					}
				}
			}
		}
	}
}
