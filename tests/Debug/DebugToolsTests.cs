using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Tangle;
using Tangle.App;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.UserPanelState.Normcore;
using UnityEngine;
using Xunit;

public class DebugToolsTests
{
    // Presses the SRDebugger option with this display name, as its panel's button would.
    static void Option(string name)
    {
        var option = SRDebug.Instance.OptionContainers
            .Select(c => (c, m: c.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName == name)))
            .Single(o => o.m != null);
        option.m.Invoke(option.c, null);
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

    // The index the program builds at launch: a target gets the inspector of its nearest registered base or interface.
    [Fact]
    public void RuntimeInspectors_AreFoundByTheNearestInspectedType()
    {
        var featureSet = ToolsSupport.Start(ToolsSupport.NewFolder()).Resolve<IFeatureSet>();
        Assert.True(RuntimeInspectorIndex.TryCreateInspectorFor(featureSet, out var inspector));
        Assert.IsType<FeatureSetInspector>(inspector);
        Assert.Same(featureSet, inspector.Target);
        Assert.True(RuntimeInspectorIndex.TryGetInspectorTypeFor(typeof(NormcoreUserPanelStatesProvider), out var type));
        Assert.Equal(typeof(UserPanelStatesProviderInspector), type);
        Assert.False(RuntimeInspectorIndex.TryGetInspectorTypeFor(typeof(Client), out _));
    }

    [Fact]
    public void Puppet_IsASecondClientWithItsOwnContainer()
    {
        var container = ToolsSupport.Start(ToolsSupport.NewFolder());
        var settings = container.Resolve<TangleEnvironmentSettings>();
        var create = Puppet.Create(settings, default).GetAwaiter();
        Assert.True(EngineLoop.RunUntil(() => create.IsCompleted));
        var puppet = create.GetResult();
        var signUp = JalroLix.AbsurdServer.AbsurdServer.SignUp(settings.AbsurdServerUri, "puppet@puppet-test.example", "puppet-pass-1", "", default);
        Assert.True(EngineLoop.RunUntil(() => signUp.IsCompleted));
        var connect = puppet.Client.Connect(new ClientContext(signUp.Result, settings), default);
        Assert.True(EngineLoop.RunUntil(() => connect.IsCompleted));
        Assert.Equal(ClientConnectionState.Connected, puppet.Client.ConnectionState);
        Assert.NotSame(container.Resolve<IClient>(), puppet.Client);
    }
}
