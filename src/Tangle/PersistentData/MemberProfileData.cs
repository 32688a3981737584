/*
 * Holds a member's persisted profile as opt-in JSON: only members marked JsonProperty are
 * serialized, and unknown JSON keys are kept in AdditionalData so they survive a round trip. Each
 * property setter skips equal values and otherwise raises a changed event carrying the old and new
 * values. The UpgradeFrom overloads convert older profile shapes by chaining through the V0_1_0
 * upgrade.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tangle.PersistentData
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class MemberProfileData
    {
        private string _displayName = "";
        public event Action<MemberProfileData, string, string> DisplayNameChanged;
        
        [JsonProperty("DisplayName")]
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                var oldValue = _displayName;
                _displayName = value;
                DisplayNameChanged?.Invoke(this, oldValue, _displayName);
            }
        }
        
        private bool _wasWelcomedToServer;
        public event Action<MemberProfileData, bool, bool> WasWelcomedToServerChanged;
        
        [JsonProperty("WasWelcomedToServer")]
        public bool WasWelcomedToServer
        {
            get => _wasWelcomedToServer;
            // With the setter private, this class's public members can set the flag to true
            // through SetWasWelcomedToServerToTrue but never back to false.
            private set
            {
                if (value == _wasWelcomedToServer) return;
                var oldValue = _wasWelcomedToServer;
                _wasWelcomedToServer = value;
                WasWelcomedToServerChanged?.Invoke(this, oldValue, _wasWelcomedToServer);
            }
        }

        public void SetWasWelcomedToServerToTrue()
        {
            WasWelcomedToServer = true;
        }

        private string _avatarData = "";
        public event Action<MemberProfileData, string, string> AvatarDataChanged;
        
        [JsonProperty("AvatarData")]
        public string AvatarData
        {
            get => _avatarData;
            set
            {
                if (value == _avatarData) return;
                var oldValue = _avatarData;
                _avatarData = value;
                AvatarDataChanged?.Invoke(this, oldValue, _avatarData);
            }
        }

        /// <summary>
        /// This private field is serialized under the key LocalTimeData, not under its own name.
        /// </summary>
        [JsonProperty("LocalTimeData")]
        private string _localTimeUtcOffset = "";
        /// <summary>
        /// An unset or empty offset is reported as null rather than "".
        /// </summary>
        public string LocalTimeUtcOffset => string.IsNullOrEmpty(_localTimeUtcOffset) ? null : _localTimeUtcOffset;

        public void SetLocalTimeOffset()
        {
            // TimeSpan.ToString uses the constant format, so a UTC+05:30 zone gives "05:30:00" and
            // UTC-08:00 gives "-08:00:00".
            _localTimeUtcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString();
        }

        public override string ToString()
        {
            // This serializes only the opt-in members plus AdditionalData, so the event handlers
            // are never written.
            return JsonConvert.SerializeObject(this);
        }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData { get; set; } = new Dictionary<string, JToken>();

        public static MemberProfileData UpgradeFrom(MemberProfileDataV0_1_0 oldProfileData)
        {
            // Only display name and avatar data carry over. The welcome flag and time offset start
            // at their defaults, and no events fire because the new instance has no handlers yet.
            var newProfileData = new MemberProfileData
            {
                DisplayName = oldProfileData.DisplayName,
                AvatarData = oldProfileData.AvatarData,
            };
            return newProfileData;
        }

        public static MemberProfileData UpgradeFrom(MemberProfileDataV0_0_1 oldProfileData)
        {
            // Both older shapes go to V0_1_0 first, so a change to the V0_1_0 upgrade affects all
            // three paths.
            return UpgradeFrom(MemberProfileDataV0_1_0.UpgradeFrom(oldProfileData));
        }

        public static MemberProfileData UpgradeFrom(MemberProfileDataV0 oldProfileData)
        {
            return UpgradeFrom(MemberProfileDataV0_1_0.UpgradeFrom(oldProfileData));
        }
    }
}
