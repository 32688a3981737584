/*
 * Tracks the local user's panel activity: room changes, overlay switches, fingie level and status
 * edits each become an analytics event. Subscription has two levels: the constructor listens for
 * the panel service connecting and disconnecting, and on connect handlers attach to the local
 * panel, which is stored so the same object can be detached on disconnect. Dispose removes only
 * the service-level handlers.
 */
using System;

namespace Tangle.AnalyticsProvider
{
    public class UserPanelAnalytics : IDisposable
    {
        private readonly IUserPanelStateProvider _userPanels;
        private readonly IAnalyticsProvider _analytics;
        // The panel subscribed on connect; the provider drops its own reference before it reports
        // the disconnect.
        private IUserPanelState _localPanel;

        public UserPanelAnalytics(IUserPanelStateProvider userPanels, IAnalyticsProvider analytics)
        {
            _userPanels = userPanels;
            _analytics = analytics;

            _userPanels.ServiceConnected += OnUserPanelsServiceConnected;
            _userPanels.ServiceDisconnected += OnUserPanelsServiceDisconnected;
        }

        public void Dispose()
        {
            _userPanels.ServiceConnected -= OnUserPanelsServiceConnected;
            _userPanels.ServiceDisconnected -= OnUserPanelsServiceDisconnected;
        }

        private void OnUserPanelsServiceConnected(Service _)
        {
            // Handlers attach to whatever panel the provider holds at connect time; this stored
            // reference is the only way to detach them later.
            _localPanel = _userPanels.LocalUserPanel;
            _localPanel.CurrentRoomIdChanged += OnLocalUserPanelRoomChanged;
            _localPanel.OverlayChanged += OnLocalUserPanelOverlayChanged;
            _localPanel.FingieStateChanged += OnLocalUserPanelFingieLevelChanged;
            _localPanel.UserStatusChanged += OnLocalUserPanelStatusChanged;
        }

        private void OnUserPanelsServiceDisconnected(Service _, ServiceDisconnectReason reason)
        {
            // A disconnect with no prior connect has nothing to detach.
            if (_localPanel == null)
                return;
			
            _localPanel.CurrentRoomIdChanged -= OnLocalUserPanelRoomChanged;
            _localPanel.OverlayChanged -= OnLocalUserPanelOverlayChanged;
            _localPanel.FingieStateChanged -= OnLocalUserPanelFingieLevelChanged;
            _localPanel.UserStatusChanged -= OnLocalUserPanelStatusChanged;
            // Clearing the field makes a repeated disconnect a no-op.
            _localPanel = null;
        }

        private void OnLocalUserPanelRoomChanged(IUserPanelState userPanel, uint oldRoomId, uint newRoomId)
        {
            _analytics.Track(TrackedEvent.ChangedRoom);
        }

        private void OnLocalUserPanelOverlayChanged(IUserPanelState userPanel, IUserPanelState.PanelOverlayState state)
        {
            switch (state)
            {
                case IUserPanelState.PanelOverlayState.NONE:
                    _analytics.Track(TrackedEvent.ClearOverlay);
                    break;
                case IUserPanelState.PanelOverlayState.NICE_TOWNE:
                    _analytics.Track(TrackedEvent.NiceTowne);
                    break;
                case IUserPanelState.PanelOverlayState.JOKE_DUNGEON:
                    _analytics.Track(TrackedEvent.JokeDungeon);
                    break;
                default:
                    // Any overlay value beyond the three listed throws from inside the event
                    // handler, so the exception reaches whoever raised the event.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void OnLocalUserPanelFingieLevelChanged(IUserPanelState panel, float level)
        {
            // Invariant culture keeps the decimal point a dot, e.g. 0.5 is sent as "0.5" rather
            // than "0,5" under a comma-decimal locale.
            _analytics.Track(TrackedEvent.Fingies, "level", 
                level.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private void OnLocalUserPanelStatusChanged(IUserPanelState panel, string status)
        {
            // Only the length is sent, never the status text; null and empty both give 0, and
            // "brb" gives 3.
            int length = string.IsNullOrEmpty(status) ? 0 : status.Length;
            _analytics.Track(TrackedEvent.SetStatus, "length",  length.ToString());
        }
    }
}
