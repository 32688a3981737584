using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Tangle;
using Tangle.App;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.UserPanelState.Normcore;
using UnityEngine;
using Xunit;

public class DebugToolsTests
{
    // Presses the SRDebugger option with this display name, as its panel's button would (or turns its toggle on).
    internal static void Option(string name)
    {
        var (container, member) = SRDebug.Instance.OptionContainers
            .SelectMany(c => c.GetType().GetMembers().Where(m => m.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName == name).Select(m => (c, m)))
            .Single();
        if (member is PropertyInfo toggle) toggle.SetValue(container, true);
        else ((MethodInfo)member).Invoke(container, null);
    }

    [Fact]
    public void ClientInspectorWindow_Disconnects_BackToSignIn()
    {
        ToolsSupport.Start(ToolsSupport.NewFolder());
        ToolsSupport.SignIn();
        Option("Inspect Client");
        GUI.SimulateClick("Disconnect");
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.View() is LoginView));
    }

    [Fact]
    public void ToastWindow_QueuesToasts_UntilClosed()
    {
        ToolsSupport.Start(ToolsSupport.NewFolder());
        Option("Toast Debug Window");
        GUI.SimulateClick("Error Toast");
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.Spawned<ErrorToast>() != null));
        GUI.SimulateClick("X");
        EngineLoop.RunFrames(2);
        GUI.SimulateClick("Default Toast");
        EngineLoop.RunFrames(2);
        Assert.Null(ToolsSupport.Spawned<DefaultToast>());
    }

    // The index the program builds at launch gives a target the inspector of its nearest registered base or
    // interface: the feature set's option opens a window with the inspector of IFeatureSet, until it is closed.
    [Fact]
    public void RuntimeInspectors_AreFoundByTheNearestInspectedType_AndOpenInAWindow()
    {
        var featureSet = ToolsSupport.Start(ToolsSupport.NewFolder()).Resolve<IFeatureSet>();
        Option("Inspect Feature Set");
        EngineLoop.RunFrames(2);
        Assert.Contains(featureSet.GetType().Name, GUI.ShownWindows);
        GUI.SimulateClick("X");
        EngineLoop.RunFrames(2);
        Assert.Empty(GUI.ShownWindows);
        Assert.True(RuntimeInspectorIndex.TryGetInspectorTypeFor(typeof(NormcoreUserPanelStatesProvider), out var type));
        Assert.Equal(typeof(UserPanelStatesProviderInspector), type);
        Assert.False(RuntimeInspectorIndex.TryGetInspectorTypeFor(typeof(Client), out _));
    }

    // In a development build on the Development server "aj", the puppet controls add a puppet to a room: a second
    // client with its own container, which signs up, joins the session and shows up in the user's session; the app
    // still exits.
    [Fact]
    public void PuppetControls_AddAPuppet_ThatJoinsTheSessionAndShowsUpForTheUser()
    {
        AppHarness.Boot(false, new[] { "--developmentbuild" });
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "aj");
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UserPanelUI>());
        Option("Show Controls");
        EngineLoop.RunFrame();
        Assert.Contains("Puppet Controls", GUI.ShownWindows);

        GUI.SimulateClick("Add"); // beside the lobby, the room the session opened in
        Frames.Until(() => UnityEngine.Object.FindObjectsOfType<UserPanelUI>().Length == 2, "the puppet's panel shows");
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UserPanelUI>(), panel => !panel.name.Contains("Alice"));

        // With the puppet about, Exit from the settings menu, confirmed, quits.
        AppHarness.ClickAt(AppHarness.Get<SettingsMenuToggle>());
        AppHarness.ClickAt(AppHarness.Get<SettingsContextMenu>().transform.Find("Exit"));
        ActionablePopUp popUp = null;
        Frames.Until(() => popUp = UnityEngine.Object.FindObjectOfType<ActionablePopUp>(), "the pop-up asks");
        AppHarness.ClickAt((UnityEngine.Component)Tangle.Player.Wiring.Get(popUp, "primaryActionButton"));
        Frames.Until(() => EngineLoop.QuitRequested, "the app quits");
    }
}
