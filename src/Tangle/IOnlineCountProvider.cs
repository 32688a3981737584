/*
 * Connects to a list of servers and then exposes, for each server, an object that reports how many
 * users are online there.
 */
#nullable enable
using JalroLix.AbsurdServer;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tangle
{
    public interface IOnlineCountProvider
    {
        Task ConnectAllServers(List<Server> servers, CancellationToken cancellationToken);

        Dictionary<Server, IServerOnlineCount> OnlineCountsByServer { get; }
    }
}
