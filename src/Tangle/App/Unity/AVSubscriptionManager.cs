/*
 * Decides which remote audio and video streams the local user receives, and keeps that decision
 * current as streams, panels and rooms change. Every path ends in Subscribe for one user or all
 * users. Subscribe compares the user's room with the local user's room and sets audio and video
 * accordingly. CountVideoSubscriptions then raises NumVideoSubscriptionChanged if the number of
 * subscribed videos moved. Stream changes are observed from construction on, while panel and room
 * changes are observed only between OnConnected and Dispose.
 */
using System;
using System.Linq;
using Tangle.App.Streaming;

namespace Tangle.App.Unity
{
    /// <summary>
    /// The local user receives the users in their own room: their audio, and their video while
    /// the user's panel is visible.
    /// </summary>
    public class AVSubscriptionManager : ISubscriptionManager
    {
        public event Action<int> NumVideoSubscriptionChanged;

        private readonly IStreamingConnection _connection;
        private readonly IUserPanelStateProvider _userPanels;
        /// <summary>
        /// The last count reported, kept so the event fires only on a change.
        /// </summary>
        private int _numVideoSubscriptions;
        /// <summary>
        /// Guards against OnConnected hooking the panel events twice, and lets Dispose unhook them
        /// only if they were hooked.
        /// </summary>
        private bool _connected;

        public AVSubscriptionManager(IStreamingConnection connection, IUserPanelStateProvider userPanels)
        {
            _connection = connection;
            _userPanels = userPanels;
            // Hooked in the constructor, before OnConnected, so stream changes are handled even
            // before the panel handlers exist.
            _connection.RemoteStreamStateChanged += OnRemoteStreamStateChanged;
        }

        public void OnConnected()
        {
            if (_connected)
                return;
            _connected = true;
            _userPanels.UserPanelStateAdded += OnUserPanelAdded;
            _userPanels.UserPanelStateRemoved += OnUserPanelRemoved;
            foreach (var userPanel in _userPanels.UserPanelStates.Values)
                userPanel.CurrentRoomIdChanged += OnRoomChanged;
            RecalculateAllSubscriptions();
        }

        public void Dispose()
        {
            // The connection handler is always removed. The panel and room handlers are removed
            // only if OnConnected ran.
            _connection.RemoteStreamStateChanged -= OnRemoteStreamStateChanged;
            if (!_connected)
                return;
            _connected = false;
            _userPanels.UserPanelStateAdded -= OnUserPanelAdded;
            _userPanels.UserPanelStateRemoved -= OnUserPanelRemoved;
            foreach (var userPanel in _userPanels.UserPanelStates.Values)
                userPanel.CurrentRoomIdChanged -= OnRoomChanged;
        }

        /// <summary>
        /// False when there is no local panel or no panel for the user. Otherwise it compares the
        /// two users' current room ids.
        /// </summary>
        public bool IsRemoteUsersRoomSubscribable(uint userId) =>
            _userPanels.LocalUserPanel != null && _userPanels.UserPanelStates.TryGetValue(userId, out var userPanel)
            && userPanel.CurrentRoomId == _userPanels.LocalUserPanel.CurrentRoomId;

        public void RecalculateAllSubscriptions()
        {
            // Takes the union of ids so that a user offering only audio or only video is still
            // handled. ToList takes a copy before any subscription call runs.
            foreach (uint userId in _connection.AvailableIncomingAudioStreams().Keys.Union(_connection.AvailableIncomingVideoStreams().Keys).ToList())
                Subscribe(userId);
            CountVideoSubscriptions();
        }

        public void RecalculateSubscription(uint userId)
        {
            Subscribe(userId);
            CountVideoSubscriptions();
        }

        private void Subscribe(uint userId)
        {
            bool inRoom = IsRemoteUsersRoomSubscribable(userId);
            // Audio follows the room alone. Video also needs the stream to be visible. A stream
            // that fails either test is unsubscribed, not left as it was.
            if (_connection.AvailableIncomingAudioStreams().TryGetValue(userId, out var audio))
            {
                if (inRoom) audio.Subscribe();
                else audio.Unsubscribe();
            }
            if (_connection.AvailableIncomingVideoStreams().TryGetValue(userId, out var video))
            {
                if (inRoom && video.IsVisible) video.Subscribe();
                else video.Unsubscribe();
            }
        }

        private void CountVideoSubscriptions()
        {
            // For example, if 2 videos were subscribed and a user moves into the local room, the
            // count becomes 3 and the event fires with 3. A recount that still gives 3 stays
            // silent.
            int count = _connection.AvailableIncomingVideoStreams().Values.Count(video => video.IsSubscribed);
            if (count == _numVideoSubscriptions)
                return;
            _numVideoSubscriptions = count;
            NumVideoSubscriptionChanged?.Invoke(count);
        }

        private void OnRemoteStreamStateChanged(uint userId, StreamState state) => RecalculateSubscription(userId);

        private void OnUserPanelAdded(IUserPanelStateProvider provider, uint userId, IUserPanelState userPanel)
        {
            // New panels get the room handler too, matching what OnConnected did for existing
            // panels.
            userPanel.CurrentRoomIdChanged += OnRoomChanged;
            RecalculateSubscription(userId);
        }

        private void OnUserPanelRemoved(IUserPanelStateProvider provider, uint userId, IUserPanelState userPanel) =>
            userPanel.CurrentRoomIdChanged -= OnRoomChanged;

        /// <summary>
        /// A move by any user, the local user included, can change who shares a room with whom, so
        /// every user is re-evaluated.
        /// </summary>
        private void OnRoomChanged(IUserPanelState userPanel, uint oldRoomId, uint newRoomId) => RecalculateAllSubscriptions();
    }
}
