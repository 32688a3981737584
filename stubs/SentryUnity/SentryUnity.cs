// Stand-in for Sentry's Unity layer (Sentry.Unity) over the real Sentry .NET SDK: the Unity options, the
// runtime options configuration asset, and the start that Unity runs at launch (SentryInitialization, before
// the first scene). The start takes what the package's options asset would hold (a DSN, and every
// transaction traced), then the project's runtime configuration (the asset the program registers in
// Resources under "Sentry/"), which may disable it. Nothing leaves the machine: the DSN names this machine,
// and the stand-in's transport sends nothing but appends each event and transaction, one JSON object a line,
// to Sentry/sent.jsonl under Application.persistentDataPath.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sentry.Extensibility;
using Sentry.Protocol.Envelopes;
using UnityEngine;

namespace Sentry.Unity
{
    public class SentryUnityOptions : SentryOptions
    {
        public bool Enabled { get; set; } = true;

        public SentryUnityOptions() => Dsn = "";
    }

    public abstract class SentryRuntimeOptionsConfiguration : ScriptableObject
    {
        public abstract void Configure(SentryUnityOptions options);
    }

    public static class SentryUnity
    {
        public static void Init(Action<SentryUnityOptions> configure)
        {
            var options = new SentryUnityOptions();
            configure?.Invoke(options);
            if (options.Enabled) SentrySdk.Init(options);
        }
    }

    public static class SentryInitialization
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Init()
        {
            var configuration = Resources.LoadAll<SentryRuntimeOptionsConfiguration>("Sentry").FirstOrDefault();
            var transport = new KeepingTransport(Path.Combine(Application.persistentDataPath, "Sentry"));
            SentryUnity.Init(options =>
            {
                options.Dsn = "http://standin@localhost/0";
                options.TracesSampleRate = 1;
                options.Transport = transport;
                configuration?.Configure(options);
            });
        }
    }

    // Keeps each event and transaction an envelope carries as a line of sent.jsonl in its folder.
    class KeepingTransport : ITransport
    {
        readonly string _file;

        public KeepingTransport(string folder)
        {
            Directory.CreateDirectory(folder);
            _file = Path.Combine(folder, "sent.jsonl");
        }

        public async Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default)
        {
            foreach (var item in envelope.Items.Where(i => i.TryGetType() == "event" || i.TryGetType() == "transaction"))
            {
                using var stream = new MemoryStream();
                await item.Payload.SerializeAsync(stream, null, cancellationToken);
                lock (this) File.AppendAllText(_file, Encoding.UTF8.GetString(stream.ToArray()) + "\n");
            }
        }
    }
}
