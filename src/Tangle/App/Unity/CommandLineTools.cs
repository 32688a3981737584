/*
 * Static helpers that read the value following a named command-line flag and turn it into an enum
 * or a Uri. They log through an optional ITangleLogger when a flag has no value or a flavour does
 * not parse.
 */
using System;
using Tangle.Avatar.Unity;

namespace Tangle.App.Unity
{
    public static class CommandLineTools
    {
        /// <summary>
        /// Only the first exact, case-sensitive match counts. For [--a, x] and flag --a the value
        /// is x, while a flag in last place logs an error and returns false.
        /// </summary>
        public static bool TryGetValueForFlag(string[] args, string flag, out string value, ITangleLogger logger = null)
        {
            for(var i = 0; i < args.Length; ++i)
            {
                if(args[i] == flag)
                {
                    if(args.Length > i + 1)
                    {
                        value = args[i + 1];
                        return true;
                    }
                    else
                    {
                        logger?.Error("No command line value provided for flag: " + flag);
                        value = null;
                        return false;
                    }
                }
            }

            value = null;
            return false;
        }

        public static bool TryGetNetworkFlavour(string[] args, out NetworkFlavour networkFlavour, ITangleLogger logger = null)
        {
            var flag = "--networkflavour";
            networkFlavour = default;

            if(!TryGetValueForFlag(args, flag, out var flavour, logger))
                return false;

            // Parsing ignores case, so the flavour name may be written in any case.
            if(!Enum.TryParse(flavour, true, out networkFlavour))
            {
                logger?.Error($"Unrecognized command line argument for {flag}: {flavour}");
                return false;
            }

            return true;
        }
        
        public static bool TryGetMatchmakerServerUri(string[] args, out Uri matchmakerServerUri, ITangleLogger logger = null)
        {
            // The production URI stays as the out value whenever the flag is absent or has no
            // value, so callers may use it even when false is returned.
            matchmakerServerUri = MatchmakerServerUris.Production;
            var flag = "--matchmakerserveruri";

            if(!TryGetValueForFlag(args, flag, out var uri, logger))
                return false;

            // A value that is not a valid absolute URI makes the Uri constructor throw rather than
            // return false.
            matchmakerServerUri = new Uri(uri);
            return true;
        }
        
        public static bool TryGetEnvironmentType(string[] args, out EnvironmentType environmentType, ITangleLogger logger = null)
        {
            environmentType = default;
            var flag = "--environmenttype";

            if(!TryGetValueForFlag(args, flag, out var type, logger))
                return false;

            // Unlike the flavour, a failed parse here is not logged.
            if(!Enum.TryParse(type, true, out environmentType))
                return false;
            
            return true;
        }
        
        public static bool TryGetAbsurdServerUri(string[] args, out Uri absurdServerUri, ITangleLogger logger = null)
        {
            // Falls back to production the same way as the matchmaker lookup.
            absurdServerUri = AbsurdServerUris.Production;
            var flag = "--absurdserveruri";

            if(!TryGetValueForFlag(args, flag, out var uri, logger))
                return false;

            absurdServerUri = new Uri(uri);
            return true;
        }
    }
}
