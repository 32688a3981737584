// Job 19: voice and video through the app's bindings (AVClient), two clients in one channel.
using System;
using System.Collections.Generic;
using Tangle.App.Preferences;
using UnityEngine;
using Xunit;

public class VoiceAndVideoTests
{
    // The stand-in hardware: camera 1 is reddish, camera 2 bluish, the shared display dark grey.
    static bool Camera1(Color32 c) => c.r > c.b + 60;

    static void MicAndCamera(IPreferencesProvider prefs, bool on)
    {
        prefs.MicEnabled.SetValue(on);
        prefs.VideoEnabled.SetValue(on);
    }

    [Theory]
    [InlineData(null, "Agora")]
    [InlineData("tencent", "Tencent")]
    public void JoiningPublishesPerPreferencesAndTheOtherClientReceives(string av, string provider)
    {
        AVClient.Reset();
        var alice = new AVClient("alice", av, p => MicAndCamera(p, true));
        var bob = new AVClient("bob", av, p => MicAndCamera(p, false));
        alice.OpenSession();
        bob.OpenSession();
        Assert.StartsWith(provider, alice.Connection.GetType().Name);
        Assert.True(alice.Connection.OutgoingAudioStream().IsPublished() && alice.Connection.OutgoingVideoStream().IsPublished());
        Assert.False(bob.Connection.OutgoingAudioStream().IsPublished() || bob.Connection.OutgoingVideoStream().IsPublished());

        Assert.True(Camera1(AVClient.Shows(bob.Panel(alice))));
        AVClient.Until(() => bob.Talking.GetValueOrDefault(alice.Id), "alice heard");
        Assert.False(alice.Talking.GetValueOrDefault(bob.Id));
    }
}
