/*
 * Builds typed member profiles. GenerateDefaultProfile makes an empty profile stamped with the
 * current local time, and ParseFromJObjectProfile converts JSON profile data while keeping the
 * source's user ID and timestamp.
 */
using System;
using JalroLix.AbsurdServer;
using Newtonsoft.Json.Linq;

namespace Tangle.PersistentData
{
    public static class MemberProfileParser
    {
        public static MembershipProfile<MemberProfileData> GenerateDefaultProfile(uint userId)
        {
            return new MembershipProfile<MemberProfileData>
            {
                data = new MemberProfileData(),
                userId = userId,
                updatedAt = TimeUtils.DateTimeToTimestamp(DateTime.Now),
            };
        }

        public static MembershipProfile<MemberProfileData> ParseFromJObjectProfile(MembershipProfile<JObject> jProfile)
        {
            var profileData = MemberProfileDataParser.ParseFromJObject(jProfile.data);
            return new MembershipProfile<MemberProfileData>
            {
                userId = jProfile.userId,
                updatedAt = jProfile.updatedAt,
                data = profileData,
            };
        }
    }
}
