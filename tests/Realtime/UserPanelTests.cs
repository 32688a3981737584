using System.Collections.Generic;
using System.Linq;
using Tangle;
using Tangle.App.Unity;
using Tangle.Player;
using TMPro;
using Tangle.App.Preferences;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// Job 15 in the player's session (alice) with bob as a second client: alice's UserPanelUISystem shows bob's panel
// with his name and mute indicator, his room, status and fingies; the directory lists both; alice's mic, from the
// control bar and its shortcut, reaches her panel and bob; with the mouse on the panels she sets a status of up to
// its 50 characters and clears it, raises her hand and sends bob a heart, each control telling what it does in its
// tooltip; she sets bob's volume on his panel.
public class UserPanelTests
{
    [Fact]
    public void PanelsShowEachUsersStateTheDirectoryListsThemAndTheMicToggleReachesTheLocalPanel()
    {
        AppHarness.Boot();
        var alice = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bob = RealtimeClient.Join("bob");
        var panels = (IDictionary<uint, UserPanelUI>)Wiring.Get(AppHarness.InView<UserPanelUISystem>(), "_userUIPanels");
        Frames.Until(() => panels.ContainsKey(bob.User.userId) && panels.Values.All(p => p.transform.parent.GetComponent<RoomLayout>()), "bob's panel shows in the room beside hers");
        var name = panels[bob.User.userId].GetComponentInChildren<UserPanelName>();
        var muted = (GameObject)Wiring.Get(name, "muteIndicator");
        Frames.Until(() => ((TMP_Text)Wiring.Get(name, "nameLabel")).text == "Bob Baker" && muted.activeSelf, "with his name, muted");
        var directory = alice.Resolve<SessionDirectory>();
        Frames.Until(() => directory.UserUIs.Count == 2, "the directory lists both users");
        var bobsRow = directory.UserUIs.Values.Single(row => row.UserId == bob.User.userId);
        Assert.True(((GameObject)Wiring.Get(bobsRow, "muteIndicator")).activeSelf);

        var local = bob.Get<IUserPanelStateProvider>().LocalUserPanel;
        local.SetMic(true);
        local.SetUserStatus("focusing");
        local.SetFingieState(0.5f);
        local.SetOverlayState(IUserPanelState.PanelOverlayState.NiceTowne);
        var seen = alice.Resolve<IUserPanelStateProvider>().UserPanelStates[bob.User.userId];
        Frames.Until(() => seen.UserStatus == "focusing" && seen.FingieState == 0.5f && seen.OverlayState == IUserPanelState.PanelOverlayState.NiceTowne, "bob's panel follows");
        Assert.False(muted.activeSelf);
        Assert.False(((GameObject)Wiring.Get(bobsRow, "muteIndicator")).activeSelf);

        var mic = (UnityEngine.UI.Toggle)Wiring.Get(AppHarness.InView<ControlBar>(), "audioMuteToggle");
        var alices = bob.Get<IUserPanelStateProvider>().UserPanelStates[alice.Resolve<SessionContext>().User.userId];
        ScreenSupport.Click(mic); // with the mouse
        Frames.Until(() => alices.IsMicOn, "alice's mic, on from the bar, reaches bob");
        ScreenSupport.Press(ScreenSupport.Actions.Session.ToggleMic);
        Frames.Until(() => !alices.IsMicOn && !mic.isOn, "and off with its shortcut");

        // Only her own name is the button that opens avatar customization, with its tooltip.
        foreach (var (id, own) in new[] { (alice.Resolve<SessionContext>().User.userId, true), (bob.User.userId, false) })
        {
            var panelName = panels[id].GetComponentInChildren<UserPanelName>();
            Assert.Equal((own, own), (((Behaviour)Wiring.Get(panelName, "button")).enabled, ((Behaviour)Wiring.Get(panelName, "changeAvatarTooltip")).enabled));
        }

        // Her status button opens the pop-up, where a long status is kept whole; her status line clears it.
        var hers = panels[alice.Resolve<SessionContext>().User.userId];
        var status = hers.GetComponentInChildren<UserPanelStatus>();
        AppHarness.PointAt((Component)Wiring.Get(status, "userStatusButton"));
        ScreenSupport.ShowsTooltip("Set your status");
        AppHarness.ClickAt((Component)Wiring.Get(status, "userStatusButton"));
        TextInputPopup popUp = null;
        Frames.Until(() => popUp = Object.FindAnyObjectByType<TextInputPopup>(), "the status pop-up opens");
        var field = (TMP_InputField)Wiring.Get(popUp, "textInput");
        const string text = "this status is far too long for the panel, really";
        AppHarness.ClickAt(field);
        field.TypeText(text);
        EngineLoop.RunFrames(3);
        Assert.Equal(text, field.text);
        AppHarness.ClickAt((Component)Wiring.Get(popUp, "primaryActionButton"));
        Frames.Until(() => alices.UserStatus == text, "bob sees all of her status");
        AppHarness.ClickAt((Component)Wiring.Get(status, "userStatusContainer"));
        Frames.Until(() => alices.UserStatus == "", "and its clearing");

        // The pointer over her panel shows the button that raises her hand; a tap raises it a step.
        ScreenSupport.Point(ScreenSupport.ScreenOf(hers));
        AppHarness.ClickAt((Component)Wiring.Get(hers.GetComponentInChildren<FingieUI>(), "fingieButton"));
        Frames.Until(() => alices.FingieState == 0.3f, "bob sees her hand raised");
        ScreenSupport.ShowsTooltip("Raise your hand"); // until it is all the way up

        // The heart button on bob's panel sends him a heart, which rises on his panel.
        RealtimeMessage heart = null;
        bob.Get<Tangle.Messaging.IMessageProvider>().MessageReceived += message => heart = message;
        AppHarness.ClickAt((Component)Wiring.Get(panels[bob.User.userId], "userHeartButton"));
        Frames.Until(() => heart != null && Newtonsoft.Json.JsonConvert.DeserializeObject<VFXData>(heart.payload).TargetUserId == bob.User.userId && panels[bob.User.userId].GetComponentInChildren<UserHeart>(), "bob gets her heart");

        // Over bob's panel shows his volume slider, at full volume: dragged to none it shows his mute mark; dragged to
        // 60 % it stores his volume, which the app started again reads.
        var slider = (Slider)Wiring.Get(panels[bob.User.userId], "volumeSlider");
        var mark = (GameObject)Wiring.Get(panels[bob.User.userId], "volumeMuteIndicator");
        ScreenSupport.Point(ScreenSupport.ScreenOf(panels[bob.User.userId]));
        Assert.True(slider.gameObject.activeSelf);
        Assert.Equal((1f, false), (slider.value, mark.activeSelf));
        var middle = ScreenSupport.ScreenOf(slider);
        var half = ScreenSupport.ScreenOf(slider.handleRect) - middle; // at full volume the handle stands at the right end
        ScreenSupport.Drag(middle + half, middle - half - new Vector2(5, 0), Mouse.current.leftButton);
        Assert.Equal((0f, true), (slider.value, mark.activeSelf));
        ScreenSupport.Drag(middle - half, middle + half * 0.2f, Mouse.current.leftButton);
        Assert.False(mark.activeSelf);
        Assert.Equal(0.6f, slider.value, 2);

        bob.Leave();
        Frames.Until(() => directory.UserUIs.Count == 1 && !panels.ContainsKey(bob.User.userId), "bob's panel and row go");
        AppHarness.Boot(restart: true);
        Assert.Equal(0.6f, AppHarness.Get<IPreferencesProvider>().UserVolumesDictionary[bob.User.userId.ToString()], 2);
    }
}
