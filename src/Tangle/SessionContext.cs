/*
 * Bundles the local user, server info, environment settings and session id that a SessionService
 * receives when it connects.
 */
using System;
using JalroLix.AbsurdServer;

namespace Tangle
{
	public class SessionContext
	{
		/// <summary>
		/// All fields are readonly, so a context cannot change once built.
		/// </summary>
		public readonly User User;
		public readonly Server ServerInfo;
		public readonly TangleEnvironmentSettings TangleEnvironmentSettings;
		public readonly Guid SessionId;

		public SessionContext(User localUser, Server serverInfo, TangleEnvironmentSettings tangleEnvironmentSettings, Guid sessionId)
		{
			User = localUser;
			ServerInfo = serverInfo;
			TangleEnvironmentSettings = tangleEnvironmentSettings;
			SessionId = sessionId;
		}
	}
}
