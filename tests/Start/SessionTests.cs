// Job 4: the session connects every service in order and opens its view; a server-side revocation ends it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tangle;
using Tangle.App;
using Tangle.App.Unity;
using UnityEngine;
using Xunit;

public class SessionTests
{
    [Fact]
    public void SigningInWithAServerConnectsEveryServiceAfterThoseItTakesAndOpensTheSessionView()
    {
        AppHarness.Boot();
        var services = AppHarness.Get<List<ISessionService>>().Distinct().ToList();
        var connected = new List<Service>();
        foreach (var service in services) service.ServiceConnected += connected.Add;

        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        Assert.IsType<SessionView>(AppHarness.View);
        Assert.Equal(services.Count, connected.Count);
        for (int i = 0; i < connected.Count; i++)
            foreach (var parameter in connected[i].GetType().GetConstructors().SelectMany(c => c.GetParameters()))
                Assert.DoesNotContain(connected.Skip(i + 1), later => parameter.ParameterType.IsInstanceOfType(later));
    }

    [Fact]
    public void ALostMembershipReturnsToServerSelectAndARevokedTokenToLogin()
    {
        AppHarness.Boot();
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var user = AppHarness.Get<IClient>().Context.User;
        AppHarness.Backend.RemoveMembership(user.userId, 1);
        // The session checks its authorization once a minute.
        Time.Skip(61);
        Frames.Until(() => AppHarness.Tiles.Length > 0, "server select opens");
        Assert.Equal(new[] { "Workshop", "aj" }, AppHarness.Tiles);

        AppHarness.OpenSession("Workshop");
        AppHarness.Backend.RevokeToken(user.authToken);
        Time.Skip(61);
        Frames.Until(() => AppHarness.View is LoginView, "login opens");
    }

    // A service whose prepare step ends when the test says, with a success that ignores its token.
    class SlowToPrepare : SessionService
    {
        public readonly TaskCompletionSource Prepared = new();
        public SlowToPrepare() : base(new UnityLoggerWrapper(null)) { }
        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext context, CancellationToken cancellationToken)
        {
            await Prepared.Task;
            return new OneOf.Types.Success();
        }
    }

    [Fact]
    public void ADisconnectWhilePreparingEndsTheConnectAsCancelledAndItselfFinishes()
    {
        var service = new SlowToPrepare();
        var connect = service.Connect(new SessionContext(null, default(JalroLix.AbsurdServer.Server), null, Guid.NewGuid()), default);
        var disconnect = service.Disconnect(new RequestedDisconnect());
        service.Prepared.SetResult();
        Assert.True(disconnect.Wait(5000), "the disconnect finishes");
        Assert.True(connect.Result.IsT1, "the connect ends as cancelled");
    }
}
