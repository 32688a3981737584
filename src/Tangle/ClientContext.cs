/*
 * Holds one user and one set of environment settings, and builds a fresh SessionContext from those
 * same instances each time a server and session id are supplied.
 */
using System;
using JalroLix.AbsurdServer;

namespace Tangle
{
	public class ClientContext
	{
		public readonly User User;
		public readonly TangleEnvironmentSettings TangleEnvironmentSettings;
		
		public ClientContext(User localUser,TangleEnvironmentSettings tangleEnvironmentSettings)
		{
			User = localUser;
			TangleEnvironmentSettings = tangleEnvironmentSettings;
		}

		public SessionContext CreateSessionContext(Server serverInfo, Guid sessionId)
		{
			return new SessionContext(User, serverInfo, TangleEnvironmentSettings, sessionId);
		}
	}
}
