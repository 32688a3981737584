/*
 * Plays a door sound whenever RoomOperations reports a room's state change. The handler is
 * attached in the constructor and removed in Dispose.
 */
using System;
using JalroLix.AbsurdServer;
using Tangle.App.Services.AudioFX;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Plays a door sound when a room is opened or closed.
    /// </summary>
    public class RoomAudio : IDisposable
    {
        private readonly RoomOperations _rooms;
        private readonly IAudioFXService _fx;

        public RoomAudio(RoomOperations rooms, IAudioFXService fx)
        {
            _rooms = rooms;
            _fx = fx;
            _rooms.RoomStateChanged += OnRoomStateChanged;
        }

        public void Dispose() => _rooms.RoomStateChanged -= OnRoomStateChanged;

        /// <summary>
        /// Only Open plays the opening sound; every other state plays the closing sound.
        /// </summary>
        private void OnRoomStateChanged(Bit<RoomBitModel> room, RoomBitModel.RoomState state) =>
            _fx.Play(state == RoomBitModel.RoomState.Open ? AudioKey.DOOR_OPEN : AudioKey.DOOR_CLOSE, 1f);
    }
}
