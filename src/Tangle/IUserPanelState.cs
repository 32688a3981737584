/*
 * Read-only panel state for one user: current room, mic, video, screen share, transition flag,
 * overlay, fingie value and status. Each has a change event that passes the panel and the new
 * value. The room event passes two room ids.
 */
#nullable enable
using System;

namespace Tangle
{
    public interface IUserPanelState
    {
        /// <summary>
        /// Flags enum: NiceTowne is bit 0 and JokeDungeon is bit 1, so both together give 3. Test
        /// it with HasFlag or a mask, not equality.
        /// </summary>
        [Flags]
        public enum PanelOverlayState
        {
            None = 0,
            NiceTowne = 1 << 0,
            JokeDungeon = 1 << 1,
            /// <summary>
            /// The upper-case names are aliases with the same values, so they are interchangeable,
            /// and ToString may return either spelling.
            /// </summary>
            NONE = None,
            NICE_TOWNE = NiceTowne,
            JOKE_DUNGEON = JokeDungeon,
        }

        uint CurrentRoomId { get; }

        bool IsMicOn { get; }

        bool IsVideoOn { get; }

        bool IsScreenShareOn { get; }

        bool IsTransitioning { get; }

        PanelOverlayState OverlayState { get; }

        float FingieState { get; }

        string UserStatus { get; }

        event Action<IUserPanelState, uint, uint> CurrentRoomIdChanged;

        event Action<IUserPanelState, bool>IsMicOnChanged;

        event Action<IUserPanelState, PanelOverlayState> OverlayChanged;

        event Action<IUserPanelState, float> FingieStateChanged;

        event Action<IUserPanelState, string> UserStatusChanged;

        event Action<IUserPanelState, bool> IsVideoOnChanged;

        event Action<IUserPanelState, bool> IsScreenShareOnChanged;

        event Action<IUserPanelState, bool> IsTransitioningChanged;
    }
}
