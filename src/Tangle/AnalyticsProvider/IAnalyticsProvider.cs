/*
 * Defines the analytics contract: an IAnalyticsProvider that identifies the user, records named
 * events with optional properties or timing, and keeps properties attached to later events, plus
 * the enums that name those events, properties and profile fields. Every call site passes enum
 * members rather than free strings, so the set of reportable names is fixed here.
 */
using System.Collections.Generic;

namespace Tangle.AnalyticsProvider
{
    /// <summary>
    /// Product analytics: who the user is, events with optional properties, and properties sent
    /// with every later event.
    /// </summary>
    public interface IAnalyticsProvider
    {
        void SetUserID(string id);
        void SetUserAlias(string alias);
        void SetUserProfile(PersonalStringDetails details, string value);
        void SetUserProfile(PersonalIntDetails details, int value);
        /// <summary>
        /// Adds to the stored profile number rather than replacing it, unlike SetUserProfile with
        /// an int.
        /// </summary>
        void IncrementUserProfile(PersonalIntDetails details, int incrementAmount);

        void Track(TrackedEvent trackedEvent);
        void Track(TrackedEvent trackedEvent, string label, string value);
        /// <summary>
        /// The dictionary form carries any number of key–value properties; the label/value overload
        /// above carries exactly one.
        /// </summary>
        void Track(TrackedEvent trackedEvent, Dictionary<string, string> properties);
        /// <summary>
        /// Start and stop are keyed by the same TrackedEvent, so one event can only have one timing
        /// in flight at a time.
        /// </summary>
        void StartTimedTrack(TrackedEvent trackedEvent);
        void StopTimedTrack(TrackedEvent trackedEvent);

        void RegisterPersistentProperty(PersistentProperty key, bool value);
        void RegisterPersistentProperty(PersistentProperty key, string value);
        /// <summary>
        /// Leaves an existing value in place; RegisterPersistentProperty overwrites it.
        /// </summary>
        void RegisterPersistentPropertyIfDoesNotExist(PersistentProperty key, string value);
        void UnregisterPersistentProperty(PersistentProperty key);
        /// <summary>
        /// Clears both the user identity and every persistent property in one call.
        /// </summary>
        void WipeAllIdentifiersAndProperties();

        void SendQueuedData();
    }

    /// <summary>Tracked by name, so a member's name is its event's name.</summary>
    public enum TrackedEvent
    {
        /// <summary>
        /// Renaming any member changes the event name that is reported, because events are tracked
        /// by name.
        /// </summary>
        SessionStart,
        SessionEnd,
        LoggedIn,
        JoinedServer,
        LeftServer,
        ChangedRoom,
        RoomStateChange,
        RealtimeMessage,
        CreatedBit,
        DeletedBit,
        AudioTransmitting,
        VideoTransmitting,
        ScreenSharing,
        EnvironmentalVolume,
        PerUserVolume,
        Fingies,
        SetStatus,
        NiceTowne,
        JokeDungeon,
        ClearOverlay,
        ERR_UnexpectedDisconnect,
        ERR_NoServerAccess,
        ERR_VersionTooOld,
        ERR_AuthTokenExpired,
        ERR_UserAccountDoesNotExist,
        ERR_WrongPassword,
        ERR_AuthServerFailed,
    }

    /// <summary>
    /// Keys for RegisterPersistentProperty, sent with every event after registration until
    /// unregistered or wiped.
    /// </summary>
    public enum PersistentProperty
    {
        IsEditor,
        TangleVersion,
        ServerName,
        ServerUUID,
        IsProServer,
    }

    public enum PersonalStringDetails
    {
        Email,
        Name,
    }

    public enum PersonalIntDetails
    {
        TotalServerJoins,
    }
}
