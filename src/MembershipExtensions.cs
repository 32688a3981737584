/*
 * Builds a new Server from a Membership by copying only its name, description, serverId and uuid.
 */
using JalroLix.AbsurdServer;

public static class MembershipExtensions
{
    public static Server ExtractServerInfo(this Membership membership)
    {
        return new Server
        {
            name = membership.name,
            description = membership.description,
            serverId = membership.serverId,
            uuid = membership.uuid
        };
    }
}
