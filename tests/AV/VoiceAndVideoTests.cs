// Job 19: voice and video through the app's bindings (AVClient), two clients in one channel.
using System;
using System.Collections.Generic;
using System.Linq;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

    // alice (mic and camera on) and bob (both off) in one session, and bob's panel of alice.
    static (AVClient, AVClient, UserPanelVideo) Meet(string av, Action<IPreferencesProvider> alicePrefs = null)
    {
        AVClient.Reset();
        var alice = new AVClient("alice", av, p => { MicAndCamera(p, true); alicePrefs?.Invoke(p); });
        var bob = new AVClient("bob", av, p => MicAndCamera(p, false));
        alice.OpenSession();
        bob.OpenSession();
        return (alice, bob, bob.Panel(alice));
    }

    [Theory]
    [InlineData(null, "Agora")]
    [InlineData("tencent", "Tencent")]
    [InlineData("other", "Agora")]
    public void JoiningPublishesPerPreferencesAndTheOtherClientReceives(string av, string provider)
    {
        var (alice, bob, panel) = Meet(av);
        Assert.StartsWith(provider, alice.Connection.GetType().Name);
        Assert.True(alice.Connection.OutgoingAudioStream().IsPublished() && alice.Connection.OutgoingVideoStream().IsPublished());
        Assert.False(bob.Connection.OutgoingAudioStream().IsPublished() || bob.Connection.OutgoingVideoStream().IsPublished());

        Assert.True(Camera1(AVClient.Shows(panel)));
        AVClient.Until(() => bob.Talking.GetValueOrDefault(alice.Id), "alice heard");
        Assert.False(alice.Talking.GetValueOrDefault(bob.Id));
    }

    // The rows of a control bar device list, opened: the system default first, then each device.
    static DeviceSelectionItem[] Rows(AVClient client, string list)
    {
        var menu = (DeviceSelectionSubmenu)Wiring.Get(client.Bar, list);
        menu.gameObject.SetActive(true);
        return menu.DeviceContainer.GetComponentsInChildren<DeviceSelectionItem>();
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void TheStoredCameraAppliesAtStartAndAControlBarChoiceReachesTheSupplier(string av)
    {
        var (alice, bob, panel) = Meet(av, p => p.VideoDeviceId.SetValue("standin-camera-2"));
        Assert.False(Camera1(AVClient.Shows(panel)));

        AVClient.Click(Rows(alice, "videoOutput")[0]);
        Assert.Equal("", alice.Prefs.VideoDeviceId.GetValue());
        Assert.True(Camera1(AVClient.Shows(panel, Camera1)));

        AVClient.Click(Rows(alice, "audioInput")[2]);
        var devices = alice.App.Resolve<DeviceManager>();
        Assert.Equal("Stand-in Microphone 2", devices.AudioRecording.GetCurrentDevice().DeviceName);
        Assert.Equal(devices.AudioRecording.GetCurrentDevice().DeviceId, alice.Prefs.AudioRecordingDeviceId.GetValue());
    }

    static bool Display(Color32 c) => c.r < 60 && c.g < 60 && c.b < 60;

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ScreenShareStartsFromTheMenusChoiceAndStops(string av)
    {
        var (alice, bob, panel) = Meet(av);
        Assert.True(Camera1(AVClient.Shows(panel)));

        AVClient.Click(alice.Bar, "screenShareToggle");
        var menu = alice.View.Resolve<ScreenshareMenu>();
        menu.GetComponentsInChildren<ScreenshareCategoryToggle>().First(t => t.name == "screenToggle").OnPointerClick(new PointerEventData(null));
        EngineLoop.RunFrame();
        AVClient.Click(menu.GetComponentsInChildren<ScreensharePreviewButton>().Single());
        ((Button)Wiring.Get(menu, "confirmButton")).onClick.Invoke();
        Assert.True(Display(AVClient.Shows(panel, Display)));
        Assert.Equal(1, alice.Toasts);
        Assert.False(((GameObject)Wiring.Get(menu, "panel")).activeSelf);
        var alicePanel = bob.App.Resolve<Tangle.IUserPanelStateProvider>().UserPanelStates[alice.Id];
        AVClient.Until(() => alicePanel.IsScreenShareOn, "screen share seen");

        AVClient.Click(alice.Bar, "screenShareToggle");
        Assert.True(Camera1(AVClient.Shows(panel, Camera1)));
        AVClient.Until(() => !alicePanel.IsScreenShareOn, "screen share end seen");
    }

    static UserPanelVideo Preview(AudioVideoSettings settings) => settings.transform.parent.GetComponentInChildren<UserPanelVideo>(true);

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ThePreviewShowsTheCameraBeforeAndInASessionWithoutBreakingThePublishedStream(string av)
    {
        AVClient.Reset();
        var alice = new AVClient("alice", av, p => MicAndCamera(p, true), join: false);
        var settings = alice.Settings();
        Assert.True(Camera1(AVClient.Shows(Preview(settings))));
        AVClient.Click(settings, "previewCameraDevice");
        AVClient.Click(settings, "previewCameraDevice");
        Assert.False(Preview(settings).gameObject.activeSelf || alice.Connection.OutgoingVideoStream().Streaming());
        UnityEngine.Object.Destroy(settings.transform.root.gameObject);

        alice.Connect();
        var bob = new AVClient("bob", av, p => MicAndCamera(p, false));
        alice.OpenSession();
        bob.OpenSession();
        Assert.True(Camera1(AVClient.Shows(bob.Panel(alice))));
        settings = alice.Settings();
        AVClient.Click(settings, "previewCameraDevice");
        Assert.True(Camera1(AVClient.Shows(Preview(settings))));
        UnityEngine.Object.Destroy(settings.transform.root.gameObject);
        EngineLoop.RunFrame();

        int frames = 0;
        bob.Connection.AvailableIncomingVideoStreams()[alice.Id].VideoFrameDataReceived += _ => frames++;
        AVClient.Until(() => frames > 2, "alice still streams");
        Assert.True(alice.Connection.OutgoingVideoStream().IsPublished());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ASecondSessionAfterTheFirstStillStreams(string av)
    {
        var (alice, bob, panel) = Meet(av);
        Assert.True(Camera1(AVClient.Shows(panel)));

        alice.Disconnect();
        AVClient.Until(() => !bob.Connection.AvailableIncomingVideoStreams().ContainsKey(alice.Id) && !bob.Talking[alice.Id], "alice gone");
        Assert.Null(alice.Connection.OutgoingVideoStream());
        alice.Connect();
        alice.OpenSession();
        Assert.True(Camera1(AVClient.Shows(bob.Panel(alice))));
        AVClient.Until(() => bob.Talking[alice.Id], "alice heard again");
    }

    [Fact]
    public void ZoomingFarOutSwitchesTheReceivedVideoToTheLowStreamAndBack()
    {
        var (_, bob, panel) = Meet(null);
        AVClient.Shows(panel);
        int full = AVClient.Picture(panel).width;
        var viewport = bob.View.Resolve<ViewportSystem>().Viewport;
        viewport.Size(20000, 0.1f);
        AVClient.Until(() => AVClient.Picture(panel).width == full / 2, "low stream");
        viewport.Size(2000, 0.1f);
        AVClient.Until(() => AVClient.Picture(panel).width == full, "high stream");
    }
}
