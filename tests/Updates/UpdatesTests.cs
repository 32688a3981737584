using System;
using System.IO;
using System.Linq;
using Tangle;
using Tangle.App;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Update;
using Tangle.Player;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class UpdatesTests
{
    // The install folder holds the patcher stand-in with an online build 2.0.0 of one file; the running
    // build is 1.0.1. Returns the install folder, which is the working directory as in an installed app.
    static string Install()
    {
        var install = ToolsSupport.NewFolder();
        var online = Path.Combine(install, "RepairOrUpdate", "online");
        Directory.CreateDirectory(online);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "RepairOrUpdate", "TangleRepairOrUpdate.exe"), Path.Combine(install, "RepairOrUpdate", "TangleRepairOrUpdate.exe"));
        File.WriteAllText(Path.Combine(online, "version.txt"), "2.0.0");
        File.WriteAllText(Path.Combine(install, "version.txt"), "1.0.1");
        return install;
    }

    // The remote configuration with another VersionNumber.json, served where the app looks for it.
    static void ServeVersions(string json)
    {
        var data = ToolsSupport.NewFolder();
        File.Copy(Path.Combine(Application.streamingAssetsPath, "ServicesConfig.json"), Path.Combine(data, "ServicesConfig.json"));
        File.WriteAllText(Path.Combine(data, "VersionNumber.json"), json);
        UnityWebRequest.HostOverrides["downloads.example"] = DataServer.Start(data);
    }

    // The update notifications following a UnityVersionCheck (bound in place of the app's AlwaysUpToDate).
    static IVersionCheck BindUnityVersionCheck(Zenject.DiContainer container)
    {
        container.Unbind<IVersionCheck>();
        container.Bind<IVersionCheck>().To<UnityVersionCheck>().AsSingle();
        container.Inject(ToolsSupport.Find<PatcherNotifications>());
        return container.Resolve<IVersionCheck>();
    }

    static VersionCheckResult Check(IVersionCheck versionCheck)
    {
        var check = versionCheck.CheckVersion(default);
        Assert.True(EngineLoop.RunUntil(() => check.IsCompleted));
        return check.Result;
    }

    // Update now on the update toast, then Restart now on the pop-up.
    static void UpdateNowAndRestart()
    {
        ToolsSupport.Spawned<ActionableToast>().GetComponentsInChildren<ToastActionButton>()[0].OnPointerClick(null);
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.Spawned<ActionablePopUp>()?.GetComponent<CanvasGroup>().alpha == 1));
        ToolsSupport.Spawned<ActionablePopUp>().GetComponentsInChildren<PopUpActionButton>()[0].OnPointerClick(null);
    }

    // The steps each call to the patcher in this folder ran (the two words after its target).
    static string[] Steps(string folder) => File.ReadAllLines(Path.Combine(folder, "calls.log"))
        .Select(call => string.Join(" ", call.Split(' ').SkipWhile(word => word != "-target").Skip(2).Take(2))).ToArray();

    [Fact]
    public void RequiredUpdate_RestartPopUp_UpdatesThePatcherAndTheApp_AndTheNewBuildShowsPatchNotes()
    {
        var install = Install();
        var persistent = ToolsSupport.NewFolder();
        var cwd = Directory.GetCurrentDirectory();
        var applicationData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ToolsSupport.NewFolder()); // the patcher's staging folder is under it
        Directory.SetCurrentDirectory(install);
        try
        {
            var container = ToolsSupport.Start(persistent);
            ServeVersions("{\"release\": \"2.0.0\", \"debugpatcher\": \"1.0.104\"}");
            Assert.Equal(VersionCheckResult.RequiredUpdateAvailable, Check(BindUnityVersionCheck(container)));
            UpdateNowAndRestart();

            // The restarted app runs the patcher: its own check, and as its version differs from the one wanted, its
            // download and, from the staging folder, its apply; then the app's check, download, apply; then it quits.
            Assert.True(EngineLoop.RunUntil(() => EngineLoop.QuitRequested, 30));
            Assert.True(EngineLoop.RunUntil(() => File.ReadAllText(Path.Combine(install, "version.txt")) == "2.0.0"));
            Assert.Equal(new[] { "-checkFilesOnline -patcher", "-prepareZipUpdate -bucketFolder", "-checkFilesOnline", "-prepareZipUpdate", "-applyUpdate" },
                Steps(Path.Combine(install, "RepairOrUpdate")));
            Assert.Equal(new[] { "-applyUpdate -patcher" }, Steps(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "updateStagingFolder")));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", applicationData);
        }

        // The installed 2.0.0 starts with the same data; signing in checks the version and shows the patch notes.
        Program.Launch(new[] { "--persistentdatapath", persistent });
        Application.version = "2.0.0";
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.View() != null, 30));
        ToolsSupport.SignIn();
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.Spawned<PatchNotesPopup>() != null, 30));
    }

    [Fact]
    public void OptionalUpdate_ToastsOnce_AndWithoutThePatcherTheRestartedAppOpensAgain()
    {
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(ToolsSupport.NewFolder());
        try
        {
            var container = ToolsSupport.Start(ToolsSupport.NewFolder());
            ServeVersions("{\"release\": \"0.0.5\"}"); // an older build, though of a higher revision, is no update
            var versionCheck = BindUnityVersionCheck(container);
            Assert.Equal(VersionCheckResult.UpToDate, Check(versionCheck));
            ServeVersions("{\"release\": \"1.1.0\"}");
            Assert.Equal(VersionCheckResult.OptionalUpdateAvailable, Check(versionCheck));
            Check(versionCheck);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ActionableToast>(), t => t.name.EndsWith("(Clone)"));

            UpdateNowAndRestart();
            Assert.True(EngineLoop.RunUntil(() => ToolsSupport.AppContainer() is var c && c != null && c != container && ToolsSupport.View() is LoginView, 30));
            Assert.False(EngineLoop.QuitRequested);
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }
}
