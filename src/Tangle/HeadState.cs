/*
 * Declares the contracts for cursor state in a session. A provider keyed by user ID signals when
 * cursor states are added or removed and exposes the local cursor. Each cursor state carries a
 * settable position and visibility that raise change events.
 */
using System;
using OneOf;
using OneOf.Types;
using Tangle.Avatar;
using TangleDarkRiftCommon;

namespace Tangle
{
    public interface ICursorStatesProvider : ISessionService
    {
        event Action<ICursorStatesProvider, ICursorState> CursorStateAdded;
        event Action<ICursorStatesProvider, ICursorState> CursorStateRemoved;
        ICursorState LocalCursorState { get; }
        System.Collections.Generic.IReadOnlyDictionary<TangleUserId, ICursorState> CursorStates { get; }
    }
    
    public interface ICursorState
    {
        event Action<ICursorState, Float3> PositionChanged;
        event Action<ICursorState, bool> IsVisibleChanged;
        
        TangleSessionId TangleSessionId { get; }
        TangleUserId TangleUserId { get; }
        Float3 Position { get; set; }
        bool IsVisible { get; set; }
    }
}
