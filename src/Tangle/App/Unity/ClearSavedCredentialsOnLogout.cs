using System;
using Tangle.App.Preferences;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Logging out disconnects the client on request; the remembered token is then forgotten, so
    /// the next start asks for credentials again.
    /// </summary>
    public class ClearSavedCredentialsOnLogout : IDisposable
    {
        private readonly IClient _client;
        private readonly IPreferencesProvider _preferences;

        public ClearSavedCredentialsOnLogout(IClient client, IPreferencesProvider preferences)
        {
            _client = client;
            _preferences = preferences;
            _client.Disconnected += OnClientDisconnected;
        }

        public void Dispose() => _client.Disconnected -= OnClientDisconnected;

        private void OnClientDisconnected(ClientDisconnectReason reason)
        {
            if (reason.IsT0)
                _preferences.Authentication.SetValue(string.Empty);
        }
    }
}
