/*
 * Checks that an avatar's look and its live state reach other clients. The first and last tests
 * drive realtime clients directly: bob saves a look through his profile, and alice's client loads
 * and applies it. The middle tests boot the app and click through the customization UI, with
 * ChooseTheSecondHairstyleAndSave shared between them. They then read back what the backend stored
 * and what bob's client sees.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Tangle;
using Tangle.App.Unity;
using Tangle.Avatar;
using Tangle.Avatar.Unity;
using Tangle.PersistentData;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AvatarTests
{
    [Fact]
    public void SavedLookLoadsForTheOtherClientAndLiveStateReachesIt()
    {
        // Seeds the realtime fixture with avatar data before any client joins, so the
        // customization index and profile saving are available.
        RealtimeClient.Reset(avatarData: true);
        var bob = RealtimeClient.Join("bob");
        // Bob picks the second hairstyle on offer and saves his look to his profile.
        var edit = new GameObject("Bob's editor").AddComponent<AvatarCustomization>();
        edit.SetData("");
        edit.SetData(CustomizationDataIndex.DefaultIndex.Hair[1]);
        // The out value is discarded and the profile is read from the result's first case.
        var profile = bob.Get<MemberProfileDirectory>().GetOrGenerateLocalMemberProfile(out _).AsT0;
        profile.data.AvatarData = JsonConvert.SerializeObject(edit.Data);
        // The save goes to bob's own server and is awaited before alice joins, so her directory
        // can find the saved look.
        RealtimeClient.Await(new MemberProfileDirectoryMembershipSaveHandler(bob.Get<MemberProfileDirectory>()).Save(bob.Server, profile, default));

        // Alice's avatar of bob applies the look her session loaded.
        var alice = RealtimeClient.Join("alice");
        var avatar = new GameObject("Bob's avatar").AddComponent<AvatarCustomization>();
        var hair = Wiring.Child<HairBinding>(avatar.transform);
        // Points the customization roots at the avatar's own transform, so the hair binding found
        // beneath it is the one the applied look reaches; the sprite check below depends on this.
        Wiring.Set(avatar, "customizationRoots", new[] { avatar.transform });
        Assert.True(alice.Get<MemberProfileDirectory>().TryGetMemberProfileForUserId(bob.User.userId, out var bobs));
        avatar.SetData(bobs.data.AvatarData);
        // Apply runs to completion without cancellation, after which InitialLoadComplete must be
        // set.
        RealtimeClient.Await(avatar.Apply(System.Threading.CancellationToken.None));
        Assert.True(avatar.InitialLoadComplete);
        Assert.NotNull(((SpriteRenderer)Wiring.Get(hair, "hairMain")).sprite);

        var seen = alice.Get<IAvatarStateProvider>().GetOrGenerateAvatarState(bob.User.userId);
        float mouth = 0;
        // The handler records the value the event carries; the wait below also reads the property,
        // so both paths must show 0.8.
        seen.MouthOpennessChanged += (_, value) => mouth = value;
        bob.Get<IAvatarStateProvider>().LocalAvatarState.SetMouthOpenness(0.8f);
        Frames.Until(() => mouth == 0.8f && seen.MouthOpenness == 0.8f, "bob's avatar talks on alice's screen");
    }

    [Fact]
    public void AnItemChosenInTheCustomizationGridChangesTheLookAndSaveStoresIt()
    {
        AppHarness.Boot();
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1");
        var ui = AppHarness.ViewContainer.Resolve<AvatarCustomizationUI>();
        ChooseTheSecondHairstyleAndSave(ui);
        // Signing in without a server name leaves the app on the server selection view; the server
        // is the one whose toggle is on.
        var server = ((ServerSelectView)AppHarness.View).GetComponentsInChildren<ServerSelectionToggleUI>().Single(t => t.isOn).Server;
        var saved = RealtimeClient.Await(AppHarness.Get<ITangleBackendProvider>().GetOwnMemberProfile(AppHarness.Get<IClient>().Context.User.authToken, server.serverId, default));
        // Hairstyle index 1 was chosen, so its main part's name should appear in the stored avatar
        // JSON.
        Assert.Contains("Hair_01_Main", saved.data.AvatarData);

        // One category is on at a time: Clothes, clicked twice, stays the one chosen.
        var row = ui.GetComponentInChildren<AvatarCategorySelectionUI>();
        var categories = row.GetComponentsInChildren<DataSelectionToggle>().Select(c => (Toggle)Wiring.Get(c, "toggle")).ToArray();
        AppHarness.ClickAt(categories[1]);
        AppHarness.ClickAt(categories[1]);
        // Clicking the category that is already on does not turn it off: Clothes stays the only
        // one selected.
        Assert.Equal(new[] { false, true }, categories.Select(t => t.isOn));
        Assert.Equal("Clothes", row.CategorySelection.CategoryName);
    }

    // In the session the customization starts hidden; the name on her own panel opens it, and the look she saves
    // is in her profile and reaches bob, and the customization closes; bob's head on her screen talks, blinks and reacts,
    // and her reaction from the development build's Avatar Reactions window plays on her panel and reaches bob.
    [Fact]
    public void InTheSessionHerPanelsNameOpensTheCustomizationAndTheSavedLookReachesTheOtherClient()
    {
        AppHarness.Boot(false, new[] { "--developmentbuild" });
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var ui = session.Resolve<AvatarCustomizationUI>();
        var context = session.Resolve<SessionContext>();
        // The system's private map from user id to panel, used to reach each user's panel
        // directly.
        var panels = (IDictionary<uint, UserPanelUI>)Wiring.Get(AppHarness.InView<UserPanelUISystem>(), "_userUIPanels");
        // Waits for both the membership and bob's panel, since the customization UI and remote
        // panels appear over later frames.
        Frames.Until(() => ui.CurrentMembership != null && panels.ContainsKey(bob.User.userId), "the customization is set up and bob's panel shows");
        Assert.False(ui.gameObject.activeSelf);

        // Only the local user's name carries an enabled button, which opens her customization.
        AppHarness.ClickAt((Component)Wiring.Get(panels[context.User.userId].GetComponentInChildren<UserPanelName>(), "button"));
        Frames.Until(() => ui.gameObject.activeInHierarchy, "her name opens the customization");
        ChooseTheSecondHairstyleAndSave(ui);
        Frames.Until(() => !ui.gameObject.activeSelf, "saving closes it");
        var saved = RealtimeClient.Await(AppHarness.Get<ITangleBackendProvider>().GetOwnMemberProfile(context.User.authToken, context.ServerInfo.serverId, default));
        Assert.Contains("Hair_01_Main", saved.data.AvatarData);
        Frames.Until(() => bob.Get<MemberProfileDirectory>().TryGetMemberProfileForUserId(context.User.userId, out var hers)
            && hers.data.AvatarData == saved.data.AvatarData, "bob sees her new look");

        // Bob talks, blinks and reacts: his head on her screen follows, his reaction's face on until its delay passes.
        var head = panels[bob.User.userId].GetComponentInChildren<Avatar>().Reactions.HeadReactions;
        var his = bob.Get<IAvatarStateProvider>().LocalAvatarState;
        his.SetMouthOpenness(0.8f);
        his.SetEyeOpenness(new Float2(0.1f, 0.1f));
        // Eye openness of 0.1 is expected to set the Blink flag and mouth openness of 0.8 the Talk
        // flag on the head's two animators.
        Frames.Until(() => ((Animator)Wiring.Get(head, "talkAnimator")).GetBool("Talk") && ((Animator)Wiring.Get(head, "reactionAnimator")).GetBool("Blink"), "his mouth moves and his eyes blink");
        his.SetReaction("Stoked");
        var stoked = head.transform.Find("Stoked").gameObject;
        Frames.Until(() => stoked.activeSelf, "his reaction shows");
        // Records the frame time the reaction appears, so the reset can be checked against its
        // delay.
        var shown = Time.time;
        Frames.Until(() => !stoked.activeSelf, "and resets");
        Assert.True(Time.time - shown >= 0.9f, "after its delay");

        // This SRDebugger option only exists because the boot above passed the development-build
        // flag.
        DebugToolsTests.Option("Avatar Reactions");
        GUI.SimulateClick("Stoked");
        var hers = panels[context.User.userId].GetComponentInChildren<Avatar>().Reactions.HeadReactions.transform.Find("Stoked").gameObject;
        Frames.Until(() => hers.activeSelf && bob.Get<IAvatarStateProvider>().GetOrGenerateAvatarState(context.User.userId).Reaction == "Stoked", "her reaction plays, and bob sees it");

        // A save the server refuses leaves the customization open.
        AppHarness.ClickAt((Component)Wiring.Get(panels[context.User.userId].GetComponentInChildren<UserPanelName>(), "button"));
        Frames.Until(() => ui.gameObject.activeInHierarchy, "her name opens it again");
        // Picking the first hairstyle differs from the saved second one, so the save button
        // becomes interactable again.
        AppHarness.ClickAt((Component)Wiring.Get(ui.GetComponentsInChildren<AvatarSubCategoryUI>().First(s => s.SubCategory?.CategoryID == "Hairstyle")
            .GetComponentsInChildren<DataSelectionToggle>()[0], "toggle"));
        var save = (Button)Wiring.Get(ui, "saveButton");
        Frames.Until(() => save.interactable, "the look changes again");
        // With her token revoked, the backend refuses the save; the canvas group turning
        // interactable again marks the end of the attempt.
        AppHarness.Backend.RevokeToken(context.User.authToken);
        AppHarness.ClickAt(save);
        var group = (CanvasGroup)Wiring.Get(ui, "canvasGroup");
        Frames.Until(() => group.interactable, "the refused save ends");
        Assert.True(ui.gameObject.activeSelf);
    }

    // The grid lists both hairstyles; the second, clicked, changes the look, and the save button stores it.
    static void ChooseTheSecondHairstyleAndSave(AvatarCustomizationUI ui)
    {
        DataSelectionToggle[] hairstyles = null;
        // FirstOrDefault yields null until the Hairstyle subcategory exists, and the
        // null-conditional call keeps the length pattern false, so the wait simply retries each
        // frame.
        Frames.Until(() => (hairstyles = ui.GetComponentsInChildren<AvatarSubCategoryUI>().FirstOrDefault(s => s.SubCategory?.CategoryID == "Hairstyle")
            ?.GetComponentsInChildren<DataSelectionToggle>()) is { Length: 2 }, "the grid lists both hairstyles");
        AppHarness.ClickAt((Component)Wiring.Get(hairstyles[1], "toggle"));
        var save = (Button)Wiring.Get(ui, "saveButton");
        Frames.Until(() => save.interactable, "the look changes");
        // Hair CategoryID 1 matches the second toggle, index 1, clicked above.
        Assert.Equal(1, ui.Avatar.Customization.Data.Hair.CategoryID);
        Assert.Equal(new[] { false, true }, hairstyles.Select(h => ((Toggle)Wiring.Get(h, "toggle")).isOn)); // one item of a grid is on
        AppHarness.ClickAt(save);
        // The save button greys out once the changed look has been stored.
        Frames.Until(() => !save.interactable, "the look is saved");
    }

    [Fact]
    public void LocalAvatarAskedForBeforeTheSessionIsTheWritableOne()
    {
        RealtimeClient.Reset();
        var bob = RealtimeClient.Join("bob");
        // Create builds alice's client without connecting, unlike Join, so her avatar state can be
        // requested before the session exists.
        var alice = RealtimeClient.Create("alice");
        var avatars = alice.Get<IAvatarStateProvider>();
        // This state is requested before Connect; its handler must still fire once the local state
        // is written.
        var early = avatars.GetOrGenerateAvatarState(alice.User.userId);
        float mouth = 0;
        early.MouthOpennessChanged += (_, value) => mouth = value;
        alice.Connect();

        // After connecting, asking for her own id returns the writable local state, the same
        // object the provider exposes as LocalAvatarState.
        var local = Assert.IsAssignableFrom<ILocalAvatarState>(avatars.GetOrGenerateAvatarState(alice.User.userId));
        Assert.Same(local, avatars.LocalAvatarState);
        local.SetMouthOpenness(0.5f);
        // The handler attached before connecting fires synchronously, with no frame needed.
        Assert.Equal(0.5f, mouth);
        var seen = bob.Get<IAvatarStateProvider>().GetOrGenerateAvatarState(alice.User.userId);
        Frames.Until(() => seen.MouthOpenness == 0.5f, "bob sees alice talk");
    }
}
