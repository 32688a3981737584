/*
 * Builds environment settings in layers: development defaults first, then overrides from the
 * remote services config when one is passed, then command-line arguments, so later sources win.
 * Both the config and the logger are optional.
 */
using System;

namespace Tangle.App.Unity
{
    public static class TangleEnvironmentSettingsGenerator
    {
        public static TangleEnvironmentSettings GatherEnvironmentSettings(IRemoteConfiguration remoteConfiguration = null, ITangleLogger logger = null)
        {
            Console.Write("======================== Test =============================");

            var settings = new TangleEnvironmentSettings(
                environmentType: EnvironmentType.Development,
                networkFlavour:  NetworkFlavour.Server,
                absurdServerUri: AbsurdServerUris.Development,
                matchmakerServerUri: MatchmakerServerUris.Development
            );
            
            // Remote keys are lowercase. Flavour parsing ignores case, and a value that fails to
            // parse keeps the previous flavour.
            if (remoteConfiguration is {} config)
            {
                if (config.AppAttributes.ServicesConfig.TryGetValue("networkflavour", out var networkFlavourStr))
                {
                    if (Enum.TryParse(networkFlavourStr, true, out NetworkFlavour parsedFlavour))
                        settings.NetworkFlavour = parsedFlavour;
                }
                
                if (config.AppAttributes.ServicesConfig.TryGetValue("absurdserveruri", out var absurdServerUriStr))
                {
                    // A malformed URI string makes new Uri throw, which ends the whole gather with
                    // an exception.
                    settings.AbsurdServerUri = new Uri(absurdServerUriStr);
                }
                
                if (config.AppAttributes.ServicesConfig.TryGetValue("matchmakerserveruri", out var matchmakerServerUriStr))
                {
                    settings.MatchmakerServerUri = new Uri(matchmakerServerUriStr);
                }
            }
            

            var commandLine = Environment.GetCommandLineArgs();
            // An environment given on the command line resets both server URIs to that
            // environment's defaults, discarding remote overrides. The explicit URI arguments are
            // checked afterwards, so they still win.
            if (CommandLineTools.TryGetEnvironmentType(commandLine, out var environment, logger))
            {
                settings.EnvironmentType = environment;
                settings.AbsurdServerUri = AbsurdServerUris.GetUriForEnvironment(settings.EnvironmentType);
                settings.MatchmakerServerUri = MatchmakerServerUris.GetUriForEnvironment(settings.EnvironmentType);
            }
                
            // For example, a remote networkflavour plus a command-line flavour ends with the
            // command-line value.
            if (CommandLineTools.TryGetNetworkFlavour(commandLine, out var networkFlavour, logger))
                settings.NetworkFlavour = networkFlavour;

            if (CommandLineTools.TryGetAbsurdServerUri(commandLine, out var absurdServerUri, logger))
                settings.AbsurdServerUri = absurdServerUri;
            
            if (CommandLineTools.TryGetMatchmakerServerUri(commandLine, out var matchmakerServerUri, logger))
                settings.MatchmakerServerUri = matchmakerServerUri;

            return settings;
        }
    }
}
