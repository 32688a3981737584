// Job 3: server select lists the memberships with their online counts, joins one, logs out.
using System.Linq;
using Tangle;
using Tangle.App.Unity;
using Tangle.App.UI.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServerSelectTests
{
    [Fact]
    public void TheMembershipsAreListedWithOnlineCountsAndChoosingOneOpensItsSession()
    {
        AppHarness.Boot();
        RealtimeClient.Join("bob");
        // An unknown --server leaves the choice to server select.
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Nowhere");
        var view = (ServerSelectView)AppHarness.View;
        Assert.Equal(new[] { "Commons", "Workshop", "aj" }, AppHarness.Tiles);
        // On a first start the first tile is chosen and its profile loads.
        Assert.Equal(new[] { true, false, false }, view.GetComponentsInChildren<ServerSelectionToggleUI>().Select(t => t.isOn));
        Frames.Until(() => ((Tangle.Unity.UI.Text.Text)Wiring.Get(view, "serverNameHeader")).text == "Commons", "the first tile's profile loads");
        var online = (TMP_Text)Wiring.Get(Wiring.Get(view, "userCountView"), "onlineUserCount");
        AppHarness.ChooseServer("Workshop");
        Assert.Equal("0", online.text);
        AppHarness.ChooseServer("Commons");
        Assert.Equal("1", online.text);

        // A display name typed into its field is kept and saved to the profile on joining.
        var name = (TMP_InputField)Wiring.Get(view, "usernameInputField");
        AppHarness.ClickAt(name);
        name.TypeText("Alice B\n");
        Assert.Equal("Alice B", name.text);
        AppHarness.ClickAt((Button)Wiring.Get(view, "joinServerButton"));
        Frames.Until(() => AppHarness.View is SessionView, "the session opens");
        var session = AppHarness.Get<Session>().Context;
        Assert.Equal("Commons", session.ServerInfo.name);
        var profile = RealtimeClient.Await(AppHarness.Get<ITangleBackendProvider>().GetOwnMemberProfile(session.User.authToken, session.ServerInfo.serverId, default));
        Assert.Equal("Alice B", profile.data.DisplayName);
    }

    [Fact]
    public void LoggingOutReturnsToLogin()
    {
        AppHarness.Boot();
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1");
        AppHarness.ClickAt((Button)Wiring.Get(AppHarness.View, "logoutButton"));
        Component confirm = null;
        Frames.Until(() => Object.FindAnyObjectByType<ActionablePopUp>() is ActionablePopUp popUp
            && Wiring.Get(confirm = (Component)Wiring.Get(popUp, "primaryActionButton"), "_popUp") != null, "the log out pop-up is ready");
        AppHarness.ClickAt(confirm);
        Frames.Until(() => AppHarness.View is LoginView, "login opens");
        Assert.Equal(ClientConnectionState.Disconnected, AppHarness.Get<IClient>().ConnectionState);
    }
}
