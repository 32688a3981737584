/*
 * Wires the local avatar's drag, blink and mouth controllers to the avatar state, and also feeds
 * the outgoing audio stream to the mouth controller. Teardown reaches only the mouth controller.
 */
using Tangle.App.Streaming;
using Tangle.Avatar;
using Tangle.Avatar.Unity;
using UnityEngine;

namespace Tangle.App.Unity
{

    public class LocalAvatarControls : MonoBehaviour
    {
        [SerializeField] private AvatarDragController dragController;
        [SerializeField] private AvatarBlinkController blinkController;
        [SerializeField] private AvatarMouthController mouthController;

        public void Setup(ILocalAvatarState localAvatarState, IAudioStreamOut localAudioStream)
        {
            dragController.Setup(localAvatarState);
            blinkController.Setup(localAvatarState);
            mouthController.Setup(localAvatarState, localAudioStream);
        }

        public void Teardown()
        {
            mouthController.Teardown();
        }
    }

}
