using System;
using System.IO;
using System.Linq;
using mixpanel;
using Newtonsoft.Json.Linq;
using Sentry;
using Sentry.Unity;
using Tangle;
using Tangle.Player;
using UnityEngine;
using Xunit;

public class TelemetryTests
{
    // The program launched as a build of this version, with persistent data in a new folder; a build of another
    // version than the program's runs Sentry's start again once its version is set.
    static string Launch(string version)
    {
        var persistent = ToolsSupport.NewFolder();
        Program.Launch(new[] { "--persistentdatapath", persistent });
        if (version != Program.Version)
        {
            SentrySdk.Close();
            Application.version = version;
            SentryInitialization.Init();
        }
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.View() != null, 30));
        return persistent;
    }

    // What Sentry reported, as its transport keeps it where a user reads it: each event and transaction a line.
    static JObject[] Reported(string persistent)
    {
        var file = Path.Combine(persistent, "Sentry", "sent.jsonl");
        var lines = File.Exists(file) ? File.ReadAllText(file).Split('\n') : new string[1];
        return lines.Take(lines.Length - 1).Select(JObject.Parse).ToArray();
    }

    static string[] Tracked() => Mixpanel.Sent.Select(v => v["event"]?.ToString()).Where(e => e != null).ToArray();

    [Fact]
    public void AppStartAndSignInAreTracked_ALoggedErrorAndTheLoginSpanAreReported()
    {
        var persistent = Launch(Program.Version);
        try
        {
            Assert.Contains("SessionStart", Tracked());
            ToolsSupport.SignIn();
            Assert.True(EngineLoop.RunUntil(() => Tracked().Contains("LoggedIn")));

            ToolsSupport.AppContainer().Resolve<ITangleLogger>().Error("reported");
            Assert.True(EngineLoop.RunUntil(() => Reported(persistent).Any(e => (string)e["logentry"]?["message"] == "reported")));
            // The login's span (the backend call, ended when the call completed) inside its sequence's transaction.
            Assert.Contains(Reported(persistent), t => (string)t["transaction"] == "Login Sequence" &&
                t["spans"].Any(s => (string)s["op"] == "UnityClient.Login_Internal" && s["timestamp"] != null));
        }
        finally { SentrySdk.Close(); }
    }

    [Fact]
    public void ABuildWithoutRevisionNumber_TracksAndReportsNothing()
    {
        var persistent = Launch("1.0.0");
        ToolsSupport.SignIn();
        ToolsSupport.AppContainer().Resolve<ITangleLogger>().Exception(new InvalidOperationException("kept"));
        SentrySdk.Close();
        Assert.Empty(Mixpanel.Sent);
        Assert.Empty(Reported(persistent));
    }
}
