// Job 19 in the player's session: alice runs the program (its av service as the remote configuration names it)
// and uses her control bar, the screen share menu and the settings' camera preview; bob is a second client on the
// same channel with the app's connection for that service, publishing as his own AVStreamHandler would.
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using Tangle;
using Tangle.App;
using Tangle.App.DeviceManagement;
using Tangle.App.Preferences;
using Tangle.App.Streaming;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

public class VoiceAndVideoTests
{
    // The stand-in hardware: camera 1 is reddish, camera 2 bluish, the shared display dark grey.
    static bool Camera1(Color32 c) => c.r > c.b + 60;
    static bool Display(Color32 c) => c.r < 60 && c.g < 60 && c.b < 60;

    static DiContainer s_Alice;
    static RealtimeClient s_Bob;
    static uint AliceId => s_Alice.Resolve<SessionContext>().User.userId;
    static IStreamingConnection Connection => AppHarness.Get<IStreamingConnection>();
    static IPreferencesProvider Prefs => AppHarness.Get<IPreferencesProvider>();
    static ControlBar Bar => AppHarness.InView<ControlBar>();

    // The program with this av service (null: as shipped).
    static void Boot(string av) => AppHarness.Boot(false, null, av == null ? new (string, string)[0] : new[] { ("av", av) });

    // alice (her preferences set before she joins) in the session; bob with his mic and camera published.
    static void Meet(string av, Action<IPreferencesProvider> alicePrefs = null)
    {
        Boot(av);
        alicePrefs?.Invoke(Prefs);
        s_Alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        s_Bob = RealtimeClient.Join("bob", av: av ?? "agora");
        var bob = s_Bob.Get<IStreamingConnection>();
        bob.OutgoingAudioStream().SetPublishTo(true);
        bob.OutgoingVideoStream().SetPublishTo(true);
    }

    // The video of a user's panel in alice's session, once it shows.
    static UserPanelVideo Panel(uint userId)
    {
        var panels = (IDictionary<uint, UserPanelUI>)Wiring.Get(AppHarness.InView<UserPanelUISystem>(), "_userUIPanels");
        Frames.Until(() => panels.ContainsKey(userId), "the panel shows");
        return (UserPanelVideo)((Ref<IVideoRenderTarget>)Wiring.Get(panels[userId], "renderTarget")).Value;
    }

    static Texture2D Picture(UserPanelVideo panel) => ((RawImage)Wiring.Get(panel, "streamGraphic")).texture as Texture2D;

    // The colour a panel shows, once it shows one that passes.
    static Color32 Shows(UserPanelVideo panel, Func<Color32, bool> until = null)
    {
        Color32 Seen() => Picture(panel).GetPixels(0, 0, 1, 1)[0];
        Frames.Until(() => Picture(panel) != null && (until == null || until(Seen())), "shown");
        return Seen();
    }

    // The colour of the frames bob receives from alice (subscribed as his panel of her would), once one passes.
    static Color32 BobReceives(Func<Color32, bool> until)
    {
        var last = default(Color32);
        var streams = s_Bob.Get<IStreamingConnection>().AvailableIncomingVideoStreams();
        Frames.Until(() => streams.ContainsKey(AliceId) && streams[AliceId].Subscribe(), "alice's stream reaches bob");
        streams[AliceId].VideoFrameDataReceived += frame =>
        {
            var p = frame.yDataOrRGBData;
            last = frame.textureFormat == VideoFrameData.FrameTextureFormat.RGBA32 ? new Color32(p[0], p[1], p[2], p[3]) : new Color32(p[2], p[1], p[0], p[3]);
        };
        Frames.Until(() => until(last), "bob receives it");
        return last;
    }

    // A mouse click on a control, once the pointer reaches it, then a frame as between two clicks.
    static void Click(Component control)
    {
        AppHarness.ClickAt(control);
        EngineLoop.RunFrame();
    }

    static Toggle BarToggle(string field) => (Toggle)Wiring.Get(Bar, field);

    [Theory]
    [InlineData(null, "Agora")]
    [InlineData("tencent", "Tencent")]
    [InlineData("other", "Agora")]
    public void OthersStreamsReachTheirPanelsAndTheControlBarPublishesMicAndCamera(string av, string provider)
    {
        Meet(av);
        Assert.StartsWith(provider, Connection.GetType().Name);
        Assert.False(Connection.OutgoingAudioStream().IsPublished() || Connection.OutgoingVideoStream().IsPublished());
        Assert.True(Camera1(Shows(Panel(s_Bob.User.userId))));

        var heard = false;
        var audio = s_Bob.Get<IStreamingConnection>().AvailableIncomingAudioStreams();
        Frames.Until(() => audio.ContainsKey(AliceId) && audio[AliceId].Subscribe(), "alice's audio reaches bob");
        audio[AliceId].TransmittingStateChanged += on => heard = on;
        Click(BarToggle("audioMuteToggle"));
        Click(BarToggle("videoMuteToggle"));
        Assert.True(Connection.OutgoingAudioStream().IsPublished() && Connection.OutgoingVideoStream().IsPublished());
        BobReceives(Camera1);
        Frames.Until(() => heard, "bob hears alice");
    }

