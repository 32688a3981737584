// Stand-in for Sentry's Unity layer (Sentry.Unity) over the real Sentry .NET SDK: the Unity options, the
// runtime options configuration asset, and the start that Unity would run at launch (SentryUnity.Init,
// called by the program). The DSN stays empty, which leaves the SDK disabled, unless the program sets one.
using System;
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
}
