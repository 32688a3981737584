/*
 * Drives the local avatar's mouth openness from the volume detected on the local audio stream,
 * holding it at zero while the stream isn't published. Setup subscribes to volume changes and
 * Teardown unsubscribes, so each Setup needs a matching Teardown.
 */
using Tangle.App.Streaming;
using Tangle.Avatar;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class AvatarMouthController : MonoBehaviour
    {
        ILocalAvatarState _localAvatarState;
        IAudioStreamOut _localAudioStream;

        public void Setup(ILocalAvatarState localAvatarState, IAudioStreamOut localAudioStream)
        {
            _localAvatarState = localAvatarState;
            _localAudioStream = localAudioStream;
            _localAudioStream.DetectedVolumeChanged += OnDetectedVolumeChanged;
        }

        public void Teardown()
        {
            if (_localAudioStream != null)
                _localAudioStream.DetectedVolumeChanged -= OnDetectedVolumeChanged;
        }
        
        void OnDetectedVolumeChanged(float volume)
        {
            // Volume keeps arriving while unpublished, so the mouth is closed explicitly.
            if (_localAudioStream.IsPublished())
                _localAvatarState.SetMouthOpenness(volume);
            else
                _localAvatarState.SetMouthOpenness(0);
        }
    }
}
