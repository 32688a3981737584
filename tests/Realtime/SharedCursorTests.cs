/*
 * Tests cursor sharing over a live realtime session and the cursor sound over a bare client. The
 * first test boots the app under the given network flavour, signs alice in and joins bob as a
 * second client. It then changes bob's local cursor state and watches the entry that alice's
 * SharedCursorSystem keeps for him in its private cursor dictionary. After that it drives alice's
 * simulated mouse and reads what bob receives. The second test builds CursorAudio in a child
 * container over a bare client and counts calls on a mocked audio service.
 */
using System.Collections;
using Moq;
using Tangle;
using Tangle.App;
using Tangle.App.Services.AudioFX;
using Tangle.App.Unity;
using Tangle.Player;
using Tangle.Unity;
using TangleDarkRiftCommon;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Zenject;

public class SharedCursorTests
{
    // Job 14 in the player's session (alice) with bob as a second client: bob's cursor is drawn by alice's
    // SharedCursorSystem where he puts it, hides and leaves with him; alice's mouse moves her cursor for bob.
    [Theory]
    [InlineData(NetworkFlavour.Normcore)]
    [InlineData(NetworkFlavour.DarkRift)]
    public void ASecondUsersCursorIsDrawnFollowsHidesAndLeavesAndTheLocalMouseReachesThem(NetworkFlavour flavour)
    {
        AppHarness.Boot(false, null, ("networkflavour", flavour.ToString()), ("matchmakerserveruri", $"tcp://127.0.0.1:{RealtimeClient.MatchmakerPort}"));
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        Assert.Equal(flavour, alice.Resolve<TangleEnvironmentSettings>().NetworkFlavour);
        var bob = RealtimeClient.Join("bob", flavour);
        // The system's private cursor dictionary is keyed by session id, so bob is looked up by
        // his state's TangleSessionId; Bobs() gives null until his entry is added and after it is
        // removed.
        var drawn = (IDictionary)Wiring.Get(AppHarness.InView<SharedCursorSystem>(), "_cursors");
        var bobs = bob.Get<ICursorStatesProvider>().LocalCursorState;
        SharedCursor Bobs() => drawn.Contains(bobs.TangleSessionId) ? (SharedCursor)drawn[bobs.TangleSessionId] : null;
        Frames.Until(() => Bobs() != null, "bob's cursor appears");
        // The container is read once from the first SharedCursor drawn for bob; the later
        // visibility checks read its activeSelf.
        var shown = (GameObject)Wiring.Get(Bobs().GetComponent<CursorUI>(), "uiContainer");

        bobs.Position = new Float3(100, 50);
        bobs.IsVisible = true;
        // Bob's world point (100, 50) goes through the main camera to screen space, and the drawn
        // cursor must be within one unit of that point.
        Frames.Until(() => shown.activeSelf && Vector2.Distance(Bobs().transform.position, Camera.main.WorldToScreenPoint(new Vector3(100, 50))) < 1, "drawn where bob put it");
        bobs.IsVisible = false;
        Frames.Until(() => !shown.activeSelf, "hides");

        var cursors = bob.Get<ICursorStatesProvider>();
        var alices = alice.Resolve<ICursorStatesProvider>().LocalCursorState;
        AppHarness.Click((UnityEngine.UI.Toggle)Wiring.Get(alice.Resolve<INavigationToolbar>(), "cursorToggle"));
        Mouse.current.position.Simulate(new Vector2(700, 400));
        // Bob's received states are keyed by user id, unlike the drawn dictionary, and alice's
        // screen point (700, 400) is taken back to world space for the comparison.
        Frames.Until(() => cursors.CursorStates.TryGetValue(alices.TangleUserId, out var seen) && seen.IsVisible
            && Vector2.Distance(seen.Position.AsVector3(), Camera.main.ScreenToWorldPoint(new Vector3(700, 400))) < 1, "bob sees alice's cursor at her mouse");

        bob.Leave();
        // The negation uses Unity's object-to-bool conversion, so a destroyed cursor counts as
        // gone as well as a missing entry.
        Frames.Until(() => !Bobs(), "leaves with bob");
    }

    [Fact]
    public void CursorSoundLetsGoOfTheLocalCursorWhenTheSessionEnds()
    {
        RealtimeClient.Reset();
        var alice = RealtimeClient.Create("alice");
        var fx = new Mock<IAudioFXService>();
        // The child container falls back to alice's container, so CursorAudio gets the mocked
        // audio service and everything alice's client binds.
        var listeners = new DiContainer(new[] { alice.Container });
        listeners.BindInstance(fx.Object);
        listeners.Instantiate<CursorAudio>();
        var cursor = alice.Connect().Get<ICursorStatesProvider>().LocalCursorState;
        cursor.IsVisible = true;
        // Showing the local cursor makes exactly one call of any kind on the mocked service.
        Assert.Single(fx.Invocations);

        alice.Leave();
        cursor.IsVisible = false;
        // After Leave, hiding the cursor adds no further call, so CursorAudio no longer reacts to
        // that cursor state.
        Assert.Single(fx.Invocations);
    }
}
