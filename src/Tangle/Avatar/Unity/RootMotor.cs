/*
 * Smoothly moves and turns this transform toward the position and rotation reported by the bound
 * state. Each change event stores a target and starts FollowLoop unless a loop is already running.
 * The shared _following flag keeps the loop to a single instance. The loop eases toward the
 * targets once per frame at EarlyUpdate, marks the avatar dirty, and stops once both targets are
 * within tolerance.
 */
using UnityEngine;
using Tangle.Unity;
using Cysharp.Threading.Tasks;

namespace Tangle.Avatar.Unity
{
    public class RootMotor : AvatarMotor
    {
        /// <summary>
        /// Units per second. The lerp factor is speed × deltaTime, so 10 at 0.016 s covers 16% of
        /// the remaining distance each frame.
        /// </summary>
        [SerializeField] private float smoothMoveSpeed = 10;
        [SerializeField] private float smoothRotateSpeed = 10;
        /// <summary>
        /// Compared against the squared distance, so 0.01 means within 0.1 units.
        /// </summary>
        [SerializeField] private float movementTolerance = 0.01f;
        /// <summary>
        /// Compared against Quaternion.Angle, so this value is in degrees.
        /// </summary>
        [SerializeField] private float rotationTolerance = 0.01f;

        private Avatar _avatar;
        private IAvatarState _state;
        private Vector3 _targetPosition;
        /// <summary>
        /// The default all-zero quaternion means no rotation has been received yet.
        /// </summary>
        private Quaternion _targetRotation;

        private bool _following;

        public override void Unbind()
        {
            if (_state is not null)
            {
                _state.PositionChanged -= OnPositionChanged;
                _state.RotationChanged -= OnRotationChanged;
            }

            _avatar = null;
            _state = null;
        }

        public override void BindTo(Avatar avatar, IAvatarState state)
        {
            Unbind();

            _avatar = avatar;
            _state = state;

            if (_state is not null)
            {
                _state.PositionChanged += OnPositionChanged;
                _state.RotationChanged += OnRotationChanged;
            }
        }

        private void OnPositionChanged(IAvatarState state, Float3 value)
        {
            _targetPosition = value.AsVector3();
            // Without this, the loop would slerp toward the all-zero quaternion when only
            // positions arrive.
            if (_targetRotation.Equals(default(Quaternion))) _targetRotation = transform.localRotation;
            // FollowLoop sets _following before its first await, so several events in one frame
            // still start only one loop.
            if (!_following) FollowLoop().Forget();
        }

        private void OnRotationChanged(IAvatarState state, Float3 value)
        {
            // Euler angles are in degrees. Until a position arrives, _targetPosition is still
            // zero, so the loop also moves toward the local origin.
            _targetRotation = Quaternion.Euler(value.AsVector3());
            if (!_following) FollowLoop().Forget();
        }

        private async UniTaskVoid FollowLoop()
        {
            var t = transform;

            _following = true;
            while (_following)
            {
                // Waiting first means the first step happens on the next frame's EarlyUpdate,
                // after all of this frame's events.
                await UniTask.NextFrame(PlayerLoopTiming.EarlyUpdate);

                t.localPosition = Vector3.Lerp(t.localPosition, _targetPosition, smoothMoveSpeed * Time.deltaTime);
                t.localRotation = Quaternion.Slerp(t.localRotation, _targetRotation, smoothRotateSpeed * Time.deltaTime);

                _avatar?.SetDirty();

                var positionMatchesTarget = (t.localPosition - _targetPosition).sqrMagnitude < movementTolerance;
                var rotationMatchesTarget = Quaternion.Angle(t.localRotation, _targetRotation) < rotationTolerance;

                // The loop ends only when position and rotation both match. A later event starts a
                // new loop.
                _following = !positionMatchesTarget || !rotationMatchesTarget;
            }
        }
    }
}
