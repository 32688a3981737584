/*
 * Checks realtime messages between two clients and in the app session. It covers the newcomer
 * notice on join, a message to all, and a heart effect on the named user's panel. It also covers a
 * bit alert, and confetti that the session's effects handler places in its effects container.
 */
using System.Linq;
using Newtonsoft.Json;
using Tangle;
using Tangle.App.Unity;
using Tangle.Messaging;
using Tangle.Player;
using UnityEngine;
using Xunit;

public class RealtimeMessageTests
{
    [Fact]
    public void NewcomerMessageHeartAndAlertReachTheOtherClient()
    {
        RealtimeClient.Reset();
        var alice = RealtimeClient.Join("alice");
        RealtimeMessage welcome = null;
        // ??= keeps the first message received, and the check below requires it to be the newcomer
        // notice carrying the joining user's id.
        alice.Get<IMessageProvider>().MessageReceived += message => welcome ??= message;
        var bob = RealtimeClient.Join("bob");
        Frames.Until(() => welcome?.payloadType == RealtimeMessageType.ServerNewcomerJoined && welcome.payload == bob.User.userId.ToString(), "bob is welcomed as a newcomer");
        RealtimeMessage received = null;
        bob.Get<IMessageProvider>().MessageReceived += message => received = message;
        BitAlertMessage alert = null;
        bob.Get<IBitAlertProvider>().BitAlertReceived += (_, message) => alert = message;

        // A heart on bob's panel, sent as the panel's heart button sends it.
        var hearts = Wiring.Add<UserHeartGenerator>(new GameObject("Bob's panel"));
        bob.Container.Inject(hearts);
        hearts.Setup(bob.User.userId);
        var messages = alice.Get<IMessageProvider>();
        Assert.True(messages.SendMessageToAll(RealtimeMessageType.Confetti, "{}").IsT0);
        Frames.Until(() => received?.payloadType == RealtimeMessageType.Confetti && received.senderId == alice.User.userId, "the message arrives");
        // The payload's first id is the one the heart generator was set up with, and a heart
        // appears under that generator.
        messages.SendMessageToAll(RealtimeMessageType.RealtimeVFX, JsonConvert.SerializeObject(new VFXData(bob.User.userId, alice.User.userId, new Float2(0, 0), 0)));
        Frames.Until(() => hearts.GetComponentsInChildren<UserHeart>().Any(h => h.gameObject.activeSelf), "a heart rises on bob's panel");

        // The alert carries deleted bit id 7, which the receiving client's handler checks for.
        alice.Get<IBitAlertProvider>().TransmitBitAlert(new BitAlertMessage { DeletedBitIds = new() { [7] = "2026-01-01T00:00:00Z" } });
        Frames.Until(() => alert?.DeletedBitIds?.ContainsKey(7) == true, "the alert arrives");
    }

    // In the player's session the effects handler plays the confetti prefab (ConfettiFX) where a message puts it.
    [Fact]
    public void AConfettiMessagePlaysTheConfettiWhereItIsSent()
    {
        AppHarness.Boot();
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var fx = (Transform)Wiring.Get(AppHarness.InView<WorldInstaller>(), "fxContainer");
        // The payload's position (30, 40) becomes the confetti's local position inside the effects
        // container.
        bob.Get<IMessageProvider>().SendMessageToAll(RealtimeMessageType.Confetti, JsonConvert.SerializeObject(new VFXData(0, bob.User.userId, new Float2(30, 40), 0)));
        Frames.Until(() => fx.childCount == 1, "the confetti comes");
        var confetti = fx.GetChild(0).GetComponent<ParticleSystem>();
        Assert.True(confetti.isPlaying);
        Assert.Equal(new Vector3(30, 40, 0), confetti.transform.localPosition);
    }
}
