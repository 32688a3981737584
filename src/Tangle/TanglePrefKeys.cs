/*
 * Defines string constants, each prefixed "_tangle_", used as preference keys for environment,
 * network flavour, server URIs, URI overrides and privileges.
 */
namespace Tangle
{
	public class TanglePrefKeys
	{
		public const string EnvironmentTypePrefsKey = "_tangle_EnvironmentType";

		// Overrides
		public const string OverrideAbsurdServerUriPrefsKey = "_tangle_OverrideAbsurdServerUri";

		/// <summary>
		/// This key is distinct from OverrideAbsurdServerUriPrefsKey, and renaming either constant
		/// changes which entry it refers to.
		/// </summary>
		public const string AbsurdServerUriPrefsKey = "_tangle_AbsurdServerUri";
		public const string NetworkFlavourPrefsKey = "_tangle_NetworkFlavour";

		// Privileges
		public const string ProPrivilegePrefsKey = "_tangle_ProPrivilege";

		public const string UpgradePrivilegePrefsKey = "_tangle_UpgradePrivilege";

		/// <summary>
		/// These keys follow the same override and value pairing as the absurd server keys, for the
		/// matchmaker server.
		/// </summary>
		public const string OverrideMatchmakerServerUriPrefsKey = "_tangle_OverrideMatchmakerServerUri";

		public const string MatchmakerServerUriPrefsKey = "_tangle_MatchmakerServerUri";
	}
}
