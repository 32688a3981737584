/*
 * Wraps one remote participant's incoming audio on a shared TRTC connection. Audio-available
 * notifications from the connection's event handler are filtered to this session ID and re-raised
 * as TransmittingStateChanged. Subscribe, unsubscribe and gain calls become per-user SDK mute and
 * volume calls, keyed by the ID's decimal string. Dispose must be called to detach from the shared
 * event handler.
 */
using System;
using Tangle.App.Streaming;

namespace Tangle.App.Streaming.Tencent
{
    public class TencentAudioStreamIn : IAudioStreamIn
    {
        public bool IsSubscribed { get; private set; }
        public event Action<bool> TransmittingStateChanged;

        private readonly TencentStreamingConnection tencentConnection;
        private readonly uint tencentSessionID;
        private readonly bool useSpatialPanning;

        public TencentAudioStreamIn(TencentStreamingConnection tencentConnection, uint tencentSessionID)
        {
            this.tencentSessionID = tencentSessionID;
            this.tencentConnection = tencentConnection;
            this.tencentConnection.eventHandler.UserAudioAvailable += OnRemoteAudioStateChanged;
        }

        public void Dispose()
        {
            tencentConnection.eventHandler.UserAudioAvailable -= OnRemoteAudioStateChanged;
        }

        /// <summary>
        /// The handler fires for every remote user, so only the user matching this stream's session
        /// ID is passed on.
        /// </summary>
        private void OnRemoteAudioStateChanged(uint userId, bool available)
        {
            if (userId != tencentSessionID)
                return;

            TransmittingStateChanged?.Invoke(available);
        }

        public bool Subscribe()
        {
            return SetSubscription(true);
        }

        public bool Unsubscribe()
        {
            return SetSubscription(false);
        }

        /// <summary>
        /// The flag is stored before the SDK call and then returned, so the result is the requested
        /// state.
        /// </summary>
        private bool SetSubscription(bool subscribe)
        {
            IsSubscribed = subscribe;
            tencentConnection.TRTCCloud.muteRemoteAudio(tencentSessionID.ToString(), !subscribe);
            return IsSubscribed;
        }

        /// <summary>
        /// Gain is scaled to the SDK's 0–100 range, clamped and floored. For example, 0.456 becomes
        /// 45, 1.5 clamps to 100, and a negative gain gives 0.
        /// </summary>
        public void SetPanAndGain(float pan, float gain)
        {
            float maxVolume = 100;
            gain = UnityEngine.Mathf.Clamp(gain * maxVolume, 0, maxVolume);
            int tencentVolume = UnityEngine.Mathf.FloorToInt(gain);
            tencentConnection.TRTCCloud.setRemoteAudioVolume(tencentSessionID.ToString(), tencentVolume);
        }
    }
}
