/*
 * Builds a MemberProfileData from a JObject. A null input gives a default instance. An empty
 * DisplayName is filled from the older lowercase "displayName" key when it ends up in
 * AdditionalData.
 */
using JalroLix.AbsurdServer;
using Newtonsoft.Json.Linq;
using Tangle.PersistentData;

namespace Tangle
{
    public static class MemberProfileDataParser
    {
        public static MemberProfileData ParseFromJObject(JObject jObject)
        {
            if (jObject == null)
                return new MemberProfileData();
            
            var parsedProfileData = jObject.ToObject<MemberProfileData>();

            // Fall back to V0 displayName
            if (string.IsNullOrEmpty(parsedProfileData.DisplayName))
            {
                // A profile in the older shape maps its name only into AdditionalData, so without
                // this the name would stay empty.
                if (parsedProfileData.AdditionalData != null &&
                    parsedProfileData.AdditionalData.ContainsKey("displayName"))
                    parsedProfileData.DisplayName = parsedProfileData.AdditionalData["displayName"].ToString();
            }

            return parsedProfileData;
        }
    }
}
