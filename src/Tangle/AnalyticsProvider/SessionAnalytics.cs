/*
 * Brackets a server session in analytics: on connect it registers the server name, UUID and pro
 * status as persistent properties and tracks the join, and on disconnect it tracks the leave and
 * removes those same properties. Handlers are attached in the constructor and removed in Dispose.
 */
using System;

namespace Tangle.AnalyticsProvider
{
    public class SessionAnalytics : IDisposable
    {
        private readonly Session _session;
        private readonly IAnalyticsProvider _analytics;
        private readonly IFeatureSet _featureSet;

        public SessionAnalytics(Session session, IFeatureSet featureSet, IAnalyticsProvider analytics)
        {
            _session = session;
            _analytics = analytics;
            _featureSet = featureSet;

            _session.Connected += OnSessionConnected;
            _session.Disconnected += OnSessionDisconnected;
        }

        public void Dispose()
        {
            _session.Connected -= OnSessionConnected;
            _session.Disconnected -= OnSessionDisconnected;
        }

        private void OnSessionConnected()
        {
            _analytics.RegisterPersistentProperty(PersistentProperty.ServerName, _session.Context.ServerInfo.name);
            _analytics.RegisterPersistentProperty(PersistentProperty.ServerUUID,  _session.Context.ServerInfo.uuid);
            // Pro status is read once here, so a later privilege change is not reflected until the
            // next connect.
            _analytics.RegisterPersistentProperty(PersistentProperty.IsProServer,  _featureSet.HasProPrivileges());
            
            _analytics.Track(TrackedEvent.JoinedServer);
            _analytics.IncrementUserProfile(PersonalIntDetails.TotalServerJoins, 1);
        }

        private void OnSessionDisconnected(SessionDisconnectReason reason)
        {
            // Service and user disconnects additionally track an unexpected-disconnect event;
            // requested and internal disconnects add nothing.
            reason.Switch(
                requestedDisconnect => { },
                
                serviceDisconnect => _analytics.Track(TrackedEvent.ERR_UnexpectedDisconnect),
                
                userDisconnect => _analytics.Track(TrackedEvent.ERR_UnexpectedDisconnect),
                
                disconnectInternal => { });
            
            // Every disconnect reason reaches this leave event.
            _analytics.Track(TrackedEvent.LeftServer);
            
            // Unregisters exactly the three properties registered on connect.
            _analytics.UnregisterPersistentProperty(PersistentProperty.ServerName);
            _analytics.UnregisterPersistentProperty(PersistentProperty.ServerUUID);
            _analytics.UnregisterPersistentProperty(PersistentProperty.IsProServer);
        }
    }
}
