/*
 * Tracks one analytics event each time the room operations report a room state change, tagged with
 * the new state's name; the subscription lasts from construction until Dispose.
 */
using System;
using JalroLix.AbsurdServer;

namespace Tangle.AnalyticsProvider
{
    public class RoomOperationsAnalytics : IDisposable
    {
        private readonly RoomOperations _roomOperations;
        private readonly IAnalyticsProvider _analytics;

        public RoomOperationsAnalytics(RoomOperations roomOperations, IAnalyticsProvider analytics)
        {
            _roomOperations = roomOperations;
            _analytics = analytics;

            _roomOperations.RoomStateChanged += OnRoomStateChanged;
        }

        public void Dispose()
        {
            _roomOperations.RoomStateChanged -= OnRoomStateChanged;
        }

        private void OnRoomStateChanged(Bit<RoomBitModel> bit, RoomBitModel.RoomState state)
        {
            // The bit argument is unused; only the state's enum name is sent.
            _analytics.Track(TrackedEvent.RoomStateChange, "state", state.ToString());
        }
    }
}
