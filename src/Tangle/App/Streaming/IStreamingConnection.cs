using System;
using System.Collections.Generic;

namespace Tangle.App.Streaming
{
    /// <summary>
    /// The session's voice and video channel: the local user's outgoing streams and one incoming
    /// stream pair per remote user, keyed by the remote user's id.
    /// </summary>
    public interface IStreamingConnection : ISessionService, IDisposable
    {
        event Action<bool> Transitioning;
        event Action<uint, StreamState> RemoteStreamStateChanged;
        event Action<string, string> OSAudioFailure;
        event Action<string, string> OSVideoFailure;

        IVideoStreamOut OutgoingVideoStream();
        IAudioStreamOut OutgoingAudioStream();
        Dictionary<uint, IVideoStreamIn> AvailableIncomingVideoStreams();
        Dictionary<uint, IAudioStreamIn> AvailableIncomingAudioStreams();

        void SetupPreviewStream();
        void PreviewStream(bool enabled);
        void SetQualityScenario(IVideoStreamOut.VideoQualityType quality);
        void SetAutomaticGainControl(bool enabled);
        void SetAcousticEchoCancellation(bool enabled);
        void SetNoiseSuppression(bool enabled);
        bool WaitForStreamOnTransition();
    }

    /// <summary>
    /// The connection's own state, and a remote user's streams arriving (CONNECTED, also named
    /// Added) or leaving (DISCONNECTED, also named Removed).
    /// </summary>
    public enum StreamState { CONNECTING, CONNECTED, DISCONNECTED, Added = CONNECTED, Removed = DISCONNECTED }

    public enum StreamStateChangedReason { SUCCESS, LOCAL, TIMEOUT, SECURITY }

    public record ConnectionConfig(string ChannelName, uint UserId, uint Uid, string AuthToken);

    /// <summary>
    /// Decides which remote streams the local user receives.
    /// </summary>
    public interface ISubscriptionManager : IDisposable
    {
        event Action<int> NumVideoSubscriptionChanged;
        void OnConnected();
        void RecalculateAllSubscriptions();
        void RecalculateSubscription(uint userId);
        bool IsRemoteUsersRoomSubscribable(uint userId);
    }
}
