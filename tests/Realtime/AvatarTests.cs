using Newtonsoft.Json;
using Tangle;
using Tangle.Avatar;
using Tangle.Avatar.Unity;
using Tangle.PersistentData;
using Tangle.Player;
using UnityEngine;
using Xunit;

public class AvatarTests
{
    [Fact]
    public void SavedLookLoadsForTheOtherClientAndLiveStateReachesIt()
    {
        RealtimeClient.Reset(avatarData: true);
        var bob = RealtimeClient.Join("bob");
        // Bob picks the second hairstyle on offer and saves his look to his profile.
        var edit = new GameObject("Bob's editor").AddComponent<AvatarCustomization>();
        edit.SetData("");
        edit.SetData(CustomizationDataIndex.DefaultIndex.Hair[1]);
        var profile = bob.Get<MemberProfileDirectory>().GetOrGenerateLocalMemberProfile(out _).AsT0;
        profile.data.AvatarData = JsonConvert.SerializeObject(edit.Data);
        RealtimeClient.Await(new MemberProfileDirectoryMembershipSaveHandler(bob.Get<MemberProfileDirectory>()).Save(bob.Server, profile, default));

        // Alice's avatar of bob applies the look her session loaded.
        var alice = RealtimeClient.Join("alice");
        var avatar = new GameObject("Bob's avatar").AddComponent<AvatarCustomization>();
        var hair = Wiring.Child<HairBinding>(avatar.transform);
        Wiring.Set(avatar, "customizationRoots", new[] { avatar.transform });
        Assert.True(alice.Get<MemberProfileDirectory>().TryGetMemberProfileForUserId(bob.User.userId, out var bobs));
        avatar.SetData(bobs.data.AvatarData);
        RealtimeClient.Await(avatar.Apply(System.Threading.CancellationToken.None));
        Assert.True(avatar.InitialLoadComplete);
        Assert.NotNull(((SpriteRenderer)Wiring.Get(hair, "hairMain")).sprite);

        var seen = alice.Get<IAvatarStateProvider>().GetOrGenerateAvatarState(bob.User.userId);
        float mouth = 0;
        seen.MouthOpennessChanged += (_, value) => mouth = value;
        bob.Get<IAvatarStateProvider>().LocalAvatarState.SetMouthOpenness(0.8f);
        Frames.Until(() => mouth == 0.8f && seen.MouthOpenness == 0.8f, "bob's avatar talks on alice's screen");
    }

    [Fact]
    public void LocalAvatarAskedForBeforeTheSessionIsTheWritableOne()
    {
        RealtimeClient.Reset();
        var bob = RealtimeClient.Join("bob");
        var alice = RealtimeClient.Create("alice");
        var avatars = alice.Get<IAvatarStateProvider>();
        var early = avatars.GetOrGenerateAvatarState(alice.User.userId);
        float mouth = 0;
        early.MouthOpennessChanged += (_, value) => mouth = value;
        alice.Connect();

        var local = Assert.IsAssignableFrom<ILocalAvatarState>(avatars.GetOrGenerateAvatarState(alice.User.userId));
        Assert.Same(local, avatars.LocalAvatarState);
        local.SetMouthOpenness(0.5f);
        Assert.Equal(0.5f, mouth);
        var seen = bob.Get<IAvatarStateProvider>().GetOrGenerateAvatarState(alice.User.userId);
        Frames.Until(() => seen.MouthOpenness == 0.5f, "bob sees alice talk");
    }
}
