/*
 * Reports bit creations and removals from the persistent data store to analytics, one event per
 * bit tagged with its type. Only changes flagged as originating locally are counted.
 */
using System;

namespace Tangle.AnalyticsProvider
{
    public class PersistentDataAnalytics : IDisposable
    {
        private readonly PersistentDataStore _persistentData;
        private readonly IAnalyticsProvider _analytics;
        
        public PersistentDataAnalytics(PersistentDataStore persistentData, IAnalyticsProvider analytics)
        {
            _persistentData = persistentData;
            _analytics = analytics;

            _persistentData.BitsChanged += OnBitsChanged;
        }

        public void Dispose()
        {
            _persistentData.BitsChanged -= OnBitsChanged;
        }

        private void OnBitsChanged(PersistentDataStore f, BitsChangedEventArgs eventArgs)
        {
            // Remote changes return here before either list is read.
            if (!eventArgs.originatedLocally)
                return;
            
            // Either list may be null independently; a null list is skipped, while an empty list
            // simply tracks nothing.
            if (eventArgs.createdBits != null)
            {
                foreach (var bit in eventArgs?.createdBits)
                    _analytics.Track(TrackedEvent.CreatedBit, "type", bit.type);
            }

            if (eventArgs.removedBits != null)
            {
                foreach (var bit in eventArgs.removedBits)
                    _analytics.Track(TrackedEvent.DeletedBit, "type", bit.type);
            }
        }
    }
}
