/*
 * Disconnects a client when any of the given monitors raises AuthorizationInvalid. The constructor
 * subscribes to every monitor in the list, and Dispose unsubscribes from that same list.
 */
using System;
using System.Collections.Generic;
using JalroLix.AbsurdServer;

namespace Tangle
{
    public class ClientAuthorizationEnforcer : IDisposable
    {
        private readonly List<IClientAuthorizationMonitor> _monitors;
        private readonly Client _client;

        public ClientAuthorizationEnforcer(List<IClientAuthorizationMonitor> monitors, Client client)
        {
            _monitors = monitors;
            _client = client;
            foreach (var monitor in _monitors) monitor.AuthorizationInvalid += OnAuthorizationInvalid;
        }

        public void Dispose()
        {
            foreach (var monitor in _monitors) monitor.AuthorizationInvalid -= OnAuthorizationInvalid;
        }

        private void OnAuthorizationInvalid(IAuthorizationMonitor monitor)
        {
            // Once the client is Disconnected, later reports, including reports from other
            // monitors, do not call Disconnect again.
            if (_client.ConnectionState != ClientConnectionState.Disconnected)
                _client.Disconnect(new InvalidAuthorization(monitor));
        }
    }
}
