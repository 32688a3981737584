/*
 * Checks that a renamed member profile reaches another client's member profile directory, both in
 * a joined session and while that client is only partway connected. Rename edits the local
 * profile's display name and pushes it through UpdateMemberProfile. NameOf reads the name the
 * viewer's directory holds, or null when the directory has no profile for that user.
 */
using System;
using Tangle;
using Tangle.Messaging;
using Tangle.PersistentData;
using Xunit;

public class MemberProfileTests
{
    static string NameOf(RealtimeClient viewer, RealtimeClient member) =>
        viewer.Get<MemberProfileDirectory>().TryGetMemberProfileForUserId(member.User.userId, out var profile) ? profile.data.DisplayName : null;

    static void Rename(RealtimeClient member, string name)
    {
        var directory = member.Get<MemberProfileDirectory>();
        var profile = directory.GetOrGenerateLocalMemberProfile(out _).AsT0;
        profile.data.DisplayName = name;
        RealtimeClient.Await(directory.UpdateMemberProfile(member.User.userId, profile.data, default));
    }

    [Fact]
    public void ProfileUpdateReachesTheOtherClient()
    {
        RealtimeClient.Reset();
        var alice = RealtimeClient.Join("alice");
        var bob = RealtimeClient.Join("bob");
        // The directory already holds the other member's profile after joining, so the rename
        // arrives as an update, not a first load.
        Assert.NotNull(NameOf(alice, bob));
        MemberProfilesChangedEventArgs changed = null;
        alice.Get<MemberProfileDirectory>().MemberProfilesChanged += (_, args) => changed = args;

        Rename(bob, "Bobby");
        Frames.Until(() => NameOf(alice, bob) == "Bobby" && changed?.UpdatedProfiles.ContainsKey(bob.User.userId) == true, "alice sees bob's new name");
    }

    [Fact]
    public void AlertWhileTheSessionIsStillConnectingIsApplied()
    {
        RealtimeClient.Reset();
        var bob = RealtimeClient.Join("bob");
        var alice = RealtimeClient.Create("alice");
        // Alice's session partway through connecting: messaging up, the directory prepared but not yet initialized.
        var context = new SessionContext(alice.User, alice.Server, alice.Settings, Guid.NewGuid());
        RealtimeClient.Await(alice.Get<IMessageProvider>().Connect(context, default));
        // Messaging, then the profile alert provider, then the directory's Prepare step;
        // Initialize is never called, so the rename reaches a directory that is only prepared.
        RealtimeClient.Await(((ISessionService)alice.Get<IMemberProfileAlertProvider>()).Connect(context, default));
        RealtimeClient.Await(alice.Get<MemberProfileDirectory>().Prepare(context, default));

        Rename(bob, "Bobby");
        Frames.Until(() => NameOf(alice, bob) == "Bobby", "alice's directory takes bob's new name");
    }
}
