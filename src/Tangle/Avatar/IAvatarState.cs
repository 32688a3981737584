/*
 * Read-only view of one avatar's head position and rotation, gaze, eye offset and openness, mouth
 * openness, presence, reaction and status. Each property has its own change event. Each event
 * passes the state that changed along with the new value, so one handler can serve many avatars.
 */
#nullable enable
using System;
using Tangle.Avatar;

namespace Tangle.Avatar
{
    public interface IAvatarState
    {
        Float3 Position { get; }

        Float3 Rotation { get; }

        Float2 GazeDirection { get; }

        Float2 EyeOffset { get; }

        Float2 EyeOpenness { get; }

        float MouthOpenness { get; }

        bool Present { get; }

        string Reaction { get; }

        string Status { get; }

        event Action<IAvatarState, Float3> PositionChanged;
        event Action<IAvatarState, Float3> RotationChanged;
        event Action<IAvatarState, Float2> GazeDirectionChanged;
        event Action<IAvatarState, Float2> EyeOffsetChanged;
        event Action<IAvatarState, Float2> EyeOpennessChanged;
        event Action<IAvatarState, float> MouthOpennessChanged;
        event Action<IAvatarState, bool> PresentChanged;
        event Action<IAvatarState, string> ReactionChanged;
        event Action<IAvatarState, string> StatusChanged;
    }
}
