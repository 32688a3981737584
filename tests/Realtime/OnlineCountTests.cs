/*
 * Builds a server tile with a child container that adds the client context and the Normcore online
 * count provider. It checks that the tile shows the session's user count and updates it when a
 * user leaves.
 */
using System;
using System.Collections.Generic;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.OnlineCount.Normcore;
using Tangle.App.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using Xunit;
using Zenject;

public class OnlineCountTests
{
    [Fact]
    public void ServerTileCountsTheUsersInTheSession()
    {
        RealtimeClient.Reset();
        var alice = RealtimeClient.Join("alice");
        var bob = RealtimeClient.Join("bob");

        // Alice's server select screen, with the provider its installer binds.
        var screen = new DiContainer(new[] { alice.Container });
        screen.BindInstance(new ClientContext(alice.User, alice.Settings));
        screen.Bind<IOnlineCountProvider, IDisposable>().To<NormcoreOnlineUserCountProvider>().AsSingle();
        var tile = Wiring.Add<UserCountView>(new GameObject("Commons tile"));
        var count = Wiring.Child<TextMeshProUGUI>(tile.transform);
        // Online and offline counts get separate text children; the test reads only the online
        // one.
        Wiring.Set(tile, "onlineUserCount", count);
        Wiring.Set(tile, "offlineUserCount", Wiring.Child<TextMeshProUGUI>(tile.transform));
        screen.Inject(tile);
        // The provider connects to the server before UpdateViewForServer fills the tile; the later
        // drop to 1 arrives without another call.
        RealtimeClient.Await(screen.Resolve<IOnlineCountProvider>().ConnectAllServers(new List<Server> { alice.Server }, default));
        tile.UpdateViewForServer(alice.Server);
        Assert.Equal("2", count.text);

        bob.Leave();
        Frames.Until(() => count.text == "1", "the tile counts bob out");
    }
}
