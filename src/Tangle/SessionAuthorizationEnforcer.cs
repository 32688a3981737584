/*
 * Disconnects a session when any monitor in the list raises AuthorizationInvalid. The constructor
 * subscribes to each monitor, and Dispose removes those same handlers.
 */
using System;
using System.Collections.Generic;
using JalroLix.AbsurdServer;

namespace Tangle
{
    public class SessionAuthorizationEnforcer : IDisposable
    {
        private readonly List<ISessionAuthorizationMonitor> _monitors;
        private readonly Session _session;

        public SessionAuthorizationEnforcer(List<ISessionAuthorizationMonitor> monitors, Session session)
        {
            _monitors = monitors;
            _session = session;
            foreach (var monitor in _monitors) monitor.AuthorizationInvalid += OnAuthorizationInvalid;
        }

        public void Dispose()
        {
            foreach (var monitor in _monitors) monitor.AuthorizationInvalid -= OnAuthorizationInvalid;
        }

        private void OnAuthorizationInvalid(IAuthorizationMonitor monitor)
        {
            // A session that is already Disconnected is left alone, so reports arriving after that
            // do not call Disconnect again.
            if (_session.ConnectionState != SessionConnectionState.Disconnected)
                _session.Disconnect(new InvalidAuthorization(monitor));
        }
    }
}
