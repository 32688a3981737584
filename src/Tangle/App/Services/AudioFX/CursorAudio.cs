using System;

namespace Tangle.App.Services.AudioFX
{
    /// <summary>
    /// Listens for the local cursor's visibility only while the cursor service is connected. It
    /// subscribes on connect (or at creation, when the service is already connected) and
    /// unsubscribes on disconnect.
    /// </summary>
    public class CursorAudio : IDisposable
    {
        private readonly ICursorStatesProvider _cursors;
        private readonly IAudioFXService _fx;
        private readonly ITangleLogger _logger;
        // The state subscribed on connect; the provider drops its own reference before it reports
        // the disconnect.
        private ICursorState _localCursor;

        public CursorAudio(ICursorStatesProvider cursors, IAudioFXService fx, ITangleLogger logger)
        {
            _cursors = cursors;
            _fx = fx;
            _logger = logger;

            _cursors.ServiceConnected += OnServiceConnected;
            _cursors.ServiceDisconnected += OnServiceDisconnected;
            if (_cursors.IsConnected) OnServiceConnected(null);
        }

        public void Dispose()
        {
            _cursors.ServiceConnected -= OnServiceConnected;
            _cursors.ServiceDisconnected -= OnServiceDisconnected;
        }

        private void OnServiceConnected(Service service)
        {
            // No cursor state means no handler is attached, so no cursor sound plays for this
            // connection.
            if (_cursors.LocalCursorState == null)
            {
                _logger.Error("Service connected but LocalCursorState == null");
                return;
            }
            _localCursor = _cursors.LocalCursorState;
            _localCursor.IsVisibleChanged += OnVisibilityChanged;
        }

        private void OnServiceDisconnected(Service service, ServiceDisconnectReason reason)
        {
            if (_localCursor == null) return;
            _localCursor.IsVisibleChanged -= OnVisibilityChanged;
            _localCursor = null;
        }

        private void OnVisibilityChanged(ICursorState cursor, bool visible)
        {
            _fx.Play(visible ? AudioKey.MOVEMODECURSOR_ON : AudioKey.MOVEMODECURSOR_OFF, 1f);
        }
    }
}
