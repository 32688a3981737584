/*
 * Defines the audio stream contracts: a disposable base that reports changes in transmitting
 * state, an incoming side that can be subscribed and unsubscribed, and an outgoing side that can
 * be published and reports the microphone's level.
 */
using System;

namespace Tangle.App.Streaming
{
    public interface IAudioStream : IDisposable
    {
        event Action<bool> TransmittingStateChanged;
    }

    public interface IAudioStreamIn : IAudioStream
    {
        bool Subscribe();
        bool Unsubscribe();
    }

    public interface IAudioStreamOut : IAudioStream
    {
        /// <summary>
        /// The microphone's level, 0 to 1.
        /// </summary>
        event Action<float> DetectedVolumeChanged;
        void SetPublishTo(bool publish);
        bool IsPublished();
    }
}
