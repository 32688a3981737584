/*
 * Tests small components one at a time. The token test rebuilds the expected signature with an
 * HMAC and compares it with the token. The cloud recording test points the component at a loopback
 * REST server that answers with fixed ids and records every call. It then checks the order of the
 * paths and their bodies. The ML test reads the per-platform flag tables and deserializes a model.
 * The colour test sets ColourTester's amounts and checks what it writes into its images.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BlendModes;
using NatSuite.ML;
using NatSuite.ML.Internal;
using Newtonsoft.Json.Linq;
using Tangle.Player;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class SmallPartsTests
{
    [Fact]
    public void TokenGenerator_SignsChannelAndUserUntilTheExpiry()
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The token is split on ':' into app id, signature and expiry time.
        var parts = TokenGenerator.GenerateRtcToken("app-1", "certificate", "standup", "42", 3600).Split(':');
        Assert.Equal("app-1", parts[0]);
        // The expiry must be now plus 3600 seconds, give or take one second, in case a second
        // boundary passes between the two clock reads.
        Assert.InRange(long.Parse(parts[2]), now + 3599, now + 3601);
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("certificate"));
        // The signature is the lower-case hex HMAC-SHA256, keyed by the certificate, of app id,
        // channel, uid and expiry joined with no separator, for example "app-1standup42" followed
        // by the expiry.
        Assert.Equal(Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes("app-1standup42" + parts[2]))).ToLower(), parts[1]);
    }

    // The cloud recording REST service on this machine: answers acquire and start, records every call.
    static (string host, ConcurrentQueue<(string path, string auth, JObject body)> calls) RecordingService()
    {
        // A concurrent queue is used because the handler runs on the server's threads, not the
        // test's.
        var calls = new ConcurrentQueue<(string, string, JObject)>();
        var site = LoopbackServer.Start(async context =>
        {
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var path = context.Request.Url.AbsolutePath;
            // A request with an empty body is recorded with a null body instead of failing to
            // parse.
            calls.Enqueue((path, context.Request.Headers["Authorization"], body.Length > 0 ? JObject.Parse(body) : null));
            // Acquire answers resource id res-7 and start answers sid sid-9; both ids must then
            // appear in the stop and query paths.
            var answer = path.EndsWith("/acquire") ? "{\"resourceId\":\"res-7\"}" : path.EndsWith("/start") ? "{\"sid\":\"sid-9\"}" : "{}";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
        });
        // Only the scheme, host and port are returned, for use as the component's REST host.
        return (site.GetLeftPart(UriPartial.Authority), calls);
    }

    [Fact]
    public void AgoraCloudRecording_StartsAMixRecordingOfTheStoredChannel_AndStopsIt()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = ToolsSupport.NewFolder();
        // The channel token, both UIDs and the channel name are expected back in the recorded
        // request bodies below.
        PlayerPrefs.SetString("token", "channel-token");
        PlayerPrefs.SetString("UID", "1234");
        PlayerPrefs.SetString("NchannelName", "standup");
        PlayerPrefs.SetString("remoteUserUID", "5678");
        var (host, calls) = RecordingService();
        var recording = Wiring.Add<AgoraCloudRecording>(new GameObject("Recording"));
        recording.restHost = host;
        var logged = new ConcurrentQueue<string>();
        Application.LogCallback log = (message, _, _) => logged.Enqueue(message);
        Application.logMessageReceived += log;
        // One frame lets the component start before its button is used.
        EngineLoop.RunFrame();

        // The recording reports its state in the log only.
        recording.startStopButton.onClick.Invoke();
        // RunUntil reports whether the condition held, so a recording that never starts fails here
        // rather than hanging.
        Assert.True(EngineLoop.RunUntil(() => logged.Contains("Recording Started")));
        recording.startStopButton.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => logged.Contains("Recording Stopped")));
        // The handler is removed so that later tests' log messages do not reach this queue.
        Application.logMessageReceived -= log;

        var c = calls.ToArray();
        // 17 is the length of "/cloud_recording/", so each path is compared from just after that
        // segment; stop and query carry both the resource id and the sid.
        Assert.Equal(new[] { "acquire", "resourceid/res-7/mode/mix/start", "resourceid/res-7/sid/sid-9/mode/mix/stop", "resourceid/res-7/sid/sid-9/mode/mix/query" },
            c.Select(call => call.path.Substring(call.path.IndexOf("/cloud_recording/") + 17)));
        // The acquire, start and stop bodies all name the stored channel; the query body is not
        // checked.
        Assert.All(c.Take(3), call => Assert.Equal("standup", (string)call.body["cname"]));
        Assert.Equal("channel-token", (string)c[1].body["clientRequest"]["token"]);
        // Both the local and the remote UID are subscribed, as strings.
        Assert.Equal(new[] { "1234", "5678" }, c[1].body["clientRequest"]["recordingConfig"]["subscribeVideoUids"].Select(u => (string)u));
        // Every call carries Basic authorization.
        Assert.All(c, call => Assert.StartsWith("Basic ", call.auth));
    }

    // A model made of the stored graph and flags (one choice per Android group), a new one on each call.
    [Fact]
    public void MLDebugModelData_ListsEachPlatformsOptionGroups_AndMakesAModelOfItsGraphAndFlags()
    {
        var android = MLDebugModelData.SupportedFlags(RuntimePlatform.Android);
        // The Android groups are compared in order, so their ordering is part of what is checked.
        Assert.Equal(new[] { "optimization", "execution", "provider", "precision", "layout" }, android.Keys);
        Assert.Equal(new[] { "optimization", "execution", "provider", "partitioning" }, MLDebugModelData.SupportedFlags(RuntimePlatform.IPhonePlayer).Keys);
        // In the Windows provider group, DirectML is the option at index 1.
        Assert.Equal(NMLHubFlags.DirectML, MLDebugModelData.SupportedFlags(RuntimePlatform.WindowsPlayer)["provider"][1]);
        // Platforms without flags give an empty table, not null.
        Assert.Empty(MLDebugModelData.SupportedFlags(RuntimePlatform.LinuxPlayer));

        var data = ScriptableObject.CreateInstance<MLDebugModelData>();
        var graph = new byte[] { 1, 2, 3 };
        var flags = android["optimization"][3] | android["precision"][1];
        Wiring.Set(data, "graph", graph);
        // The flags value is written through reflection on the property.
        typeof(MLDebugModelData).GetProperty(nameof(MLDebugModelData.flags)).SetValue(data, flags);
        var model = data.Deserialize();
        // The model holds the same graph array instance, not a copy.
        Assert.Same(graph, Wiring.Get(model, "graph"));
        Assert.Equal((int)(NMLHubFlags.AllOptimizations | NMLHubFlags.PrecisionFP16), Wiring.Get(model, "flags"));
        // Each call to Deserialize builds a new model.
        Assert.NotSame(model, data.Deserialize());
    }

    [Fact]
    public void ColourTester_AppliesOverlayAmounts_BackgroundAndBlendMode()
    {
        EngineLoop.Reset();
        var tester = Wiring.Add<ColourTester>(new GameObject("Colour tester"));
        // The effect is put on the first blend-mode image so that the tester's blend mode has a
        // target to set.
        var effect = tester.BlendModes[0].gameObject.AddComponent<BlendModeEffect>();
        var sprite = Sprite.Create(new Texture2D(2, 2, TextureFormat.RGBA32, false), new Rect(0, 0, 2, 2), Vector2.zero);
        (tester.WhiteOverlayAmount, tester.MultiplyAmount, tester.ColorBlendAmount) = (0.25f, 0.5f, 0.75f);
        (tester.backgroundSprite, tester.blendMode) = (sprite, BlendMode.Multiply);
        EngineLoop.RunFrame();
        // Each amount becomes the alpha of the first image in its group: 0.25, 0.5 and 0.75.
        Assert.Equal(new[] { 0.25f, 0.5f, 0.75f }, new[] { tester.WhiteOverlays[0], tester.MultiplyOverlays[0], tester.BlendModes[0] }.Select(i => i.color.a));
        Assert.Same(sprite, tester.BackgroundSprites[0].sprite);
        Assert.Equal(BlendMode.Multiply, effect.BlendMode);

        // Locked, the overlays keep their amounts; the blend mode still follows.
        (tester.LockBlend, tester.WhiteOverlayAmount, tester.blendMode) = (true, 1f, BlendMode.Screen);
        EngineLoop.RunFrame();
        // The white overlay keeps its earlier 0.25 even though its amount is now 1.
        Assert.Equal(0.25f, tester.WhiteOverlays[0].color.a);
        Assert.Equal(BlendMode.Screen, effect.BlendMode);
    }
}
