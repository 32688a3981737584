using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using mixpanel;
using Sentry;
using Sentry.Extensibility;
using Sentry.Protocol.Envelopes;
using Sentry.Unity;
using Tangle;
using Tangle.Player;
using UnityEngine;
using Xunit;

public class TelemetryTests
{
    // Sentry's transport for tests: envelopes go nowhere, so nothing leaves this machine.
    class Nowhere : ITransport
    {
        public Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default) => Task.CompletedTask;
    }

    // The program's launch with Sentry started as its Unity layer does, from the project's options asset;
    // returns what Sentry reports (events and transactions, as they go to the transport).
    static ConcurrentQueue<object> Launch(string version)
    {
        var reported = new ConcurrentQueue<object>();
        Program.Launch(new[] { "--persistentdatapath", ToolsSupport.NewFolder() });
        Application.version = version;
        SentryUnity.Init(options =>
        {
            ScriptableObject.CreateInstance<SentryOptionsConfiguration>().Configure(options);
            options.Dsn = "https://key@sentry.example/1";
            options.Transport = new Nowhere();
            options.TracesSampleRate = 1;
            options.SetBeforeSend((e, _) => { reported.Enqueue(e); return e; });
            options.SetBeforeSendTransaction((t, _) => { reported.Enqueue(t); return t; });
        });
        Assert.True(EngineLoop.RunUntil(() => ToolsSupport.View() != null, 30));
        return reported;
    }

    static string[] Tracked() => Mixpanel.Sent.Select(v => v["event"]?.ToString()).Where(e => e != null).ToArray();

    [Fact]
    public void AppStartAndSignInAreTracked_ExceptionsAndTheLoginSpanAreReported()
    {
        var sentry = Launch(Program.Version);
        try
        {
            Assert.Contains("SessionStart", Tracked());
            ToolsSupport.SignIn();
            Assert.True(EngineLoop.RunUntil(() => Tracked().Contains("LoggedIn")));

            var error = new InvalidOperationException("reported");
            ToolsSupport.AppContainer().Resolve<ITangleLogger>().Exception(error);
            Assert.True(EngineLoop.RunUntil(() => sentry.OfType<SentryEvent>().Any(e => e.Exception == error)));
            // The login's span (the backend call, ended when the call completed) inside its sequence's transaction.
            Assert.Contains(sentry.OfType<SentryTransaction>(), t => t.Name == "Login Sequence" &&
                t.Spans.Any(s => s.Operation == "UnityClient.Login_Internal" && s.IsFinished));
        }
        finally { SentrySdk.Close(); }
    }

    [Fact]
    public void ABuildWithoutRevisionNumber_TracksAndReportsNothing()
    {
        var sentry = Launch("1.0.0");
        ToolsSupport.SignIn();
        ToolsSupport.AppContainer().Resolve<ITangleLogger>().Exception(new InvalidOperationException("kept"));
        Assert.Empty(Mixpanel.Sent);
        Assert.Empty(sentry);
    }
}
