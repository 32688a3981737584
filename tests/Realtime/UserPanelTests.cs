using System.Linq;
using Moq;
using Tangle;
using Tangle.App;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using Xunit;
using Zenject;

public class UserPanelTests
{
    // A client's session directory, with the row factories SessionScreenInstaller binds.
    static SessionDirectory Directory(RealtimeClient client)
    {
        var screen = new DiContainer(new[] { client.Container });
        screen.Bind<IAvatarIcons>().FromInstance(Mock.Of<IAvatarIcons>());
        screen.Bind<Focus>().FromInstance(null);
        var templates = new GameObject("Row templates");
        templates.SetActive(false);
        screen.BindFactory<SessionDirectoryUserUI, SessionDirectoryUserUI.Factory>().FromComponentInNewPrefab(Wiring.Child<SessionDirectoryUserUI>(templates.transform));
        screen.BindFactory<SessionDirectoryRoomUI, SessionDirectoryRoomUI.Factory>().FromComponentInNewPrefab(Wiring.Child<SessionDirectoryRoomUI>(templates.transform));
        var directory = Wiring.Add<SessionDirectory>(new GameObject("Session directory", typeof(RectTransform)));
        screen.BindInstance(directory);
        screen.Inject(directory.GetComponentInChildren<SessionDirectoryUISpawner>());
        screen.Inject(directory);
        return directory;
    }

    [Fact]
    public void PanelChangeReachesTheOtherClientAndTheDirectoryListsBoth()
    {
        RealtimeClient.Reset(avatarData: true);
        var alice = RealtimeClient.Join("alice");
        var bob = RealtimeClient.Join("bob");
        var panels = alice.Get<IUserPanelStateProvider>();
        Frames.Until(() => panels.UserPanelStates.ContainsKey(bob.User.userId), "bob's panel appears");
        var directory = Directory(alice);
        Frames.Until(() => directory.UserUIs.Count == 2, "the directory lists both users");
        var bobsRow = directory.UserUIs.Values.Single(row => row.UserId == bob.User.userId);
        var muted = (GameObject)Wiring.Get(bobsRow, "muteIndicator");
        Assert.True(muted.activeSelf);

        var local = bob.Get<IUserPanelStateProvider>().LocalUserPanel;
        local.SetMic(true);
        local.SetUserStatus("focusing");
        local.SetFingieState(0.5f);
        local.SetOverlayState(IUserPanelState.PanelOverlayState.NiceTowne);
        var seen = panels.UserPanelStates[bob.User.userId];
        Frames.Until(() => seen.UserStatus == "focusing" && seen.FingieState == 0.5f && seen.OverlayState == IUserPanelState.PanelOverlayState.NiceTowne, "bob's panel follows");
        Assert.False(muted.activeSelf);

        bob.Leave();
        Frames.Until(() => directory.UserUIs.Count == 1 && !panels.UserPanelStates.ContainsKey(bob.User.userId), "bob's panel and row go");
    }
}