    // The rows of a control bar device list, opened with its toggle: the system default first, then each device.
    static DeviceSelectionItem[] Rows(string list)
    {
        var menu = (DeviceSelectionSubmenu)Wiring.Get(Bar, list);
        Click(Bar.GetComponentsInChildren<Toggle>().Single(t => t.name == menu.name));
        return menu.DeviceContainer.GetComponentsInChildren<DeviceSelectionItem>();
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void TheStoredCameraAppliesAtStartAndAControlBarChoiceReachesTheSupplier(string av)
    {
        Meet(av, p =>
        {
            p.VideoEnabled.SetValue(true);
            p.VideoDeviceId.SetValue("standin-camera-2");
        });
        var own = Panel(AliceId);
        Assert.False(Camera1(Shows(own)));

        Click(Rows("videoOutput")[0].GetComponent<Toggle>());
        Assert.Equal("", Prefs.VideoDeviceId.GetValue());
        Assert.True(Camera1(Shows(own, Camera1)));
        BobReceives(Camera1);

        Click(Rows("audioInput")[2].GetComponent<Toggle>());
        var devices = AppHarness.Get<DeviceManager>();
        Assert.Equal("Stand-in Microphone 2", devices.AudioRecording.GetCurrentDevice().DeviceName);
        Assert.Equal(devices.AudioRecording.GetCurrentDevice().DeviceId, Prefs.AudioRecordingDeviceId.GetValue());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ScreenShareStartsFromTheMenusChoiceAndStops(string av)
    {
        Meet(av, p => p.VideoEnabled.SetValue(true));
        BobReceives(Camera1);
        var toasts = AppHarness.Toasts.Count();

        Click(BarToggle("screenShareToggle"));
        var menu = s_Alice.Resolve<ScreenshareMenu>();
        Click(menu.GetComponentsInChildren<ScreenshareCategoryToggle>().First(t => t.name == "screenToggle"));
        Click(menu.GetComponentsInChildren<ScreensharePreviewButton>().Single().GetComponentInChildren<Toggle>());
        Click((Button)Wiring.Get(menu, "confirmButton"));
        BobReceives(Display);
        Frames.Until(() => AppHarness.Toasts.Count() == toasts + 1, "the share's toast shows");
        Assert.False(((GameObject)Wiring.Get(menu, "panel")).activeSelf);
        var alicePanel = s_Bob.Get<IUserPanelStateProvider>().UserPanelStates[AliceId];
        Frames.Until(() => alicePanel.IsScreenShareOn, "screen share seen");

        Click(BarToggle("screenShareToggle"));
        BobReceives(Camera1);
        Frames.Until(() => !alicePanel.IsScreenShareOn, "screen share end seen");
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ThePreviewShowsTheCameraBeforeAndInASessionWithoutBreakingThePublishedStream(string av)
    {
        Boot(av);
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1"); // at server select
        var settings = AppHarness.Get<Tangle.App.Unity.Settings.SettingsMenu>();
        var page = settings.GetComponentInChildren<AudioVideoSettings>(true);
        var preview = (UserPanelVideo)((Ref<IVideoRenderTarget>)Wiring.Get(Wiring.Get(page, "avPreviewHandler"), "previewVideo")).Value;
        var toggle = (Toggle)Wiring.Get(page, "previewCameraDevice");
        void OpenPage() // with the settings toggle and the entry of its menu
        {
            Click(AppHarness.Get<SettingsMenuToggle>());
            Click(AppHarness.Get<SettingsContextMenu>().transform.Find("AudioVideo"));
        }
        OpenPage();
        Click(toggle);
        Assert.True(Camera1(Shows(preview)));
        Click(toggle);
        Assert.False(preview.gameObject.activeSelf || Connection.OutgoingVideoStream().Streaming());
        Click((Button)Wiring.Get(settings, "closeButton"));

        Prefs.VideoEnabled.SetValue(true);
        s_Alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        s_Bob = RealtimeClient.Join("bob", av: av ?? "agora");
        BobReceives(Camera1);
        OpenPage();
        Click(toggle);
        Assert.True(Camera1(Shows(preview)));
        Click((Button)Wiring.Get(settings, "closeButton"));

        int frames = 0;
        s_Bob.Get<IStreamingConnection>().AvailableIncomingVideoStreams()[AliceId].VideoFrameDataReceived += _ => frames++;
        Frames.Until(() => frames > 2, "alice still streams");
        Assert.True(Connection.OutgoingVideoStream().IsPublished());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("tencent")]
    public void ASecondSessionAfterTheFirstStillStreams(string av)
    {
        Meet(av, p => p.VideoEnabled.SetValue(true));
        BobReceives(Camera1);

        AppHarness.Await(AppHarness.Get<IAppViewController>().LoadServerSelect(s_Alice.Resolve<SessionContext>().User, default)); // as leaving does
        Frames.Until(() => !s_Bob.Get<IStreamingConnection>().AvailableIncomingVideoStreams().ContainsKey(AliceId), "alice gone");
        AppHarness.OpenSession("Commons"); // from server select, which turns the camera off
        Click(BarToggle("videoMuteToggle"));
        BobReceives(Camera1);
    }

    [Fact]
    public void ZoomingFarOutSwitchesTheReceivedVideoToTheLowStreamAndBack()
    {
        Meet(null);
        var panel = Panel(s_Bob.User.userId);
        Shows(panel);
        int full = Picture(panel).width;
        var viewport = s_Alice.Resolve<ViewportSystem>().Viewport;
        viewport.Size(20000, 0.1f);
        Frames.Until(() => Picture(panel).width == full / 2, "low stream");
        viewport.Size(2000, 0.1f);
        Frames.Until(() => Picture(panel).width == full, "high stream");
    }
}
