/*
 * Session service holding panel states keyed by uint id plus the local user's writable panel, with
 * events as entries are added or removed.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Tangle
{
    public interface IUserPanelStateProvider : ISessionService
    {
        IReadOnlyDictionary<uint, IUserPanelState> UserPanelStates { get; }

        ILocalUserPanelState LocalUserPanel { get; }

        event Action<IUserPanelStateProvider, uint, IUserPanelState> UserPanelStateAdded;

        event Action<IUserPanelStateProvider, uint, IUserPanelState> UserPanelStateRemoved;
    }
}
