/*
 * Online user count for one server, which may be null, with an event raised carrying the new
 * count.
 */
#nullable enable
using JalroLix.AbsurdServer;
using System;

namespace Tangle
{
    public interface IServerOnlineCount
    {
        Server? Server { get; }

        uint OnlineCount { get; }

        event Action<uint> UserCountChanged;
    }
}
