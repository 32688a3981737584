/*
 * Plays the door-knock sound at volume 1 when either a knock request process or a knock response
 * process begins. Dispose detaches both handlers.
 */
using System;

namespace Tangle.App.Services.AudioFX
{
    public class KnockAudio : IDisposable
    {
        private readonly IKnockService _knock;
        private readonly IAudioFXService _fx;

        public KnockAudio(IKnockService knock, IAudioFXService fx)
        {
            _knock = knock;
            _fx = fx;

            _knock.KnockRequestProcessBegan += OnKnockRequestProcessBegan;
            _knock.KnockResponseProcessBegan += OnKnockResponseProcessBegan;
        }

        public void Dispose()
        {
            _knock.KnockRequestProcessBegan -= OnKnockRequestProcessBegan;
            _knock.KnockResponseProcessBegan -= OnKnockResponseProcessBegan;
        }

        /// <summary>
        /// The service and process arguments are ignored; only the event itself matters.
        /// </summary>
        private void OnKnockRequestProcessBegan(IKnockService arg1, KnockRequestProcess arg2)
        {
            _fx.Play(AudioKey.DOOR_KNOCK, 1f);
        }

        private void OnKnockResponseProcessBegan(IKnockService arg1, KnockResponseProcess arg2)
        {
            _fx.Play(AudioKey.DOOR_KNOCK, 1f);
        }
    }
}
