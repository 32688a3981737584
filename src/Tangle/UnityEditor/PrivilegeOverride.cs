/*
 * Maps a three-state setting to a nullable bool, with Default giving null.
 */
namespace Tangle.UnityEditor {
    public enum PrivilegeOverride {
        Default,
        Yes,
        No,
    }

    public static class PrivilegeOverrideExtensions {
        public static bool? AsBool(this PrivilegeOverride privilegeOverride) {
            // The discard arm also maps integer values cast outside the enum to null.
            return privilegeOverride switch {
                PrivilegeOverride.Default => null,
                PrivilegeOverride.Yes => true,
                PrivilegeOverride.No => false,
                _ => null,
            };
        }
    }
}
