using System;
using Tangle.App.Services.AudioFX;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Plays the move mode sound when the toolbar enters move mode and its off sound when it
    /// returns to select mode.
    /// </summary>
    public class NavigationToolbarAudio : IDisposable
    {
        private readonly INavigationToolbar _toolbar;
        private readonly IAudioFXService _fx;

        public NavigationToolbarAudio(INavigationToolbar toolbar, IAudioFXService fx)
        {
            _toolbar = toolbar;
            _fx = fx;
            _toolbar.NavigationModeChanged += OnNavigationModeChanged;
        }

        public void Dispose() => _toolbar.NavigationModeChanged -= OnNavigationModeChanged;

        private void OnNavigationModeChanged(NavigationMode mode) =>
            _fx.Play(mode == NavigationMode.Move ? AudioKey.MOVEMODECURSOR_ON : AudioKey.MOVEMODECURSOR_OFF, 1f);
    }
}
