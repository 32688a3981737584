/*
 * Writable form of a panel state for the local user, with one setter per IUserPanelState property:
 * room, mic, video, screen share, transition, overlay, fingie value and status.
 */
#nullable enable

namespace Tangle
{
    public interface ILocalUserPanelState : IUserPanelState
    {
        void SetCurrentRoomIdTo(uint newRoomId);

        void SetMic(bool micOn);

        void SetVideo(bool videoOn);

        void SetScreenShare(bool screenShareOn);

        void SetTransitioning(bool transitioning);

        void SetOverlayState(IUserPanelState.PanelOverlayState overlayState);

        void SetFingieState(float fingieState);

        void SetUserStatus(string userStatus);
    }
}
