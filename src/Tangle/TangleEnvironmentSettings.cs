/*
 * Holds the environment type, network flavour and the two server URIs, and renders them as one
 * labelled string.
 */
using System;

namespace Tangle
{
	public class TangleEnvironmentSettings
	{
		/// <summary>
		/// These are public mutable fields, unlike SessionContext's, so they can be changed after
		/// construction.
		/// </summary>
		public EnvironmentType EnvironmentType;
		public NetworkFlavour NetworkFlavour;

		public Uri AbsurdServerUri;

		public Uri MatchmakerServerUri;

		public TangleEnvironmentSettings(EnvironmentType environmentType, NetworkFlavour networkFlavour, Uri absurdServerUri, Uri matchmakerServerUri)
		{
			EnvironmentType = environmentType;
			NetworkFlavour = networkFlavour;
			AbsurdServerUri = absurdServerUri;
			MatchmakerServerUri = matchmakerServerUri;
		}

		public override string ToString()
		{
			// Produces e.g. "TangleEnvironmentSettings - EnvironmentType [X], NetworkFlavour [Y],
			// AbsurdServerUri [...], MatchmakerServerUri [...]"; a null Uri prints as empty
			// brackets.
			return $"{nameof(TangleEnvironmentSettings)} - {nameof(EnvironmentType)} [{EnvironmentType}], {nameof(NetworkFlavour)} [{NetworkFlavour}], {nameof(AbsurdServerUri)} [{AbsurdServerUri}], {nameof(MatchmakerServerUri)} [{MatchmakerServerUri}]";
		}
	}
}
