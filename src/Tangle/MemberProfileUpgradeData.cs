/*
 * Older member profile shapes and the steps that upgrade them. Each UpgradeFrom copies only the
 * display name; the V0 appearance indices and names are dropped. The newer classes start with
 * their own version string and a "Tangler" display name. V0 uses lowercase public fields, and the
 * later versions use PascalCase properties, so the same JSON keys do not map between them.
 */
using System;

namespace Tangle
{
    [Serializable]
    public class MemberProfileDataV0
    {
        public int hairColorIndex;
        public int clothesColorIndex;
        public int glassesColorIndex;
        public int bodyColorIndex;
        public string displayName = "";
        public string colorPalette = "0";
        public string awaySprite = "default";
        public string hairName = "_None";
        public string clothesName = "_None";
        public string glassesName = "_None";
        public string bodyName = "body_temp_01";
    }

    [Serializable]
    public class MemberProfileDataV0_0_1
    {
        public string ProfileVersion { get; set; } = "0.0.1";
        public string DisplayName { get; set; } = "Tangler";

        public static MemberProfileDataV0_0_1 UpgradeFrom(MemberProfileDataV0 oldProfileData)
        {
            var newProfileData = new MemberProfileDataV0_0_1
            {
                DisplayName = oldProfileData.displayName,
            };
            return newProfileData;
        }
    }
    
    [Serializable]
    public class MemberProfileDataV0_1_0
    {
        public string ProfileVersion { get; set; } = "0.1.0";
        public string DisplayName { get; set; } = "Tangler";
        public string AvatarData { get; set; } = "";

        /// <summary>
        /// Lets a V0 profile go straight to 0.1.0 without passing through 0.0.1.
        /// </summary>
        public static MemberProfileDataV0_1_0 UpgradeFrom(MemberProfileDataV0 oldProfileData)
        {
            var newProfileData = new MemberProfileDataV0_1_0
            {
                DisplayName = oldProfileData.displayName,
            };
            return newProfileData;
        }

        public static MemberProfileDataV0_1_0 UpgradeFrom(MemberProfileDataV0_0_1 oldProfileData)
        {
            var newProfileData = new MemberProfileDataV0_1_0
            {
                DisplayName = oldProfileData.DisplayName,
            };
            return newProfileData;
        }
    }
}
