/*
 * Marks one analytics session: construction tracks a session start and registers the editor flag
 * and version string as persistent properties, and Dispose tracks the session end, so the object's
 * lifetime bounds the session.
 */
using System;

namespace Tangle.AnalyticsProvider
{
    public class AppAnalytics : IDisposable
    {
        private readonly IAnalyticsProvider _analytics;
        
        public AppAnalytics(IAnalyticsProvider analytics, bool isEditor, AppVersion version)
        {
            _analytics = analytics;
            
            _analytics.Track(TrackedEvent.SessionStart);
            _analytics.RegisterPersistentProperty(PersistentProperty.IsEditor,  isEditor);
            _analytics.RegisterPersistentProperty(PersistentProperty.TangleVersion, version.ToString());
        }

        public void Dispose()
        {
            _analytics.Track(TrackedEvent.SessionEnd);
        }
    }
}
