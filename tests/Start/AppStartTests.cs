// Job 1: the start, from the program's first scene to TangleApp.Open.
using Tangle;
using Tangle.App;
using Tangle.App.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AppStartTests
{
    [Fact]
    public void TheAppSceneIsInstalledWithTheRemoteConfigurationAndOpensTheApp()
    {
        AppHarness.Boot();
        // The remote configuration names agora for the "av" service.
        Assert.Equal("agora", AppHarness.Get<IRemoteConfiguration>().AppAttributes.ServicesConfig["av"]);
        Assert.False(AppHarness.Get<TangleApp>().IsClosed);
        Assert.IsType<LoginView>(AppHarness.View);
    }

    [Fact]
    public void AFailedConfigurationLoadShowsTheFailureDialogWhoseButtonQuits()
    {
        // Launch is used instead of Boot, and the network is then made unreachable so that loading
        // the configuration fails.
        AppHarness.Launch();
        Application.internetReachability = NetworkReachability.NotReachable;
        try
        {
            // Only the failure dialog draws a "Quit" button.
            GUI.SimulateClick("Quit");
            Frames.Until(() => EngineLoop.QuitRequested, "the dialog's Quit is clicked");
            // After quitting, the App scene was never loaded.
            Assert.False(SceneManager.GetSceneByName("App").IsValid());
        }
        finally
        {
            // Reachability is restored even if an assertion fails, so later tests run online.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }
}
