/*
 * Gives the local user a writable avatar state: it binds the given model when constructed, and
 * each setter writes one field of that model, turning Float3 and Float2 values into Unity vectors
 * first.
 */
using Tangle.Unity;
using UnityEngine;

namespace Tangle.Avatar.Normcore
{
    public class NormcoreLocalAvatarState : NormcoreAvatarState, ILocalAvatarState
    {
        public NormcoreLocalAvatarState(
            AvatarStateModel avatarStateModel,
            ITangleLogger logger)
            : base(logger)
        {
            // Because binding happens here, every setter below writes into the model passed in,
            // with no separate bind step.
            Bind(avatarStateModel);
        }

        public void SetPosition(Float3 value)
        {
            // Position and rotation both go through AsVector3; the three gaze and eye setters
            // below use AsVector2.
            AvatarStateModel.position = value.AsVector3();
        }

        public void SetRotation(Float3 value)
        {
            AvatarStateModel.rotation = value.AsVector3();
        }

        public void SetGazeDirection(Float2 value)
        {
            AvatarStateModel.gazeDirection = value.AsVector2();
        }

        public void SetEyeOffset(Float2 value)
        {
            AvatarStateModel.eyeOffset = value.AsVector2();
        }

        public void SetEyeOpenness(Float2 value)
        {
            AvatarStateModel.eyeOpenness = value.AsVector2();
        }

        public void SetMouthOpenness(float value)
        {
            // Scalar, flag and string values are stored as given, with no conversion.
            AvatarStateModel.mouthOpenness = value;
        }

        public void SetPresent(bool value)
        {
            AvatarStateModel.present = value;
        }

        public void SetReaction(string value)
        {
            AvatarStateModel.reaction = value;
        }

        public void SetStatus(string value)
        {
            AvatarStateModel.status = value;
        }
    }
}
