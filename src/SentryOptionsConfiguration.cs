/*
 * Sets Sentry's release, environment and enabled flag at runtime from the Unity application
 * version and build type.
 */
using Sentry.Unity;
using Tangle;
using UnityEngine;
[CreateAssetMenu(fileName = "Assets/Resources/Sentry/SentryOptionsConfiguration.cs", menuName = "Sentry/SentryOptionsConfiguration", order = 999)]
public class SentryOptionsConfiguration : SentryRuntimeOptionsConfiguration
{
    public override void Configure(SentryUnityOptions options)
    {
        var appVersion = AppVersion.FromString(Application.version, false);
        options.Release = appVersion.ToString();

        if (Application.isEditor == true)
        {
            options.Environment = "editor";
        }
        else
        {
            // Outside the editor, debug builds report as "development" and all others as
            // "production".
            options.Environment = Debug.isDebugBuild == true ? "development" : "production";
        }
        // Reporting is switched off in the editor and for any version whose parsed revision is 0.
        if (Application.isEditor || appVersion.Revision == 0)
        {
            options.Enabled = false;
        }
    }
}
