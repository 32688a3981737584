/*
 * Holds avatar states keyed by uint id plus the local user's writable state, and raises events as
 * entries are added to or removed from that map.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Tangle.Avatar;

namespace Tangle.Avatar
{
    public interface IAvatarStateProvider
    {
        IReadOnlyDictionary<uint, IAvatarState> AvatarStates { get; }

        ILocalAvatarState LocalAvatarState { get; }

        event Action<IAvatarStateProvider, uint, IAvatarState> AvatarStateAdded;

        event Action<IAvatarStateProvider, uint, IAvatarState> AvatarStateRemoved;

        IAvatarState GetOrGenerateAvatarState(uint userId);
    }
}
