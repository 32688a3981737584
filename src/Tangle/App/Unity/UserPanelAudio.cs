/*
 * Plays a join sound when a user panel is added and a leave sound when one is removed. Both
 * handlers are attached in the constructor and removed in Dispose. Only other users produce a
 * sound: each handler compares the panel with the provider's local panel and plays nothing for the
 * local user.
 */
using System;
using Tangle.App.Services.AudioFX;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Plays a sound when another user joins or leaves the session.
    /// </summary>
    public class UserPanelAudio : IDisposable
    {
        private readonly IUserPanelStateProvider _userPanels;
        private readonly IAudioFXService _fx;

        public UserPanelAudio(IUserPanelStateProvider userPanels, IAudioFXService fx)
        {
            _userPanels = userPanels;
            _fx = fx;
            _userPanels.UserPanelStateAdded += OnUserPanelStateAdded;
            _userPanels.UserPanelStateRemoved += OnUserPanelStateRemoved;
        }

        public void Dispose()
        {
            _userPanels.UserPanelStateAdded -= OnUserPanelStateAdded;
            _userPanels.UserPanelStateRemoved -= OnUserPanelStateRemoved;
        }

        private void OnUserPanelStateAdded(IUserPanelStateProvider provider, uint userId, IUserPanelState state)
        {
            // The local panel is compared by reference. When the provider has no local panel yet,
            // every added panel plays the sound.
            if (state != provider.LocalUserPanel) _fx.Play(AudioKey.USER_JOIN, 1f);
        }

        private void OnUserPanelStateRemoved(IUserPanelStateProvider provider, uint userId, IUserPanelState state)
        {
            // The same comparison is made on removal, so the local user leaving plays no sound.
            if (state != provider.LocalUserPanel) _fx.Play(AudioKey.USER_LEAVE, 1f);
        }
    }
}
