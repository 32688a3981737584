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
        // Distinct leaves one entry per service, so the count below compares services and not
        // bindings.
        var services = AppHarness.Get<List<ISessionService>>().Distinct().ToList();
        var connected = new List<Service>();
        // Each ServiceConnected event appends its service, so the list ends up in the order the
        // services finished connecting.
        foreach (var service in services) service.ServiceConnected += connected.Add;

        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        Assert.IsType<SessionView>(AppHarness.View);
        // Every distinct service must report connected once before the session view is up.
        Assert.Equal(services.Count, connected.Count);
        // For the service connected at position i, no constructor parameter type may match a
        // service connected after it. For example, if the third service takes a parameter that the
        // fifth implements, the check fails, because a dependency has to connect before the
        // service that takes it.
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
        // Server id 1 is the Commons membership, since after the check only Workshop and aj are
        // listed.
        AppHarness.Backend.RemoveMembership(user.userId, 1);
        // The session checks its authorization once a minute.
        Time.Skip(61);
        Frames.Until(() => AppHarness.Tiles.Length > 0, "server select opens");
        Assert.Equal(new[] { "Workshop", "aj" }, AppHarness.Tiles);

        AppHarness.OpenSession("Workshop");
        // In the second session, a revoked token sends the next periodic check to login instead of
        // server select.
        AppHarness.Backend.RevokeToken(user.authToken);
        Time.Skip(61);
        Frames.Until(() => AppHarness.View is LoginView, "login opens");
    }

    // A service whose prepare and initialize steps end when the test says, with successes that ignore their token.
    class HeldSteps : SessionService
    {
        /// <summary>
        /// Each step waits on one of these until the test completes it.
        /// </summary>
        public readonly TaskCompletionSource Prepared = new(), Initialized = new();
        public HeldSteps() : base(new UnityLoggerWrapper(null)) { }
        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext context, CancellationToken cancellationToken)
        {
            await Prepared.Task;
            return new OneOf.Types.Success();
        }
        protected override async Task<ServiceConnectionResult> InitializeInternal(CancellationToken cancellationToken)
        {
            await Initialized.Task;
            return new OneOf.Types.Success();
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ADisconnectWhileAStepRunsEndsTheConnectAsCancelledAndItselfFinishes(bool whileInitializing)
    {
        // There is no launched app here; the service is built and driven by hand on a fresh
        // engine.
        EngineLoop.Reset();
        var service = new HeldSteps();
        bool connected = false;
        service.ServiceConnected += _ => connected = true;
        var connect = service.Connect(new SessionContext(null, default(JalroLix.AbsurdServer.Server), null, Guid.NewGuid()), default);
        // With whileInitializing, prepare is released first, so the disconnect arrives after
        // prepare has ended.
        if (whileInitializing) service.Prepared.SetResult();
        var disconnect = service.Disconnect(new RequestedDisconnect());
        // TrySetResult, because in the whileInitializing case Prepared is already complete and a
        // second SetResult would throw.
        service.Prepared.TrySetResult();
        // Both steps then succeed, yet the connect must still end cancelled and the service must
        // stay disconnected.
        service.Initialized.SetResult();
        Frames.Until(() => disconnect.IsCompleted && connect.IsCompleted, "the disconnect and the connect finish");
        Assert.True(connect.Result.IsT1, "the connect ends as cancelled");
        Assert.False(connected || service.IsConnected);
    }
}
