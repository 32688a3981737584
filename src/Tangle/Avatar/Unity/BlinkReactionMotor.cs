/*
 * Turns eye-openness updates from the bound avatar state into a blink flag on the serialized
 * reactions component.
 */
using Tangle.Unity;
using UnityEngine;

namespace Tangle.Avatar.Unity
{
    public class BlinkReactionMotor : AvatarMotor
    {
        [SerializeField] private AvatarReactions avatarReactions;

        private IAvatarState _state;

        public override void Unbind()
        {
            if (_state is not null) _state.EyeOpennessChanged -= OnEyeOpennessChanged;
            _state = null;
        }

        public override void BindTo(Avatar avatar, IAvatarState state)
        {
            // Unbinding first drops any earlier subscription, so rebinding never leaves two
            // handlers attached. A null state throws only after that unbind.
            Unbind();

            if (state is null)
                throw new System.ArgumentNullException(nameof(state));

            _state = state;
            _state.EyeOpennessChanged += OnEyeOpennessChanged;
        }

        private void OnEyeOpennessChanged(IAvatarState state, Float2 openness)
        {
            // The avatar blinks when either eye is below half open. For example, openness (0.8,
            // 0.3) has a minimum of 0.3, so blink is set to true.
            avatarReactions.SetBlink(Mathf.Min(openness.X, openness.Y) < 0.5f);
        }
    }
}
