/*
 * Maps each avatar customization UI event to its own sound effect, played at volume 1. The five
 * handlers are attached in the constructor and detached in Dispose, so after Dispose the UI events
 * no longer play sounds.
 */
using System;

namespace Tangle.App.Services.AudioFX
{
    public class AvatarCustomizationAudio : IDisposable
    {
        private readonly IAvatarCustomizationUI _ui;
        private readonly IAudioFXService _fx;

        public AvatarCustomizationAudio(IAvatarCustomizationUI ui, IAudioFXService fx)
        {
            _ui = ui;
            _fx = fx;

            _ui.AvatarReset += OnAvatarReset;
            _ui.AvatarRandomized += OnAvatarRandomized;
            _ui.AvatarSaved += OnAvatarSaved;
            _ui.AvatarClothingChanged += OnAvatarClothingChanged;
            _ui.AvatarBodyFeatureChanged += OnAvatarBodyFeatureChanged;
        }

        public void Dispose()
        {
            // Each handler is a method group on this instance, so removal matches the delegates
            // added in the constructor; a handler added or removed on one side must also change on
            // the other.
            _ui.AvatarReset -= OnAvatarReset;
            _ui.AvatarRandomized -= OnAvatarRandomized;
            _ui.AvatarSaved -= OnAvatarSaved;
            _ui.AvatarClothingChanged -= OnAvatarClothingChanged;
            _ui.AvatarBodyFeatureChanged -= OnAvatarBodyFeatureChanged;
        }

        private void OnAvatarReset()
        {
            _fx.Play(AudioKey.AVATAR_RESET, 1f);
        }
        
        private void OnAvatarRandomized()
        {
            _fx.Play(AudioKey.AVATAR_RANDOMIZE, 1f);
        }
        
        private void OnAvatarSaved()
        {
            _fx.Play(AudioKey.AVATAR_SAVE, 1f);
        }
        
        private void OnAvatarClothingChanged()
        {
            _fx.Play(AudioKey.AVATAR_CHANGE_CLOTHING, 1f);
        }

        private void OnAvatarBodyFeatureChanged()
        {
            _fx.Play(AudioKey.AVATAR_CHANGE_BODY, 1f);
        }
    }
}
