// Job 5: backend calls through the provider the App scene binds.
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.PersistentData;
using Xunit;

public class BackendTests
{
    [Fact]
    public void CallsReturnTheBackendsDataAndARevokedTokenRaisesAuthorizationInvalid()
    {
        AppHarness.Boot();
        var backend = AppHarness.Get<ITangleBackendProvider>();
        // The bound provider is the performance-tracked wrapper, and the calls below go through
        // it.
        Assert.IsType<PerformanceTrackedTangleBackendProvider>(backend);
        var bob = RealtimeClient.Await(backend.Login("bob@tangle.test", "bob-pass-2", default));
        Assert.Equal(new[] { "Commons" }, RealtimeClient.Await(backend.GetAllOwnMemberships(bob.authToken, default)).Select(m => m.name));
        // The profile is written for id 1 and read back through the same id.
        RealtimeClient.Await(backend.UpdateMemberProfile(bob.authToken, 1, new MemberProfileData { DisplayName = "Bobby" }, default));
        Assert.Equal("Bobby", RealtimeClient.Await(backend.GetOwnMemberProfile(bob.authToken, 1, default)).data.DisplayName);

        IAuthorizationMonitor invalid = null;
        // The handler keeps the monitor it is given, so the test can see that the event was
        // raised.
        backend.AuthorizationInvalid += monitor => invalid = monitor;
        AppHarness.Backend.RevokeToken(bob.authToken);
        // After revocation the same call fails with NotAuthorized and also raises
        // AuthorizationInvalid.
        var refused = Assert.Throws<MessageException>(() => RealtimeClient.Await(backend.GetAllOwnMemberships(bob.authToken, default)));
        Assert.Equal(JalroLix.AbsurdServer.ErrorCode.NotAuthorized, refused.code);
        Assert.NotNull(invalid);
    }
}
