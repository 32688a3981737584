/*
 * Sets the avatar's talking flag from mouth-openness updates of the bound state, counting values
 * above minOpenness as talking.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Tangle.Avatar.Unity
{
    public class TalkingMotor : AvatarMotor
    {
        [Range(0, 1)]
        [SerializeField] private float minOpenness = 0.1f;

        private Avatar _avatar;
        private IAvatarState _state;

        public override void Unbind()
        {
            if (_state is not null)
            {
                _state.MouthOpennessChanged -= OnMouthOpennessChanged;
            }

            _avatar = null;
            _state = null;
        }

        public override void BindTo(Avatar avatar, IAvatarState state)
        {
            // Unbinding first removes the handler from any previously bound state.
            Unbind();

            _avatar = avatar;
            _state = state;

            if (_state is not null)
            {
                _state.MouthOpennessChanged += OnMouthOpennessChanged;
            }
        }

        private void OnMouthOpennessChanged(IAvatarState state, float mouthOpenness)
        {
            // Runs on every update and sets the flag each time, not only when it changes.
            _avatar.Reactions.SetTalking(mouthOpenness > minOpenness);
        }
    }
}
