/*
 * Writable form of an avatar state for the local user: each setter matches a property of the same
 * name inherited from IAvatarState.
 */
#nullable enable
using Tangle.Avatar;

namespace Tangle.Avatar
{
    public interface ILocalAvatarState : IAvatarState
    {
        void SetPosition(Float3 value);

        void SetRotation(Float3 value);

        void SetGazeDirection(Float2 value);

        void SetEyeOffset(Float2 value);

        void SetEyeOpenness(Float2 value);

        void SetMouthOpenness(float value);

        void SetPresent(bool value);

        void SetReaction(string value);

        void SetStatus(string value);
    }
}
