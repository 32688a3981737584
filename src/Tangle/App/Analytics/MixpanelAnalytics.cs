using System;
using mixpanel;
using System.Collections.Generic;
using Tangle.AnalyticsProvider;
using UnityEngine;
using Value = mixpanel.Value;

namespace Tangle.App.Analytics
{
    /// <summary>
    /// Implements the analytics provider through the static Mixpanel client, so every instance
    /// shares one client state.
    /// </summary>
    public class MixpanelAnalytics : IAnalyticsProvider, IDisposable
    {
        public MixpanelAnalytics(AppVersion version)
        {
            // Init runs before the opt-in or opt-out calls, so the tracking choice applies to the
            // initialized client.
            Mixpanel.Init();

            // Tracking is off in the editor and whenever the revision number is zero, so only
            // builds with a nonzero revision send data.
            if (Application.isEditor || version.Revision == 0)
            {
                Mixpanel.OptOutTracking();
            }
            else
            {
                Mixpanel.OptInTracking();
            }
        }

        public void SetUserID(string id) => Mixpanel.Identify(id);

        public void SetUserAlias(string alias) => Mixpanel.Alias(alias);

        public void SetUserProfile(PersonalStringDetails details, string value)
        {
            switch (details)
            {
                // Email and Name go through their dedicated People properties rather than a
                // generic Set call.
                case PersonalStringDetails.Email:
                {
                    Mixpanel.People.Email = value;
                    break;
                }
                case PersonalStringDetails.Name:
                {
                    Mixpanel.People.Name = value;
                    break;
                }
                default:
                {
                    // Profile fields without a dedicated property are stored under the enum
                    // member's name, so renaming a member changes the key sent.
                    Mixpanel.People.Set(details.ToString(), value);
                    break;
                }
            }
        }

        public void SetUserProfile(PersonalIntDetails details, int value) => Mixpanel.People.Set(details.ToString(), value);

        public void IncrementUserProfile(PersonalIntDetails details, int incrementAmount) => Mixpanel.People.Increment(details.ToString(), incrementAmount);

        public void Track(TrackedEvent trackedEvent) => Mixpanel.Track(trackedEvent.ToString());

        public void Track(TrackedEvent trackedEvent, string label, string value) => Track(trackedEvent, new Dictionary<string, string> { { label, value } });

        /// <summary>
        /// Each property becomes one key of the event's Value. An empty dictionary still sends the
        /// event, just with no properties.
        /// </summary>
        public void Track(TrackedEvent trackedEvent, Dictionary<string, string> properties)
        {
            Value propValue = new Value();

            foreach (KeyValuePair<string, string> property in properties)
            {
                propValue[property.Key] = property.Value;
            }

            Mixpanel.Track(trackedEvent.ToString(), propValue);
        }

        public void StartTimedTrack(TrackedEvent trackedEvent) => Mixpanel.StartTimedEvent(trackedEvent.ToString());

        /// <summary>
        /// Tracking an event with the same name as a started timed event ends the timer, so the
        /// name must match the one passed to StartTimedTrack.
        /// </summary>
        public void StopTimedTrack(TrackedEvent trackedEvent) => Mixpanel.Track(trackedEvent.ToString());

        /// <summary>
        /// Registers a property that will be included in all events. This property is persistent and will be sent for all future events.
        /// </summary>
        public void RegisterPersistentProperty(PersistentProperty key, bool value) => Mixpanel.Register(key.ToString(), value);

        /// <summary>
        /// Registers a property that will be included in all events. This property is persistent and will be sent for all future events.
        /// </summary>
        public void RegisterPersistentProperty(PersistentProperty key, string value) => Mixpanel.Register(key.ToString(), value);

        /// <summary>
        /// Registers a super property that is only assigned if a value is not yet assigned for the given name. For instance, "First Login Date" should probably only ever be set once, ever. This call will disregard the new value if the property already exists, and not send the update to Mixpanel.
        /// </summary>
        public void RegisterPersistentPropertyIfDoesNotExist(PersistentProperty key, string value) => Mixpanel.RegisterOnce(key.ToString(), value);

        /// <summary>
        /// Stop registering a property, so that it will be excluded from all future events. The existing property will stay in all past events, but will not be included in the future.
        /// </summary>
        public void UnregisterPersistentProperty(PersistentProperty key) => Mixpanel.Unregister(key.ToString());

        /// <summary>
        /// Clears any distinct_ids, either anonymous or identified, and deassociates future messages from the current people analytics profile on this device/browser.
        /// </summary>
        public void WipeAllIdentifiersAndProperties() => Mixpanel.Reset();

        public void SendQueuedData() => Mixpanel.Flush();

        public void Dispose()
        {
            // Flush comes before Disable so events still queued are sent before the client stops.
            Mixpanel.Flush();
            Mixpanel.Disable();
        }
    }
}
